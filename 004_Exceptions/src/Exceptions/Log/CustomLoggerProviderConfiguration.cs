/*
 * Settings for CustomLogger; levels below MinLogLevel, Error by default, are ignored.
 */
using Microsoft.Extensions.Logging;

namespace JaldaTo.Exceptions.Log;

public class CustomLoggerProviderConfiguration {

   public LogLevel MinLogLevel { get; set; }=LogLevel.Error;

   public int EventId { get; set; }
}
