/*
 * Makes a trigger firing every interval, bounded by optional start, end and repeat count.
 */
using System;

namespace Moonlit.Scheduling
{
    public interface ITriggerBuilder
    {
        ITrigger CreateSimple(string triggerName, TimeSpan interval, DateTimeOffset? startAt = null,
            DateTimeOffset? endAt = null, int? count = null);
    }
}
