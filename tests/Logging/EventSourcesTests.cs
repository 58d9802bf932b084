/*
 * Checks that the three Initialize methods route the event sources of the automation, devices and
 * instruments libraries into a Microsoft.Extensions.Logging factory, and that each rejects a null
 * factory. ListProvider gathers every formatted message into one shared list as "category:
 * message"; the expected lines show the category is the event source's full type name. The
 * assertions run after the factory is disposed, so the messages must already be in the list by
 * then.
 */
using System;
using System.Collections.Generic;
using Dalrilor.Automation;
using Dalrilor.Devices;
using Dalrilor.Devices.iOS;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.iOS.Instruments;
using Dalrilor.iOS.Instruments.Dtx;
using Dalrilor.iOS.Instruments.Managed.Afc;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Logging
{
    public class EventSourcesTests
    {
        [Fact]
        public void InitializeRoutesTheEventSourcesToTheFactory()
        {
            var lines = new List<string>();
            // Lowering the minimum level to Debug lets messages below Information through; the
            // factory's default level would drop them.
            using (var factory = LoggerFactory.Create(builder => builder.SetMinimumLevel(LogLevel.Debug).AddProvider(new ListProvider(lines))))
            {
                AutomationEventSources.Initialize(factory);
                DevicesEventSources.Initialize(factory);
                InstrumentsEventSources.Initialize(factory);

                // The dispatcher number 3 and DtxMessageType.Error both appear verbatim in the
                // first expected line.
                DispatcherEventSource.Instance.NotAMethodInvokeRequest(3, DtxMessageType.Error);
                AfcClientEventSource.Instance.OpenedFile("/tmp/a", AfcStatus.ObjectNotFound);
            }

            Assert.Contains("Dalrilor.Devices.iOS.Instruments.DispatcherEventSource: Dispatcher 3: Expected a method invoke request but received a Error instead", lines);
            Assert.Contains("Dalrilor.Devices.iOS.AfcClientEventSource: Opened file '/tmp/a' - status code ObjectNotFound.", lines);
        }

        [Fact]
        public void InitializeRejectsANullFactory()
        {
            Assert.Throws<ArgumentNullException>(() => AutomationEventSources.Initialize(null));
            Assert.Throws<ArgumentNullException>(() => DevicesEventSources.Initialize(null));
            Assert.Throws<ArgumentNullException>(() => InstrumentsEventSources.Initialize(null));
        }

        /// <summary>
        /// Acts as both provider and logger: CreateLogger hands out a new instance that shares the
        /// same list but carries the category name.
        /// </summary>
        private class ListProvider : ILoggerProvider, ILogger
        {
            private readonly List<string> lines;
            private string category;

            public ListProvider(List<string> lines, string category = null)
            {
                this.lines = lines;
                this.category = category;
            }

            public ILogger CreateLogger(string categoryName) => new ListProvider(this.lines, categoryName);

            /// <summary>
            /// No scope is tracked and every level counts as enabled, so only the factory's minimum
            /// level filters messages.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                // Loggers of different categories share one list, so additions are locked in case
                // sources log from several threads.
                lock (this.lines)
                {
                    // The "category: message" format is what the assertions match exactly.
                    this.lines.Add(this.category + ": " + formatter(state, exception));
                }
            }

            public void Dispose()
            {
            }
        }
    }
}
