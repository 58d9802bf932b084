/*
 * Supplies a list of PerformanceMetric values asynchronously and can be cancelled, and
 * IiOSAutomationDriver extends it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime.Performance
{
    public interface IPerformanceDataSource
    {
        Task<IList<PerformanceMetric>> GetPerformanceData(CancellationToken cancellationToken);
    }
}
