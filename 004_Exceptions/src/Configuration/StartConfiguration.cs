/*
 * Startup extension that stores the given service provider globally, makes pt-BR the default
 * culture, and registers all of the library's services into the collection.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using JaldaTo.Utils.DI;

namespace JaldaTo.Configuration;


public static class StartConfiguration {
   /// <summary>
   /// Configura todos os parâmetros referentes a lib do Valmelor
   /// </summary>
   public static IServiceCollection ConfigureJaldaTo(this IServiceCollection services,IServiceProvider pServiceProvider) {
      LibDI.GlobalServiceProvider=pServiceProvider;
      // Threads without an explicit culture then format 1234.5 as "1.234,5".
      CultureInfo cultureInfo = new CultureInfo("pt-BR");
      cultureInfo.NumberFormat.NumberDecimalSeparator=",";
      cultureInfo.NumberFormat.NumberGroupSeparator=".";
      CultureInfo.DefaultThreadCurrentCulture=cultureInfo;
      CultureInfo.DefaultThreadCurrentUICulture=cultureInfo;

    
      IServiceCollectionExtension.RegisterAllServices(services);

      return services;
   }






}
