namespace Dalrilor.Runtime
{
    /// <summary>
    /// The version of an application installed on a device; each platform has its own form
    /// (see <see cref="Android.AndroidApplicationVersion"/> and <see cref="iOS.ApplicationVersion"/>).
    /// </summary>
    public interface IApplicationVersion
    {
    }
}
