/*
 * Creates interval triggers wrapped as QuartzTrigger, with their names parsed into Quartz trigger
 * keys.
 */
using System;
using Quartz;

namespace Moonlit.Scheduling.QuartzImpl
{
    public class QuartzTriggerBuilder : ITriggerBuilder
    {
        public Moonlit.Scheduling.ITrigger CreateSimple(string triggerName, TimeSpan interval,
            DateTimeOffset? startAt = null, DateTimeOffset? endAt = null, int? count = null)
        {
            var trId = QuartzUtility.ParseTriggerKey(triggerName);
            var trigger = TriggerBuilder.Create().WithIdentity(trId)
                .StartAt(startAt ?? DateTime.Now)
                .EndAt(endAt)
                .WithSimpleSchedule(b =>
                {
                    b.WithInterval(interval);
                    // Without a count, the trigger repeats indefinitely. The count is a repeat
                    // count, so 3 gives four firings in total.
                    if (count == null)
                        b.RepeatForever();
                    else
                        b.WithRepeatCount(count.Value);
                });
            return new QuartzTrigger(trigger);
        }
    }
}
