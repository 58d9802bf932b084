// Stand-in for MasterDevs.ChromeDevTools (not served by NuGet here): the Page-domain commands and
// the load event the project uses. Written from the project's callers only.
namespace MasterDevs.ChromeDevTools.Protocol.Chrome.Page
{
    /// <summary>
    /// Starts the Page events.
    /// </summary>
    [Command("Page.enable")]
    public class EnableCommand
    {
    }

    [CommandResponse("Page.enable")]
    public class EnableCommandResponse
    {
    }

    /// <summary>
    /// Stops the Page events.
    /// </summary>
    [Command("Page.disable")]
    public class DisableCommand
    {
    }

    [CommandResponse("Page.disable")]
    public class DisableCommandResponse
    {
    }

    /// <summary>
    /// Loads a URL in the page.
    /// </summary>
    [Command("Page.navigate")]
    public class NavigateCommand
    {
        public string Url { get; set; }
    }

    [CommandResponse("Page.navigate")]
    public class NavigateCommandResponse
    {
        public string FrameId { get; set; }
    }

    /// <summary>
    /// Reloads the page.
    /// </summary>
    [Command("Page.reload")]
    public class ReloadCommand
    {
        public bool IgnoreCache { get; set; }
    }

    /// <summary>
    /// Sent when the page has loaded.
    /// </summary>
    [Event("Page.loadEventFired")]
    public class LoadEventFiredEvent
    {
        public double Timestamp { get; set; }
    }
}
