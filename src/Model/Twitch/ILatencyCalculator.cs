/*
 * Contract for one asynchronous latency recomputation.
 */
using System.Threading.Tasks;

namespace SoldaFen.Model.Twitch
{
    public interface ILatencyCalculator
    {
        Task CalculateLatency();
    }
}
