/*
 * Registers classes from the executing assembly through the RegisterAllClass extension on
 * IServiceCollection, with a filter that calls AssignableTo<IValidator>.
 */
using System.Reflection;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using JaldaTo.Utils.DI;

namespace TaldaNo.Configuration
{
    public static class ConfiguracaoInjecaoDependencia
    {
        public static void ConfigureMobileInterfaces(this IServiceCollection services)
        {
            services.RegisterAllClass(Assembly.GetExecutingAssembly(),
                classe => { classe.AssignableTo<IValidator>(); });
        }
    }
}
