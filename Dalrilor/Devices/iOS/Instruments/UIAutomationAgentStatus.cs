namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// The status of the UI automation agent in an app.
    /// </summary>
    public enum UIAutomationAgentStatus
    {
        NotRunning = 0,
        Running = 1,
    }
}
