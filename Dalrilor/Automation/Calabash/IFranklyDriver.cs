/*
 * Sends a FranklyRequest asynchronously and returns its FranklyResponse, under a settable Dialect.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Calabash
{
    internal interface IFranklyDriver
    {
        Dialect Dialect { get; set; }
        Task<FranklyResponse> ExecuteAsync(FranklyRequest request, CancellationToken cancellationToken);
    }
}
