using System.Threading.Tasks;

namespace Moonlit.Scheduling
{
    /// <summary>
    /// The base of a caller's jobs; its public properties are stored as JSON with the job.
    /// </summary>
    public abstract class Job
    {
        /// <summary>
        /// The "group/name" key of the job.
        /// </summary>
        public string Name { get; set; }

        public bool IsRecoverable { get; set; }

        public abstract Task Execute(IExecutionContext context);
    }
}
