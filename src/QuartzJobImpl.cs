/*
 * Runs one stored job firing: it reads the job's type alias and JSON state from the job data map,
 * resolves that type from a fresh DI scope, overlays the JSON onto it and executes it.
 * ServiceProvider and Logger must be assigned before Execute runs, and the attach listener does
 * this. Failures are logged and rethrown as JobExecutionException.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.App;
using Newtonsoft.Json;
using Quartz;
using Quartz.Impl;

namespace Moonlit.Scheduling.QuartzImpl
{
    /// <summary>
    /// Quartz will not run two firings of the same job key at once.
    /// </summary>
    [DisallowConcurrentExecution]
    public class QuartzJobImpl : global::Quartz.IJob
    {
        const int EventLog = 93313;

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                // A job that lacks either entry returns without running or logging anything.
                if (!context.JobDetail.JobDataMap.TryGetValue("data", out var data))
                    return;
                if (!context.JobDetail.JobDataMap.TryGetValue("type", out var type))
                    return;
                var jobType = TypeAlias.GetType(type.ToString());
                using var scope = ServiceProvider.CreateScope();
                var job = (global::Moonlit.Scheduling.Job) scope.ServiceProvider.GetRequiredService(jobType);
                // Null JSON values are skipped, so properties that the DI-built instance already
                // set keep their values.
                JsonConvert.PopulateObject(data.ToString(), job,
                    new JsonSerializerSettings() {NullValueHandling = NullValueHandling.Ignore});
                var ctx = new ExecutionContext()
                {
                    Scheduler = ServiceProvider.GetRequiredService<IScheduler>()
                };
                await job.Execute(ctx);
                Logger.LogInformation(EventLog, "执行任务成功 " + job.Name);
            }
            catch (global::Moonlit.Scheduling.ExecutionException ex)
            {
                Logger.LogWarning(EventLog, ex, "执行任务失败");
                // Only this job-defined exception can ask Quartz to refire at once; every other
                // failure passes false.
                throw new JobExecutionException(ex, ex.RefireImmediately);
            }
            catch (MoonlitValidationException ex)
            {
                Logger.LogWarning(EventLog, ex, "执行任务失败");
                throw new JobExecutionException(ex, false);
            }
            catch (Exception ex)
            {
                Logger.LogError(EventLog, ex, "执行任务失败");
                throw new JobExecutionException(ex, false);
            }
        }

        public IServiceProvider ServiceProvider { get; set; }
        public ILogger Logger { get; set; }
    }
}
