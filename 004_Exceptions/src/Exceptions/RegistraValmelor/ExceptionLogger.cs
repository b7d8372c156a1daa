/*
 * Logger that forwards Critical entries carrying an exception to RegistraExceptionService,
 * resolved from LibDI's global provider, on a background task. The call returns at once, and any
 * failure while resolving or sending is swallowed.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace JaldaTo.Exceptions.RegistraValmelor {

   [Obsolete("Não usar mais este logger", false)]
   public class ExceptionLogger<T>:ILogger<T> {

      public IDisposable BeginScope<TState>(TState state) {
         return NoOpDisposable.Instance;
      }
      public bool IsEnabled(LogLevel logLevel) {
         return logLevel == LogLevel.Critical;
      }
      public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) {
         if (!IsEnabled(logLevel) || exception is null) {
            return;
         }
         // Until the startup configuration sets a global provider, exceptions are dropped here.
         if (LibDI.GlobalServiceProvider is null) {
            return;
         }
         try {
           var registraException = LibDI.GlobalServiceProvider.GetRequiredService<RegistraExceptionService>();
            // The task is not awaited, so the log call never waits for data collection or upload.
            Task.Run(async () => {
               try {
                  await registraException.EnviarExcecaoValmelor(exception);
               } catch (Exception) {
                  //apenas engoli
               }
            });
         } catch {
            //apenas engole
         }
      }



      private class NoOpDisposable:IDisposable {
         public static NoOpDisposable Instance = new();
         public void Dispose() { }
      }
   }
}
