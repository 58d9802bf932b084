namespace Dalrilor.WebDriver.Logger
{
    using System;
    using System.Threading.Tasks;

    using Newtonsoft.Json;

    using Dalrilor;
    using Dalrilor.Common;
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;
    using Dalrilor.Vnc;
    using Dalrilor.WebDriver;

    /// <summary>
    /// Describes a class which is used to log events to a database.
    /// </summary>
    public interface ITestLogger : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the log mechanism supports storing screenshots.
        /// </summary>
        bool SupportsScreenshots { get; }

        /// <summary>
        /// Called when Dalrilor first communicates with a device to initialize a session.
        /// </summary>
        /// <param name="app">
        /// Details about the application that is being automated.
        /// </param>
        /// <param name="device">
        /// The device that Dalrilor is setting up.
        /// </param>
        /// <returns>
        /// An ID which is used by the logger to identify the test session.
        /// </returns>
        int SessionCreating(App app, IDevice device);

        /// <summary>
        /// Called to register a runtime exception -- that is, an exception
        /// that was raised inside the Dalrilor Engine.
        /// </summary>
        /// <param name="sessionId">
        /// The ID of the session which was used when the exception occurred.
        /// </param>
        /// <param name="ex">
        /// The exception that occurred.
        /// </param>
        void SessionRuntimeException(Guid sessionId, Exception ex);

        /// <summary>
        /// Called as soon as the WebDriver receives the connection ID for a specific session.
        /// </summary>
        /// <param name="testLogId">
        /// The ID of the test log which was returned by a previous call to <see cref="SessionCreating(App, IDevice)"/>.
        /// </param>
        /// <param name="id">
        /// The session ID.
        /// </param>
        void AddSessionGuid(int testLogId, Guid id);

        /// <summary>
        /// Sets the client which reads the device log.
        /// </summary>
        void SetDeviceLogClient(IDeviceLogClient deviceLogClient);

        /// <summary>
        /// Log a single message to the test log.
        /// </summary>
        /// <param name="sessionId">
        /// The id of the session for which the message was raised.
        /// </param>
        /// <param name="message">
        /// The message to log.
        /// </param>
        /// <param name="widget">
        /// The widget to which the message relates.
        /// </param>
        /// <param name="success">
        /// A value indicating whether the message indicates success,
        /// and operation that concluded without failures.
        /// </param>
        /// <param name="timeStamp">
        /// The time at first the message was logged
        /// </param>
        /// <param name="duration">
        /// How long the message took to log.
        /// </param>
        /// <param name="screenshot">
        /// If some kind of UI action happened, a task retrieving a screenshot
        /// indicating the state after the current message.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which completes when the message has been added to the
        /// test log.
        /// </returns>
        Task LogMessage(Guid sessionId, string message, string widget, bool success, DateTime timeStamp, TimeSpan duration, Task<byte[]> screenshot);

        /// <summary>
        /// Called when a session is closed.
        /// </summary>
        /// <param name="sessionId">
        /// The ID of the session which was closed.
        /// </param>
        void SessionCompleted(Guid sessionId);
    }
}
