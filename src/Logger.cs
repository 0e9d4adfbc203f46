/*
 * Adapts the shared logging abstraction to Serilog: each write maps the severity to the Serilog
 * level of the same name and forwards the message, with or without an exception.
 */
using System;
using Serilog;
using Serilog.Events;
using Tobii.Gaming.Common.Net.Abstractions;
using ILogger = Tobii.Gaming.Common.Net.Abstractions.ILogger;

namespace SoldaFen
{
    public class Logger : ILogger
    {
        /// <summary>
        /// Injected Serilog logger that receives every entry; nothing here sets its sinks or
        /// minimum level.
        /// </summary>
        readonly Serilog.ILogger _serilog;

        public Logger(Serilog.ILogger serilog)
        {
            _serilog = serilog;
        }

        public void Write(LogEntrySeverity logEntrySeverity, string message)
        {
            var level = GetLogEventLevel(logEntrySeverity);
            // Serilog treats the message as a template, so text in braces is parsed as property
            // placeholders.
            _serilog.Write(level, message);
        }

        public void Write(LogEntrySeverity logEntrySeverity, Exception exception, string message)
        {
            var level = GetLogEventLevel(logEntrySeverity);
            _serilog.Write(level, exception, message);
        }

        /// <summary>
        /// Maps each value one to one; any value outside the six named severities, such as a cast
        /// integer, throws ArgumentOutOfRangeException before anything is written.
        /// </summary>
        LogEventLevel GetLogEventLevel(LogEntrySeverity logEntrySeverity)
        {
            switch (logEntrySeverity)
            {
                case LogEntrySeverity.Verbose:
                    return LogEventLevel.Verbose;
                case LogEntrySeverity.Debug:
                    return LogEventLevel.Debug;
                case LogEntrySeverity.Information:
                    return LogEventLevel.Information;
                case LogEntrySeverity.Warning:
                    return LogEventLevel.Warning;
                case LogEntrySeverity.Error:
                    return LogEventLevel.Error;
                case LogEntrySeverity.Fatal:
                    return LogEventLevel.Fatal;
                default:
                    throw new ArgumentOutOfRangeException(nameof(logEntrySeverity), logEntrySeverity, null);
            }
        }
    }
}
