namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// The status of a UI automation script.
    /// </summary>
    public enum UIAutomationScriptStatus
    {
        NotStarted = 0,
        Running = 1,
        Stopped = 2,
    }
}
