/*
 * Groups the data for a dashboard view: key statistics, two single graphs and five sequences of
 * table graphs, each sequence broken down by a different dimension such as device, application or
 * operating system.
 */
namespace Dalrilor.WebDriver.Models
{
    using Dalrilor.WebDriver.Backend.Models;
    using System.Collections.Generic;

    public class DashboardData
    {
        public KeyStatistics KeyStatistics { get; set; }

        public DashboardGraph ResultsByTest { get; set; }

        public DashboardGraph ResultsByDeviceAggregated { get; set; }

        public IEnumerable<DashboardTableGraph> ResultsByDevice { get; set; }

        public IEnumerable<DashboardTableGraph> ResultsByApplication { get; set; }

        public IEnumerable<DashboardTableGraph> ResultsByManufacturer { get; set; }

        public IEnumerable<DashboardTableGraph> ResultsByOperatingSystem { get; set; }

        public IEnumerable<DashboardTableGraph> ResultsByFormFactor { get; set; }
    }
}
