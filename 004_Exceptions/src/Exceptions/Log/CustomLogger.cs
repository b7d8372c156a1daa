/*
 * Logger that writes only entries that carry an exception and are at or above the configured
 * minimum level. It passes the exception and the state's text to the shared CustomLoggerFile.
 */
using System;
using Microsoft.Extensions.Logging;




namespace JaldaTo.Exceptions.Log {
   public class CustomLogger:ILogger {
      private readonly string loggerName;
      private readonly CustomLoggerProviderConfiguration logConfig;
      private readonly CustomLoggerFile logFile;

      public CustomLogger(string name,
                          CustomLoggerProviderConfiguration config, CustomLoggerFile pLogFile) {
         loggerName=name;
         this.logConfig=config;
         this.logFile=pLogFile;
      }

      public IDisposable BeginScope<TState>(TState state) {
         return null!;
      }

      public bool IsEnabled(LogLevel logLevel) {
         return logLevel.CompareTo(logConfig.MinLogLevel)>=0;
      }

      public void Log<TState>(LogLevel logLevel,
                              EventId eventId,
                              TState state, Exception exception,
                              Func<TState, Exception, string> formatter) {
         if (IsEnabled(logLevel) == false) {
            return;
         }

         // Entries without an exception are dropped even at Error or above.
         if (exception is null) {
            return;
         }

         // The formatter is not used; the state text becomes the additional message, empty when
         // the state is null.
         logFile.Log(exception, state?.ToString() ?? "");
      }
   }
}
