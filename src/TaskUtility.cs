using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Moonlit.Utility
{
    public static class TaskUtility
    {
        /// <summary>
        /// Awaits the task without capturing the current context.
        /// </summary>
        public static ConfiguredTaskAwaitable AnyContext(this Task task)
        {
            return task.ConfigureAwait(false);
        }

        public static ConfiguredTaskAwaitable<T> AnyContext<T>(this Task<T> task)
        {
            return task.ConfigureAwait(false);
        }
    }
}
