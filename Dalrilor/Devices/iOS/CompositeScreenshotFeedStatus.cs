/*
 * Four numbered feed states: booting, running, boot failure and a null feed.
 */
namespace Dalrilor.Devices.iOS
{
    public enum CompositeScreenshotFeedStatus
    {
        Booting = 0,

        Running = 1,

        BootFailed = 2,

        NullFeed = 3
    }
}
