/*
 * Checks how AppleVersion reads Apple build strings, which malformed strings it rejects, and how
 * it orders versions.
 */
using System;
using Dalrilor.Devices.iOS;
using Xunit;

namespace Dalrilor.WebDriver.Tests.iOS
{
    public class AppleVersionTests
    {
        [Fact]
        public void Parse_SplitsMajorMinorArchitectureBuildAndRevision()
        {
            // This string parses to major 9, letter 'C' and architecture 1, and ToString gives
            // back the same string.
            var version = AppleVersion.Parse("9C1104a");

            Assert.Equal(9, version.Major);
            Assert.Equal('C', version.Minor);
            Assert.Equal(1, version.Architecture);
            Assert.Equal("9C1104a", version.ToString());
        }

        [Theory]
        [InlineData("13")]
        [InlineData("G36")]
        [InlineData("13G")]
        [InlineData("13Ga6")]
        public void Parse_RejectsMalformedBuilds(string value)
        {
            // Each of these strings lacks part of the number-letter-digits shape, or has a letter
            // in it again after the digits start.
            Assert.Throws<ArgumentOutOfRangeException>(() => AppleVersion.Parse(value));
        }

        [Fact]
        public void Versions_OrderByMajorThenMinorThenBuild()
        {
            Assert.True(AppleVersion.iOS8_0 < AppleVersion.iOS9_3_5);
            // Both strings have major 17 and letter 'A', so build 577 against 860 decides the
            // order.
            Assert.True(AppleVersion.Parse("17A577") < AppleVersion.Parse("17A860"));
            // Letter 'G' outranks 'A', even though 68 is less than 860.
            Assert.True(AppleVersion.Parse("17G68") > AppleVersion.Parse("17A860"));
            Assert.True(AppleVersion.DifferByBuildNumberOnly(AppleVersion.Parse("17A577"), AppleVersion.Parse("17A860")));
        }
    }
}
