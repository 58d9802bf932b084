/*
 * Attaches loggers from a given factory to the shared event source instances. Initialize covers
 * the session and screenshot feed sources, while InitializeTraces covers only the WebDriver
 * request and response source, so the two groups can be sent to different log files.
 */
using Microsoft.Extensions.Logging;
using Dalrilor.WebDriver.Models;
using Dalrilor.WebDriver.State;
using System;

namespace Dalrilor.WebDriver
{
    public static class WebDriverEventSources
    {
        public static void Initialize(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            SessionEventSource.Instance.Logger = loggerFactory.CreateLogger<SessionEventSource>();
            ScreenshotFeedEventSource.Instance.Logger = loggerFactory.CreateLogger<ScreenshotFeedEventSource>();
        }

        public static void InitializeTraces(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            WebDriverEventSource.Instance.Logger = loggerFactory.CreateLogger<WebDriverEventSource>();
        }
    }
}
