/*
 * Checks that the Logger wrapper writes each LogEntrySeverity to Serilog at the matching level,
 * with or without an exception, and that an unmapped severity throws. It also checks that
 * SplatLogAdapter forwards Splat messages through the same logger. xUnit builds a new instance for
 * each test, so the in-memory sink starts empty and holds only that test's events.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Splat;
using Tobii.Gaming.Common.Net.Abstractions;
using Xunit;

namespace SoldaFen.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Keeps every emitted event in memory so tests can read its level, exception and message
        /// template.
        /// </summary>
        private sealed class ListSink : ILogEventSink
        {
            public List<LogEvent> Events { get; } = new List<LogEvent>();

            public void Emit(LogEvent logEvent) => Events.Add(logEvent);
        }

        private readonly ListSink _sink = new ListSink();
        private readonly Logger _logger;

        public LoggingTests()
        {
            // A Verbose minimum level means no severity under test is filtered out before it
            // reaches the sink.
            _logger = new Logger(new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(_sink).CreateLogger());
        }

        [Theory]
        [InlineData(LogEntrySeverity.Verbose, LogEventLevel.Verbose)]
        [InlineData(LogEntrySeverity.Debug, LogEventLevel.Debug)]
        [InlineData(LogEntrySeverity.Information, LogEventLevel.Information)]
        [InlineData(LogEntrySeverity.Warning, LogEventLevel.Warning)]
        [InlineData(LogEntrySeverity.Error, LogEventLevel.Error)]
        [InlineData(LogEntrySeverity.Fatal, LogEventLevel.Fatal)]
        public void EachSeverityIsWrittenAtItsSerilogLevel(LogEntrySeverity severity, LogEventLevel level)
        {
            var exception = new InvalidOperationException();

            _logger.Write(severity, "message");
            _logger.Write(severity, exception, "with exception");

            Assert.Equal(2, _sink.Events.Count);
            Assert.All(_sink.Events, logEvent => Assert.Equal(level, logEvent.Level));
            // Events[1] comes from the second Write, so only the exception overload is checked for
            // attaching the exception.
            Assert.Same(exception, _sink.Events[1].Exception);
        }

        [Fact]
        public void AnUnmappedSeverityThrows()
        {
            // 99 matches no named severity, so the mapping must reject it rather than pick a
            // level.
            Assert.Throws<ArgumentOutOfRangeException>(() => _logger.Write((LogEntrySeverity)99, "message"));
        }

        [Theory]
        [InlineData(LogLevel.Debug, LogEventLevel.Debug)]
        [InlineData(LogLevel.Info, LogEventLevel.Information)]
        [InlineData(LogLevel.Warn, LogEventLevel.Warning)]
        [InlineData(LogLevel.Error, LogEventLevel.Error)]
        [InlineData(LogLevel.Fatal, LogEventLevel.Fatal)]
        public void SplatMessagesReachSerilogAtTheMappedLevel(LogLevel splatLevel, LogEventLevel level)
        {
            Splat.ILogger adapter = new SplatLogAdapter(_logger);

            adapter.Write("from Squirrel", typeof(LoggingTests), splatLevel);

            var logEvent = Assert.Single(_sink.Events);
            Assert.Equal(level, logEvent.Level);
            // The template shows that the adapter puts the type's short name and a colon in front
            // of the message.
            Assert.Equal("LoggingTests: from Squirrel", logEvent.MessageTemplate.Text);
        }
    }
}
