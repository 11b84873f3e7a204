using System;

namespace Moonlit.Scheduling
{
    public class ExecutionException : Exception
    {
        public ExecutionException(string message, bool refireImmediately = false, Exception inner = null)
            : base(message, inner)
        {
            RefireImmediately = refireImmediately;
        }

        public bool RefireImmediately { get; }
    }
}
