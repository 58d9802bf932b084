/*
 * Abstract WebSocket client base: subclasses supply State, Uri, Open and Close, and call the
 * protected On methods to raise the Opened, Closed, MessageReceived, DataReceived and Error
 * events. Each raiser invokes its event only when a handler is attached, passing the caller's
 * sender and arguments through unchanged.
 */
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace Dalrilor.Common.WebSockets
{
    public abstract class WebSocketBase : IWebSocket
    {
        public abstract WebSocketState State { get; }

        public abstract string Uri { get; }

        public event EventHandler Closed;

        public event EventHandler<WebSocketDataReceivedEventArgs> DataReceived;

        public event EventHandler<WebSocketErrorEventArgs> Error;

        public event EventHandler<WebSocketMessageReceivedEventArgs> MessageReceived;

        public event EventHandler Opened;

        /// <summary>
        /// Auto-ping is off by default; this class only stores these two settings and never reads
        /// them, so any pinging is up to a subclass.
        /// </summary>
        public bool EnableAutoSendPing { get; set; } = false;

        public int AutoSendPingInterval { get; set; }

        public abstract Task Open();

        public abstract Task Close();

        /// <summary>
        /// Handlers receive the sender the subclass passes, not necessarily this; with no
        /// subscribers the call does nothing.
        /// </summary>
        protected void OnClosed(object sender, EventArgs e)
        {
            if (this.Closed != null)
            {
                this.Closed(sender, e);
            }
        }

        protected void OnOpened(object sender, EventArgs e)
        {
            if (this.Opened != null)
            {
                this.Opened(sender, e);
            }
        }

        protected void OnMessageReceived(object sender, WebSocketMessageReceivedEventArgs e)
        {
            if (this.MessageReceived != null)
            {
                this.MessageReceived(sender, e);
            }
        }

        protected void OnError(object sender, WebSocketErrorEventArgs e)
        {
            if (this.Error != null)
            {
                this.Error(sender, e);
            }
        }

        protected void OnDataReceived(object sender, WebSocketDataReceivedEventArgs e)
        {
            if (this.DataReceived != null)
            {
                this.DataReceived(sender, e);
            }
        }
    }
}
