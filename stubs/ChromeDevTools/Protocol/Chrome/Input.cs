// Stand-in for MasterDevs.ChromeDevTools (not served by NuGet here): the Input-domain commands the
// project sends. Written from the project's callers only.
namespace MasterDevs.ChromeDevTools.Protocol.Chrome.Input
{
    /// <summary>
    /// Sends a key event to the page.
    /// </summary>
    [Command("Input.dispatchKeyEvent")]
    public class DispatchKeyEventCommand
    {
        public string Type { get; set; }

        public string Text { get; set; }

        public string UnmodifiedText { get; set; }
    }

    /// <summary>
    /// Scrolls by a distance from a point, in page pixels.
    /// </summary>
    [Command("Input.synthesizeScrollGesture")]
    public class SynthesizeScrollGestureCommand
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double XDistance { get; set; }

        public double YDistance { get; set; }

        public long Speed { get; set; }
    }

    [CommandResponse("Input.synthesizeScrollGesture")]
    public class SynthesizeScrollGestureCommandResponse
    {
    }

    /// <summary>
    /// Taps at a point, in page pixels.
    /// </summary>
    [Command("Input.synthesizeTapGesture")]
    public class SynthesizeTapGestureCommand
    {
        public double X { get; set; }

        public double Y { get; set; }

        public long Duration { get; set; }

        public long TapCount { get; set; }

        public string GestureSourceType { get; set; }
    }
}
