namespace Dalrilor.iOS.Apps
{
    using global::Dalrilor.iOS.Apps;

    internal class FrameworkBundle : Bundle, IFrameworkBundle, IIpaPackage
    {
        public FrameworkBundle(IpaPackage parent, string root)
            : base(parent, root)
        {
        }

        /// <summary>
        /// gets a value indicating whether this <see cref="FrameworkBundle"/> is an extension.
        /// </summary>
        public bool IsApplicationExtension => false;

        /// <summary>
        /// Explicit implementation so IIpaPackage.ReadOnly returns the base Bundle's ReadOnly
        /// value.
        /// </summary>
        bool IIpaPackage.ReadOnly { get => base.ReadOnly; }
    }
}
