namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Holds the name of the staging folder; it is a constant string only.
    /// </summary>
    internal class Paths
    {
        /// <summary>
        /// Contains the name of the staging folder for app packages.
        /// </summary>
        public const string PkgPath = "PublicStaging";
    }
}
