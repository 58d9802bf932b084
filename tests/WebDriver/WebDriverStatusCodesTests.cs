/*
 * Checks how WebDriverError values map to HTTP status codes and to the error strings sent to
 * clients.
 */
using System.Net;
using Dalrilor.Primitives;
using Dalrilor.WebDriver.Interpreters;
using Xunit;

namespace Dalrilor.WebDriver.Tests.WebDriver
{
    public class WebDriverStatusCodesTests
    {
        [Theory]
        [InlineData(WebDriverError.NoSuchElementError, HttpStatusCode.NotFound)]
        [InlineData(WebDriverError.InvalidSessionIdError, HttpStatusCode.NotFound)]
        [InlineData(WebDriverError.ScriptTimeout, HttpStatusCode.RequestTimeout)]
        [InlineData(WebDriverError.UnknownMethodError, HttpStatusCode.MethodNotAllowed)]
        [InlineData(WebDriverError.XPathLookupError, HttpStatusCode.InternalServerError)]
        public void Errors_MapToHttpStatus_UnderEitherName(WebDriverError error, HttpStatusCode expected)
        {
            // Each case pairs an error with the status it must map to; two of the cases share
            // NotFound.
            Assert.Equal(expected, WebDriverStatusCodes.GetStatusCode(error));
        }

        [Fact]
        public void ErrorStrings_CoverTheOlderNames_AndFallBackToUnknownError()
        {
            // NoSuchElementError has its own protocol string.
            Assert.Equal("no such element", WebDriverErrorStrings.GetErrorString(WebDriverError.NoSuchElementError));
            // An error with no string of its own falls back to unknown error.
            Assert.Equal("unknown error", WebDriverErrorStrings.GetErrorString(WebDriverError.NoAlertOpenError));
        }
    }
}
