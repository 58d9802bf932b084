/*
 * Subclasses the BouncyCastle TLS client so that shutdown is controlled by this code. HandleClose
 * either sends a close_notify warning and drains one reply record, or closes the linked Pair and
 * then sends close_notify. On every path it then marks itself Closed, sets the base class's
 * private state through reflection, and disposes the wrapped stream unless told to leave it open.
 */
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Security;
using System.IO;
using System.Reflection;

namespace Dalrilor.Devices.iOS.Managed
{
    internal class LockdownTlsProtocol : TlsClientProtocol
    {
        private readonly int connectionIndex;
        private readonly bool leaveInnerStreamOpen;
        private readonly Stream innerStream;
        /// <summary>
        /// Set before any close_notify is sent or the pair is closed, and never cleared, so a
        /// repeated HandleClose skips both branches.
        /// </summary>
        private bool isClosing;

        public LockdownTlsProtocol(Stream stream, SecureRandom secureRandom, int connectionIndex, bool leaveInnerStreamOpen) 
            : base(stream, secureRandom)
        {
            this.connectionIndex = connectionIndex;
            this.leaveInnerStreamOpen = leaveInnerStreamOpen;
            this.innerStream = stream;
        }

        /// <summary>
        /// Optional second protocol, closed here only on a close that is not user-cancelled.
        /// </summary>
        public TlsProtocol Pair
        {
            get;
            set;
        }

        public bool Closed
        {
            get;
            private set;
        }

        protected override void HandleClose(bool user_canceled)
        {
            if (!this.isClosing && user_canceled)
            {
                this.isClosing = true;
                this.RaiseAlertWarning(AlertDescription.close_notify, "Connection closed");

                try
                {
                    // Reads one more record to take in the peer's reply; a fatal alert or a
                    // missing close_notify is ignored because the connection is ending anyway.
                    this.SafeReadRecord();
                }
                catch (TlsFatalAlert)
                {
                    // Ignore the alert
                }
                catch (TlsNoCloseNotifyException)
                {
                }
            }
            else
            {
                if (!this.isClosing && this.Pair != null)
                {
                    this.isClosing = true;
                    this.Pair.Close();

                    this.RaiseAlertWarning(AlertDescription.close_notify, "Connection closed");
                }
            }

            this.Closed = true;

            this.ForceSetClosed();

            if (!this.leaveInnerStreamOpen)
            {
                this.innerStream.Dispose();
            }
        }


        /// <summary>
        /// Marks the underlying BouncyCastle protocol as closed, without flagging
        /// it as failed, by setting its private mClosed and mFailedWithError
        /// fields through reflection.
        /// </summary>
        protected void ForceSetClosed()
        {
            // If either field name is not found, GetField returns null and the SetValue call below
            // throws.
            FieldInfo closedInfo = typeof(TlsProtocol).GetTypeInfo().GetField("mClosed", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo failedInfo = typeof(TlsProtocol).GetTypeInfo().GetField("mFailedWithError", BindingFlags.Instance | BindingFlags.NonPublic);

            closedInfo.SetValue(this, true);
            failedInfo.SetValue(this, false);
        }
    }
}
