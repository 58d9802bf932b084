/*
 * Carries an AppState to AppStateChanged handlers; the constructor rejects null, so handlers can
 * read State without checking it.
 */
using System;

namespace Dalrilor.iOS.Instruments.Channels.MobileNotifications
{
    public class AppStateChangedEventArgs : EventArgs
    {
        public AppStateChangedEventArgs(AppState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            this.State = state;
        }

        public AppState State { get; private set; }
    }
}
