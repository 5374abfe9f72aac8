/*
 * Logs an exception at Error level, with the exception's own message as the text.
 */
using System;
using Serilog;

namespace VELTADEX.UTL
{
  public static class LoggerExtensions
  {
    public static void Error(this ILogger logger, Exception exception)
    {
      logger.Error(exception, exception.Message);
    }
  }
}
