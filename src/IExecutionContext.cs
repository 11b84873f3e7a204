/*
 * What a running job receives: the scheduler it runs under.
 */
namespace Moonlit.Scheduling
{
    public interface IExecutionContext
    {
        IScheduler Scheduler { get; }
    }
}
