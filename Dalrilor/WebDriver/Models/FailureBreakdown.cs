/*
 * Pairs an Id and Name with a list of dashboard table graphs.
 */
namespace Dalrilor.WebDriver.Models
{
    using Dalrilor.WebDriver.Backend.Models;
    using System.Collections.Generic;

    public class FailureBreakdown
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<DashboardTableGraph> Data { get; set; }
    }
}
