using RemoteViewing.Vnc;
using System;

namespace Dalrilor.Vnc
{
    /// <summary>
    /// Everything a VNC server needs to give remote access to one device: the screen it shows,
    /// and where the client's key and pointer events go.
    /// </summary>
    public class VncConnection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VncConnection"/> class.
        /// </summary>
        /// <param name="framebufferSource">
        /// The source of the device's screen.
        /// </param>
        /// <param name="keyboard">
        /// The keyboard which takes the client's key events.
        /// </param>
        /// <param name="controller">
        /// The controller which takes the client's pointer events.
        /// </param>
        public VncConnection(IVncFramebufferSource framebufferSource, IVncRemoteKeyboard keyboard, IVncRemoteController controller)
        {
            this.FramebufferSource = framebufferSource ?? throw new ArgumentNullException(nameof(framebufferSource));
            this.Keyboard = keyboard ?? throw new ArgumentNullException(nameof(keyboard));
            this.Controller = controller ?? throw new ArgumentNullException(nameof(controller));
        }

        /// <summary>
        /// Gets the source of the device's screen.
        /// </summary>
        public IVncFramebufferSource FramebufferSource { get; }

        /// <summary>
        /// Gets the keyboard which takes the client's key events.
        /// </summary>
        public IVncRemoteKeyboard Keyboard { get; }

        /// <summary>
        /// Gets the controller which takes the client's pointer events.
        /// </summary>
        public IVncRemoteController Controller { get; }
    }
}
