/*
 * Adapts Splat's logging interface to the project's ILogger. Each Write overload maps the Splat
 * level to a LogEntrySeverity and forwards the message, with or without an exception. The
 * overloads that receive a type prefix the message with that type's name.
 */
using System;
using Splat;
using Tobii.Gaming.Common.Net.Abstractions;

namespace SoldaFen
{
    /// <summary>
    /// Writes Splat's messages, such as Squirrel's, to the project's logger. Every level passes
    /// here; the project's logger filters.
    /// </summary>
    public class SplatLogAdapter : Splat.ILogger
    {
        private readonly Tobii.Gaming.Common.Net.Abstractions.ILogger _logger;

        public SplatLogAdapter(Tobii.Gaming.Common.Net.Abstractions.ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Debug is the lowest level GetSeverity maps.
        /// </summary>
        public LogLevel Level => LogLevel.Debug;

        public void Write(string message, LogLevel logLevel)
            => _logger.Write(GetSeverity(logLevel), message);

        public void Write(Exception exception, string message, LogLevel logLevel)
            => _logger.Write(GetSeverity(logLevel), exception, message);

        /// <summary>
        /// For example, type Foo and message "done" are written as "Foo: done".
        /// </summary>
        public void Write(string message, Type type, LogLevel logLevel)
            => _logger.Write(GetSeverity(logLevel), $"{type.Name}: {message}");

        public void Write(Exception exception, string message, Type type, LogLevel logLevel)
            => _logger.Write(GetSeverity(logLevel), exception, $"{type.Name}: {message}");

        /// <summary>
        /// Maps the five named Splat levels one to one. LogEntrySeverity.Verbose is never produced
        /// here.
        /// </summary>
        private static LogEntrySeverity GetSeverity(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Debug:
                    return LogEntrySeverity.Debug;
                case LogLevel.Info:
                    return LogEntrySeverity.Information;
                case LogLevel.Warn:
                    return LogEntrySeverity.Warning;
                case LogLevel.Error:
                    return LogEntrySeverity.Error;
                case LogLevel.Fatal:
                    return LogEntrySeverity.Fatal;
                default:
                    // Any other LogLevel value makes the Write call throw instead of logging.
                    throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null);
            }
        }
    }
}
