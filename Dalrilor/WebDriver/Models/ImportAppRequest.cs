/*
 * Names the device and app for an app import request.
 */
namespace Dalrilor.WebDriver.Models
{
    public class ImportAppRequest
    {
        public string DeviceId { get; set; }

        public string AppId { get; set; }
    }
}
