using RemoteViewing.Vnc;
using System.Threading.Tasks;

namespace Dalrilor.Vnc
{
    /// <summary>
    /// Hands every key event to each of a number of keyboards, in order. The keyboards may still
    /// be being set up: an event waits until a keyboard is ready.
    /// </summary>
    public class CompositeRemoteKeyboard : IVncRemoteKeyboard
    {
        private readonly Task<IVncRemoteKeyboard>[] keyboards;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeRemoteKeyboard"/> class.
        /// </summary>
        /// <param name="keyboards">
        /// Tasks which give the keyboards that take the key events.
        /// </param>
        public CompositeRemoteKeyboard(params Task<IVncRemoteKeyboard>[] keyboards)
        {
            this.keyboards = keyboards;
        }

        /// <inheritdoc/>
        public void HandleKeyEvent(object sender, KeyChangedEventArgs e)
        {
            foreach (var keyboard in this.keyboards)
            {
                keyboard.GetAwaiter().GetResult().HandleKeyEvent(sender, e);
            }
        }
    }
}
