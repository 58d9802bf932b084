namespace Dalrilor.WebDriver.State
{
    using Dalrilor.WebDriver.Logger;
    using System;

    /// <summary>
    /// Reports progress by storing the text on the session and logging the session status only when
    /// it changes.
    /// </summary>
    public class SessionProgress : IProgress<string>
    {
        public SessionProgress(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            this.Session = session;
        }

        public Session Session { get; private set; }

        private SessionStatus LastReportedStatus { get; set; }

        public void Report(string value)
        {
            this.Session.StatusMessage = value;
            LogSessionStatus();
        }

        /// <summary>
        /// Logs the status of the current <see cref="Session"/> to the logger of the <see cref="Session"/> if is changed since the last time
        /// we checked.
        /// </summary>
        private void LogSessionStatus()
        {
            // LastReportedStatus starts at the enum's default value, so a session still in that
            // status logs nothing.
            if (this.Session.Status != this.LastReportedStatus)
            {
                this.Session.Logger.LogMessage(this.Session.Id, this.Session.Status.ToString(), null).Wait();
                // This is set only after the write returns, so if logging throws, the next report
                // logs again.
                this.LastReportedStatus = this.Session.Status;
            }
        }
    }
}
