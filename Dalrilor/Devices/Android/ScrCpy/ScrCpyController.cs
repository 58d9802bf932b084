using System;
using System.IO;

namespace Dalrilor.Devices.Android.ScrCpy
{
    /// <summary>
    /// Sends control messages (key codes, text, touch events) over the control socket of the
    /// scrcpy server.
    /// </summary>
    public class ScrCpyController
    {
        private readonly Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrCpyController"/> class.
        /// </summary>
        /// <param name="stream">
        /// The control socket.
        /// </param>
        public ScrCpyController(Stream stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>
        /// Sends a control message.
        /// </summary>
        /// <param name="message">
        /// The message to send.
        /// </param>
        public void Send(IControlMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            byte[] data = message.Serialize();

            lock (this.stream)
            {
                this.stream.Write(data, 0, data.Length);
                this.stream.Flush();
            }
        }
    }
}
