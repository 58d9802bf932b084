/*
 * Screen size class codes from Small (1) to ExtraLarge (4); Any (0) means unspecified.
 */
namespace Dalrilor.Common.Android
{
    public enum ScreenSize
    {
        Any = 0,
        Small = 1,
        Normal = 2,
        Large = 3,
        ExtraLarge = 4,
    }
}
