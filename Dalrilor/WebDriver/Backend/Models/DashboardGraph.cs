/*
 * Holds passed and failed counts together as plain data.
 */
namespace Dalrilor.WebDriver.Backend.Models
{
	public class DashboardGraph
	{
		public int Passed { get; set; }

		public int Failed { get; set; }
	}
}
