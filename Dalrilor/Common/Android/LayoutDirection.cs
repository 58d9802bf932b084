/*
 * Layout direction codes of a resource configuration; Any (0) leaves it unspecified.
 */
namespace Dalrilor.Common.Android
{
    public enum LayoutDirection
    {
        Any = 0,
        LeftToRight = 1,
        RightToLeft = 2,
    }
}
