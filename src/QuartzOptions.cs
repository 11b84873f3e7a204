/*
 * Holds extra Quartz scheduler properties, with keys matched regardless of case.
 */
using System;
using System.Collections.Generic;

namespace Moonlit.Scheduling.QuartzImpl
{
    public class QuartzOptions
    {
        public IDictionary<string, string> Props { get; } =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
