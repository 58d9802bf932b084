namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents a framework bundle (<c>Frameworks/X.framework</c>) inside an iOS application.
    /// </summary>
    public interface IFrameworkBundle : IBundle
    {
    }
}
