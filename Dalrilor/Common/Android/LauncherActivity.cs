namespace Dalrilor.Common.Android
{
    /// <summary>
    /// An activity of the manifest that the launcher can start (action MAIN, category LAUNCHER).
    /// </summary>
    public class LauncherActivity
    {
        /// <summary>
        /// Gets or sets the class name of the activity.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the icon of the activity, possibly a resource reference, or <c>null</c>.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets the value of the <c>android:enabled</c> attribute, or <c>null</c> if it is
        /// not set.
        /// </summary>
        public bool? Enabled { get; set; }

        /// <summary>
        /// Gets or sets the resource token of the activity's name, as it stands in the manifest.
        /// </summary>
        public string ResourceToken { get; set; }
    }
}
