/*
 * Pairs a success flag with a message describing the outcome of an operation.
 */
namespace Dalrilor.WebDriver.Models
{
    public class StatusReport
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
