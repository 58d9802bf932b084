using RemoteViewing.Vnc;
using System.Threading.Tasks;

namespace Dalrilor.Vnc
{
    /// <summary>
    /// Hands every pointer event to each of a number of controllers, in order. The controllers may
    /// still be being set up: an event waits until a controller is ready.
    /// </summary>
    public class CompositeRemoteController : IVncRemoteController
    {
        private readonly Task<IVncRemoteController>[] controllers;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeRemoteController"/> class.
        /// </summary>
        /// <param name="controllers">
        /// Tasks which give the controllers that take the pointer events.
        /// </param>
        public CompositeRemoteController(params Task<IVncRemoteController>[] controllers)
        {
            this.controllers = controllers;
        }

        /// <inheritdoc/>
        public void HandleTouchEvent(object sender, PointerChangedEventArgs e)
        {
            foreach (var controller in this.controllers)
            {
                controller.GetAwaiter().GetResult().HandleTouchEvent(sender, e);
            }
        }
    }
}
