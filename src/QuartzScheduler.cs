/*
 * Adapts the framework scheduler interface onto a single Quartz scheduler, which the constructor
 * builds. Jobs are stored as QuartzJobImpl details whose data map carries the job's type alias and
 * its JSON form. Names of the form "group/name" map to Quartz keys through QuartzUtility. Dispose
 * shuts the scheduler down.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Moonlit.Utility;
using Newtonsoft.Json;
using Quartz;
using Quartz.Impl;
using IJob = Quartz.IJob;

namespace Moonlit.Scheduling.QuartzImpl
{
    public class QuartzScheduler : Scheduling.IScheduler, IDisposable
    {
        private global::Quartz.IScheduler _scheduler;

        public QuartzScheduler(IServiceProvider sp, IOptions<QuartzOptions> options)
        {
            var props = new NameValueCollection
            {
                { "quartz.serializer.type", "binary" }
            };
            // Configured properties are copied after the default, so they override it; UseMySql,
            // for example, switches the serializer to json.
            foreach (var prop in options.Value.Props)
            {
                props[prop.Key] = prop.Value;
            }

            var factory = new StdSchedulerFactory(props);
            _scheduler = factory.GetScheduler().GetAwaiter().GetResult();
            // Without this listener, QuartzJobImpl would have no service provider or logger when
            // it runs.
            _scheduler.ListenerManager.AddJobListener(new ServiceProviderAttachListener(sp));
        }

        public async Task AddJob<TJob>(TJob job, bool replace, params Scheduling.ITrigger[] triggers)
            where TJob : Moonlit.Scheduling.Job
        {
            var jobId = QuartzUtility.ParseJobKey(job.Name);
            IDictionary<string, object> data = new Dictionary<string, object>()
            {
                { "type", TypeAlias.GetTypeName(typeof(TJob)) },
                { "data", JsonConvert.SerializeObject(job) }
            };
            var detail = JobBuilder.Create<QuartzJobImpl>().WithIdentity(jobId)
                .SetJobData(new JobDataMap(data)).RequestRecovery(job.IsRecoverable).Build();
            // Only QuartzTrigger instances are kept; triggers of any other ITrigger type are
            // dropped without error.
            var quartzTriggers =
                triggers.OfType<QuartzTrigger>().Select(x => x.Build());

            // With replace set to false, Quartz rejects a job or trigger whose key already exists.
            await _scheduler.ScheduleJob(detail, quartzTriggers.ToList().AsReadOnly(), replace).AnyContext();
        }

        public async Task<bool> DeleteJob(string name)
        {
            var jobId = QuartzUtility.ParseJobKey(name);
            return await _scheduler.DeleteJob(jobId).AnyContext();
        }

        public async Task<bool> ContainsJob(string name)
        {
            var jobId = QuartzUtility.ParseJobKey(name);
            var detail = await _scheduler.GetJobDetail(jobId).AnyContext();
            // A null detail means no job is stored under that key.
            return detail != null;
        }

        public async Task Start()
        {
            await _scheduler.Start();
        }

        public async Task Stop()
        {
            await _scheduler.Shutdown().AnyContext();
        }

        public void Dispose()
        {
            Stop().GetAwaiter().GetResult();
        }
    }
}
