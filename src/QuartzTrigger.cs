/*
 * Wraps a Quartz trigger builder; QuartzScheduler calls Build only for triggers of this type when
 * it schedules a job.
 */
using Moonlit.Scheduling;
using Quartz;

namespace Moonlit.Scheduling.QuartzImpl
{
    public class QuartzTrigger : Moonlit.Scheduling.ITrigger
    {
        private readonly TriggerBuilder _trigger;

        public QuartzTrigger(TriggerBuilder trigger)
        {
            _trigger = trigger;
        }

        public global::Quartz.ITrigger Build()
        {
            return _trigger.Build();
        }
    }
}
