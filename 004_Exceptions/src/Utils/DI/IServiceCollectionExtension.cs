using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace JaldaTo.Utils.DI
{
    public static class IServiceCollectionExtension
    {
        /// <summary>
        /// Registers JaldaTo's own services: every [Injectable] class of JaldaTo as itself and as its JaldaTo interfaces,
        /// plus the crash-report and e-mail services. Uses TryAdd, so what the application registers wins.
        /// </summary>
        public static IServiceCollection RegisterAllServices(IServiceCollection services)
        {
            var assembly = typeof(IServiceCollectionExtension).Assembly;
            foreach (var type in assembly.GetTypes())
            {
                if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition)
                    continue;
                var attr = type.GetCustomAttribute<InjectableAttribute>();
                if (attr == null)
                    continue;
                services.TryAdd(new ServiceDescriptor(type, type, attr.Lifetime));
                foreach (var itf in type.GetInterfaces().Where(i => i.Assembly == assembly))
                    services.TryAdd(new ServiceDescriptor(itf, type, attr.Lifetime));
            }
            services.TryAddTransient<JaldaTo.Exceptions.RegistraValmelor.RegistraExceptionService>();
            services.TryAddSingleton<JaldaTo.Email.EmailConnectionFactory>();
            services.TryAddTransient<JaldaTo.Integrations.Correios.CorreiosService>();
            return services;
        }
    }
}
