/*
 * Provider that returns one cached ExceptionLogger<object> per category name. The loggers hold no
 * state, so every category gets an equivalent instance.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;


namespace JaldaTo.Exceptions.RegistraValmelor {
   [Obsolete("Não usar mais este logger", false)]
   public class ExceptionLoggerProvider:ILoggerProvider {
      private readonly ConcurrentDictionary<string, ExceptionLogger<object>> _loggers = new ConcurrentDictionary<string , ExceptionLogger<object>>();

      public ILogger CreateLogger(string categoryName) {
         return _loggers.GetOrAdd(categoryName, loggerName => new ExceptionLogger<object>());
      }

      public void Dispose() {

      }
   }
}
