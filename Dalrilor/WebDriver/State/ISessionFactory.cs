namespace Dalrilor.WebDriver.State
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Dalrilor.Common;
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;
    using WebDriver.Logger;

    /// <summary>
    /// Represents a class which tracks active Selenium sessions.
    /// </summary>
    public interface ISessionFactory
    {
        /// <summary>
        /// Gets a list of currently active sessions.
        /// </summary>
        ReadOnlyDictionary<Guid, Session> Sessions { get; }

        /// <summary>
        /// Gets an observable collection which represents the current status of the session.
        /// </summary>
        ReadOnlyObservableCollection<Guid> ObservableSessions { get; }

        /// <summary>
        /// Gets or sets the delegate which is spawned when a background task starts.
        /// </summary>
        Func<Session, Task> StartSessionBackgroundTask { get; set; }

        /// <summary>
        /// Creates a new Dalrilor session.
        /// </summary>
        /// <param name="device">
        /// The device for which to create the session.
        /// </param>
        /// <param name="sessionId">
        /// The session ID of the session to create.
        /// </param>
        /// <param name="applicationType">
        /// The type of application (native app, web app, device) for which to create the session.
        /// </param>
        /// <returns>
        /// A session which was just created.
        /// </returns>
        Session Create(IDevice device, Guid sessionId, ApplicationType applicationType);

        /// <summary>
        /// Deletes a Selenium session.
        /// </summary>
        /// <param name="session">
        /// The session to delete.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A task which completes when the session was deleted.
        /// </returns>
        Task Delete(Session session, CancellationToken cancellationToken);
    }
}
