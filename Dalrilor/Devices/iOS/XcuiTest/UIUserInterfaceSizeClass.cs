namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// The horizontal or vertical size class of an element in a snapshot.
    /// </summary>
    public enum UIUserInterfaceSizeClass
    {
        Unspecified = 0,
        Compact = 1,
        Regular = 2,
    }
}
