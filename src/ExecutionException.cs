/*
 * A run failure carrying a message and a flag, set at construction, asking to fire again
 * immediately.
 */
using System;

namespace Moonlit.Scheduling
{
    public class ExecutionException : Exception
    {
        public ExecutionException(string message, bool refireImmediately = false) : base(message)
        {
            RefireImmediately = refireImmediately;
        }

        public bool RefireImmediately { get; }
    }
}
