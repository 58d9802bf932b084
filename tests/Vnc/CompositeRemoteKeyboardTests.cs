/*
 * Checks that CompositeRemoteKeyboard delivers a key event to each wrapped keyboard in the order
 * given, and that it waits for a keyboard whose task has not finished yet.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalrilor.Vnc;
using RemoteViewing.Vnc;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Vnc
{
    public class CompositeRemoteKeyboardTests
    {
        [Fact]
        public void AKeyWaitsForAKeyboardStillBeingSetUpAndReachesEveryKeyboardInOrder()
        {
            var log = new List<string>();
            var first = new TaskCompletionSource<IVncRemoteKeyboard>();
            var keyboard = new CompositeRemoteKeyboard(first.Task, Task.FromResult<IVncRemoteKeyboard>(new Keyboard("second", log)));

            // The event is handled on another thread, because the call blocks until the first
            // keyboard exists.
            var handling = Task.Run(() => keyboard.HandleKeyEvent(this, new KeyChangedEventArgs(KeySym.A, true)));
            // After 100 ms the call must still be waiting.
            Assert.False(handling.Wait(100));

            first.SetResult(new Keyboard("first", log));
            Assert.True(handling.Wait(5000));
            Assert.Equal(new[] { "first A", "second A" }, log);
        }

        /// <summary>
        /// Records each key it receives under its own name in a shared list, so the order across
        /// keyboards can be checked.
        /// </summary>
        private class Keyboard : IVncRemoteKeyboard
        {
            private readonly string name;
            private readonly List<string> log;

            public Keyboard(string name, List<string> log)
            {
                this.name = name;
                this.log = log;
            }

            public void HandleKeyEvent(object sender, KeyChangedEventArgs e) => this.log.Add($"{this.name} {e.Keysym}");
        }
    }
}
