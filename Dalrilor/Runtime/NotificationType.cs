/*
 * Lists three notification categories, which take the implicit values 0, 1 and 2.
 */
namespace Dalrilor.Runtime
{
    public enum NotificationType
    {
        Devices,
        Applications,
        Sessions
    }
}
