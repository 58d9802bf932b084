namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// A bundle nested inside an iOS application package. It reads the archive of its parent
    /// package, with <see cref="Root"/> as its app folder.
    /// </summary>
    internal abstract class Bundle : IpaPackage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Bundle"/> class.
        /// </summary>
        /// <param name="parent">
        /// The application package that contains the bundle.
        /// </param>
        /// <param name="root">
        /// The folder of the bundle in the archive, ending with <c>/</c>.
        /// </param>
        protected Bundle(IpaPackage parent, string root)
            : base(parent.Archive, parent.ReadOnly, root)
        {
            this.Root = root;
        }

        /// <summary>
        /// Gets the folder of the bundle in the archive.
        /// </summary>
        public string Root { get; }

        /// <summary>
        /// The archive belongs to the parent package, so disposing a bundle leaves it open.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> when called from <see cref="Common.AppPackages.Package.Dispose()"/>.
        /// </param>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
