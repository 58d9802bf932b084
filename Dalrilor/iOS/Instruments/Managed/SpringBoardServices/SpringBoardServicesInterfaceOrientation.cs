namespace Dalrilor.iOS.Instruments.Managed.SpringBoardServices
{
    /// <summary>
    /// An enumeration of all possible interface orientations to which the SpringBoard can be set.
    /// </summary>
    public enum SpringBoardServicesInterfaceOrientation
    {
        /// <summary>
        /// The state of the device before it is fully initialized.
        /// </summary>
        InterfaceOrientationUnknown = 0,

        /// <summary>
        /// The state of the device when the screen looks correct to someone holding it vertically in their hand, with the Home button at the bottom.
        /// </summary>
        InterfaceOrientationPortrait = 1,

        /// <summary>
        /// The state of the device when the screen looks correct to someone holding it vertically in their hand, with the Home button at the top.
        /// </summary>
        InterfaceOrientationPortraitUpsideDown = 2,

        /// <summary>
        /// The state of the device when the screen looks correct to someone holding it horizontally in their hand, with the Home button pointing to the right.
        /// </summary>
        InterfaceOrientationLandscapeRight = 3,

        /// <summary>
        /// The state of the device when the screen looks correct to someone holding it horizontally in their hand, with the Home button pointing to the left.
        /// </summary>
        InterfaceOrientationLandscapeLeft = 4,

        /// <summary>
        /// Short names for the values above, as the screenshot feed reads them.
        /// </summary>
        PortraitUpsideDown = InterfaceOrientationPortraitUpsideDown,
        LandscapeRight = InterfaceOrientationLandscapeRight,
        LandscapeLeft = InterfaceOrientationLandscapeLeft,
    }
}
