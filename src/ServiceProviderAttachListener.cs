/*
 * Injects the root service provider and a typed logger into each QuartzJobImpl just before Quartz
 * executes it. QuartzScheduler registers this listener for all jobs, and its other callbacks do
 * nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Moonlit.Scheduling.QuartzImpl
{
    public class ServiceProviderAttachListener : IJobListener
    {
        private readonly IServiceProvider _sp;

        public string Name { get; } = nameof(ServiceProviderAttachListener);

        public ServiceProviderAttachListener(IServiceProvider sp)
        {
            _sp = sp;
        }

        public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = new CancellationToken())
        {
            // Other job types pass through untouched.
            if (context.JobInstance is QuartzJobImpl impl)
            {
                impl.ServiceProvider = _sp;
                // The logger is resolved here from the root provider, while the job itself is
                // resolved later from a per-run scope.
                impl.Logger = _sp.GetRequiredService<ILogger<QuartzJobImpl>>();
            }

            return Task.CompletedTask;
        }

        public Task JobExecutionVetoed(IJobExecutionContext context,
            CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.CompletedTask;
        }

        public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException,
            CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.CompletedTask;
        }
    }
}
