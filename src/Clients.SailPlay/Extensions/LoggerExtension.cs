/*
 * Logs a caught exception: an AuthenticationException at Information level with a fixed template,
 * anything else at Error with the given message; a null logger makes the call do nothing.
 */
using System;
using System.Security.Authentication;

using Serilog;

namespace Clients.SailPlay.Extensions
{
    public static class LoggerExtension
    {
        public static void WriteExceptionToLog(this ILogger logger, Exception exception, string message)
        {
            switch (exception)
            {
                case AuthenticationException:
                    logger?.Information(exception, "Authentication failed: {ErrorMessage}", exception.Message);
                    break;
                default:
                    logger?.Error(exception, message);
                    break;
            }
        }
    }
}
