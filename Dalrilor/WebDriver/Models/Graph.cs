/*
 * Pairs an Id and Name with one dashboard graph.
 */
namespace Dalrilor.WebDriver.Models
{
    using Dalrilor.WebDriver.Backend.Models;

    public class Graph
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public DashboardGraph Data { get; set; }
    }
}
