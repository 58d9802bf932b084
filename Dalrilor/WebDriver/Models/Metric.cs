/*
 * A named integer measurement with a unit string; no JSON attributes.
 */
namespace Dalrilor.WebDriver.Models
{
    public class Metric
    {
        public string Name { get; set; }

        public int Value { get; set; }

        public string Unit { get; set; }   
    }
}
