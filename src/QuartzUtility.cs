/*
 * Splits "group/name" strings into Quartz job and trigger keys.
 */
using System;
using Quartz;

namespace Moonlit.Scheduling.QuartzImpl
{
    public static class QuartzUtility
    {
        public static JobKey ParseJobKey(string s)
        {
            var p = s.Split('/');
            // For example, "reports/daily" gives name daily in group reports, plain "daily" uses
            // group "default", and "a/b/c" throws.
            return p.Length switch
            {
                1 => new JobKey(p[0], "default"),
                2 => new JobKey(p[1], p[0]),
                _ => throw new ArgumentOutOfRangeException(s + "不是合法的组名")
            };
        }

        public static TriggerKey ParseTriggerKey(string s)
        {
            var p = s.Split('/');
            return p.Length switch
            {
                1 => new TriggerKey(p[0]),
                2 => new TriggerKey(p[1], p[0]),
                _ => throw new ArgumentOutOfRangeException(s + "不是合法的组名")
            };
        }
    }
}
