/*
 * Holds named passed and failed counts; Total adds them, e.g. 7 passed and 3 failed give 10.
 */
using System.ComponentModel.DataAnnotations;

namespace Dalrilor.WebDriver.Backend.Models
{
    public class DashboardTableGraph
    {
        [Key]
        public string Title { get; set; }

        public int Passed { get; set; }

        public int Failed { get; set; }

        public int Total { get {  return this.Passed + this.Failed; } }
    }
}
