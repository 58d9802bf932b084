namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// The physical orientation of the device, as a recorded orientation change names it (without
    /// its <c>UIDeviceOrientation</c> prefix).
    /// </summary>
    public enum UIDeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6,
    }
}
