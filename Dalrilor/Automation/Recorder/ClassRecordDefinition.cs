namespace Dalrilor.Automation.Recorder
{
    /// <summary>
    /// Describes a widget class whose actions the on-device recorder reports. The start-recording request sends a list of them; an empty list records every class.
    /// </summary>
    public class ClassRecordDefinition
    {
    }
}
