namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// The order in which the <see cref="XcuiTestController"/> names the processes whose crash
    /// reports the test manager collects.
    /// </summary>
    public enum CrashReportProcessOrder
    {
        SpringboardBackboardXctestBundle = 0,
        XctestBackboardBundleSpringboard = 1,
        BackboardSpringboardXctestBundle = 2,
        XctestSpringboardBackboardBundle = 3,
    }
}
