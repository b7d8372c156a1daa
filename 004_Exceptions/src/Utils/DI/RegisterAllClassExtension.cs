using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;

namespace JaldaTo.Utils.DI
{
    public static class RegisterAllClassExtension
    {
        /// <summary>
        /// Registers every concrete class of <paramref name="assembly"/> (that passes the filter) as itself and as each of
        /// its own interfaces (those outside System.*), the interfaces resolving to the same instance as the class.
        /// The lifetime is the class's [Injectable] one, or Scoped when it has none.
        /// </summary>
        public static IServiceCollection RegisterAllClass(this IServiceCollection services, Assembly assembly, Action<RegisterAllClassFilter>? filter = null)
        {
            var filtro = new RegisterAllClassFilter();
            filter?.Invoke(filtro);

            foreach (Type tipo in assembly.GetTypes().Where(t => Registravel(t) && filtro.Aceita(t)))
            {
                ServiceLifetime lifetime = Lifetime(tipo);
                services.Add(new ServiceDescriptor(tipo, tipo, lifetime));
                foreach (Type interfaceType in tipo.GetInterfaces().Where(i => !(i.Namespace ?? "").StartsWith("System")))
                    services.Add(new ServiceDescriptor(interfaceType, sp => sp.GetRequiredService(tipo), lifetime));
            }
            return services;
        }

        private static bool Registravel(Type t) =>
            t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && !t.IsNestedPrivate
            && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Attribute).IsAssignableFrom(t) && !typeof(Exception).IsAssignableFrom(t)
            && !t.IsDefined(typeof(CompilerGeneratedAttribute), false);

        /// <summary>[Injectable(lifetime)] decides; a class without it is Scoped (one instance per app scope, so services that hold state are shared).</summary>
        private static ServiceLifetime Lifetime(Type tipo) =>
            tipo.GetCustomAttribute<InjectableAttribute>()?.Lifetime ?? ServiceLifetime.Scoped;
    }
}
