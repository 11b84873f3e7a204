/*
 * Carries the scheduler that a running job can use to schedule further work.
 */
using System.Threading;

namespace Moonlit.Scheduling.QuartzImpl
{
    public partial class ExecutionContext : IExecutionContext
    {
        public ExecutionContext()
        {
        }

        public IScheduler Scheduler { get; set; }
    }
}
