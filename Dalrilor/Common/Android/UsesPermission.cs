namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Permissions that your app needs in order to run.
    /// </summary>
    /// <remarks>
    /// This element requests a security permission that your application
    /// must be granted in order for it to operate correctly.  Permissions
    /// themselves are declared elsewhere with the
    /// <code>permission</code> element;
    /// </remarks>
    public class UsesPermission
    {
        /// <summary>
        /// Gets or sets the highest version of Android SDK on which this permission is required.
        /// </summary>
        public string MaxSdkVersion { get; set; }

        /// <summary>
        /// Gets or sets the name of permission.
        /// </summary>
        public string Name { get; set; }
    }
}
