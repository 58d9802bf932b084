/*
 * Two configuration format versions with explicit values 1 and 2;
 * default(XctestConfigurationFormat) is 0, which matches no member.
 */
namespace Dalrilor.iOS.Instruments.XcuiTest
{
    public enum XctestConfigurationFormat
    {
        Version1 = 1,

        Version2 = 2
    }
}
