/*
 * Runs a short scheduler demo. Logging, the job type and the Quartz-backed scheduler are all
 * registered on the application's one service collection, and the provider built from it supplies
 * the scheduler and the trigger builder. Two print jobs are added before Start, one under a group
 * and one under a bare name. After three seconds the grouped job is checked, deleted and checked
 * again, and then the scheduler stops.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.App;
using Moonlit.Scheduling;
using Moonlit.Scheduling.QuartzImpl;

namespace Moonlit.Example
{
    // The application's side: its builder over its own services, and a job of its own.
    public class AppBuilder : IMoonlitApplicationBuilder
    {
        public IServiceCollection Services { get; } = new ServiceCollection();
    }

    public class PrintJob : Job
    {
        public string Message { get; set; }
        public int Count { get; set; }

        public override Task Execute(IExecutionContext context)
        {
            Console.WriteLine($"run {Name}: {Message} ({Count})");
            return Task.CompletedTask;
        }
    }

    public static class Program
    {
        // With a connection string (argument or MOONLIT_MYSQL) jobs are kept in MySQL/MariaDB.
        public static async Task Main(string[] args)
        {
            // An argument takes precedence over MOONLIT_MYSQL; with neither set, UseMySql is not
            // called.
            var mysql = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("MOONLIT_MYSQL");
            var app = new AppBuilder();
            app.Services.AddLogging(l => l.AddSimpleConsole(o => o.SingleLine = true));
            app.Services.AddTransient<PrintJob>();
            app.AddQuartzScheduler(q =>
            {
                if (!string.IsNullOrEmpty(mysql))
                    q.UseMySql(() => mysql);
            });
            await using var sp = app.Services.BuildServiceProvider();
            var scheduler = sp.GetRequiredService<IScheduler>();
            var triggers = sp.GetRequiredService<ITriggerBuilder>();
            // replace true overwrites an existing "reports/daily" instead of throwing, which
            // matters when a MySQL store still holds it from a previous run.
            await scheduler.AddJob(new PrintJob { Name = "reports/daily", Message = "hello", Count = 1 }, true,
                triggers.CreateSimple("reports/daily", TimeSpan.FromSeconds(1)));
            // count 1 means one repeat, so this job runs twice.
            await scheduler.AddJob(new PrintJob { Name = "cleanup", Message = "bare name", Count = 2 }, true,
                triggers.CreateSimple("cleanup", TimeSpan.FromSeconds(1), count: 1));
            await scheduler.Start();
            await Task.Delay(TimeSpan.FromSeconds(3));
            Console.WriteLine("contains reports/daily: " + await scheduler.ContainsJob("reports/daily"));
            Console.WriteLine("delete reports/daily: " + await scheduler.DeleteJob("reports/daily"));
            Console.WriteLine("contains reports/daily: " + await scheduler.ContainsJob("reports/daily"));
            await scheduler.Stop();
        }
    }
}
