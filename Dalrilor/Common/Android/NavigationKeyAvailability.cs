/*
 * Navigation key availability codes of a resource configuration; Any (0) means unspecified.
 */
namespace Dalrilor.Common.Android
{
    public enum NavigationKeyAvailability
    {
        Any = 0,
        NavExposed = 1,
        NavHidden = 2,
    }
}
