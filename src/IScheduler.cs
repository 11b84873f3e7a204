/*
 * Adds, finds and deletes jobs by their "group/name" string, and starts or stops running them.
 */
using System.Threading.Tasks;

namespace Moonlit.Scheduling
{
    public interface IScheduler
    {
        Task AddJob<TJob>(TJob job, bool replace, params ITrigger[] triggers) where TJob : Job;
        Task<bool> DeleteJob(string name);
        Task<bool> ContainsJob(string name);
        Task Start();
        Task Stop();
    }
}
