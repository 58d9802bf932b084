/*
 * Groups four integer figures as a plain data container; nothing here computes them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dalrilor.WebDriver.Backend.Models
{
    public class KeyStatistics
    {
        public int DeviceTime { get; set; }
        public int Devices { get; set; }
        public int OperatingSystems { get; set; }
        public int AverageFileSize { get; set; }

    }
}
