namespace Dalrilor.Primitives
{
    /// <summary>
    /// The mobile operating systems a device runs and an application package targets. Apple's
    /// system goes by three names in the callers (<see cref="iOS"/>, <see cref="IOS"/> and
    /// <see cref="Apple"/>); they share one value.
    /// </summary>
    public enum MobileOperatingSystem
    {
        /// <summary>
        /// The operating system is not known, or any operating system is accepted.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Google's Android.
        /// </summary>
        Android = 1,

        /// <summary>
        /// Apple's iOS.
        /// </summary>
        iOS = 2,

        /// <summary>
        /// Apple's iOS, as the application store names it.
        /// </summary>
        IOS = iOS,

        /// <summary>
        /// Apple's iOS, as the session names it.
        /// </summary>
        Apple = iOS,
    }
}
