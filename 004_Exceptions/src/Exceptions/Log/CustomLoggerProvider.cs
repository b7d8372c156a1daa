/*
 * Creates one CustomLogger per category and caches it. Every logger shares the provider's
 * configuration and a single CustomLoggerFile.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace JaldaTo.Exceptions.Log {
   [ProviderAlias("CustomLog")]
   public class CustomLoggerProvider:ILoggerProvider {
      private readonly CustomLoggerProviderConfiguration loggerConfig;
      private readonly ConcurrentDictionary<string, CustomLogger> loggers = new ConcurrentDictionary<string, CustomLogger>();

      private CustomLoggerFile fileLogger = new CustomLoggerFile();


      public CustomLoggerProvider(CustomLoggerProviderConfiguration config) {
         loggerConfig=config;
      }

      public ILogger CreateLogger(string categoryName) {
         // GetOrAdd returns the stored instance for a repeated category. Under contention the
         // factory may run twice, but only one logger is kept.
         return loggers.GetOrAdd(categoryName,name => new CustomLogger(name,loggerConfig,fileLogger));
      }

      public void Dispose() {

      }
   }
}
