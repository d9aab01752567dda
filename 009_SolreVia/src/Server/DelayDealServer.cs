/*
 * Waits timespan milliseconds, then invokes M_Action_Progress(true) on a thread-pool thread rather
 * than the caller's context.
 */
using System;
using System.Threading.Tasks;

namespace SolreVia.Server
{
    public class DelayDealServer
    {
        public Action<bool> M_Action_Progress;

        public async void DelayDeal(int timespan)
        {
            await Task.Delay(timespan).ConfigureAwait(false);
            M_Action_Progress?.Invoke(true);     
        }
    }
}
