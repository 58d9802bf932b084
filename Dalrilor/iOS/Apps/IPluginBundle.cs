namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents a plugin bundle (<c>PlugIns/X.appex</c> or <c>PlugIns/X.xctest</c>) inside an
    /// iOS application.
    /// </summary>
    public interface IPluginBundle : IBundle
    {
    }
}
