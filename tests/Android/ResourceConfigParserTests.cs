/*
 * Checks that ResourceConfigParser reads a dash-separated Android qualifier string in a fixed
 * qualifier order, filling one config property per qualifier, and that a qualifier appearing after
 * one that belongs later in the order is skipped.
 */
using Dalrilor.Common.Android;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Android
{
    public class ResourceConfigParserTests
    {
        [Fact]
        public void Parse_ReadsQualifiersInOrder_AndSkipsOnesOutOfOrder()
        {
            var config = ResourceConfigParser.Parse("mcc310-mnc4-en-rUS-ldrtl-sw600dp-xlarge-land-night-xhdpi-12key-v21");

            Assert.Equal((310, 4, "en", "US"), (config.Mcc, config.Mnc, config.Language, config.Region));
            Assert.Equal(LayoutDirection.RightToLeft, config.LayoutDirection);
            Assert.Equal(600, config.SmallestWidth);
            Assert.Equal(ScreenSize.ExtraLarge, config.ScreenSize);
            Assert.Equal(ScreenOrientation.Landscape, config.ScreenOrientation);
            Assert.Equal(NightMode.Night, config.NightMode);
            Assert.Equal(ScreenPixelDensity.XHDpi, config.ScreenPixelDensity);
            Assert.Equal(PrimaryTextInputMethod._12key, config.PrimaryTextInputMethod);
            Assert.Equal(21, config.PlatformVersion);

            // land comes later in the order than a language, so once land is read, en is out of
            // order and Language stays null.
            var late = ResourceConfigParser.Parse("land-en");
            Assert.Equal(ScreenOrientation.Landscape, late.ScreenOrientation);
            Assert.Null(late.Language);
        }
    }
}
