/*
 * Tests the Quartz-backed scheduler through the library's interfaces and, where needed, through
 * Quartz types directly. Each test builds a fresh service provider with Build, which also swaps in
 * an empty TestJob.Runs queue. Jobs record every run in that queue, and Next waits for the next
 * entry, so tests read runs in order. Because Runs is static and shared, tests must not run in
 * parallel, and the assembly attribute turns that off. The MySQL test needs MOONLIT_MYSQL and
 * fails without it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.App;
using Moonlit.Scheduling.QuartzImpl;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Moonlit.Scheduling.Tests
{
    public class TestJob : Job
    {
        /// <summary>
        /// Shared by every instance; Build replaces it with an empty queue at the start of each
        /// test.
        /// </summary>
        public static BlockingCollection<(TestJob Job, IExecutionContext Context)> Runs = new();
        public string Message { get; set; }
        public string Source { get; set; }
        public string Fail { get; set; }

        public override Task Execute(IExecutionContext context)
        {
            Runs.Add((this, context));
            // The run is recorded before Fail is checked, so failing runs are counted too; each
            // named value throws a different exception type, and any other value, null included,
            // completes normally.
            return Fail switch
            {
                "refire" => throw new ExecutionException(Fail, true),
                "validation" => throw new MoonlitValidationException(Fail),
                "other" => throw new InvalidOperationException(Fail),
                _ => Task.CompletedTask
            };
        }
    }

    public class SchedulerTests
    {
        class App : IMoonlitApplicationBuilder
        {
            public IServiceCollection Services { get; } = new ServiceCollection();
        }

        /// <summary>
        /// A logger that keeps only the level of each entry, in order, so a test can compare the
        /// exact levels one run wrote.
        /// </summary>
        class Levels : List<LogLevel>, ILogger
        {
            public IDisposable BeginScope<TState>(TState state) => null;
            public bool IsEnabled(LogLevel level) => true;
            public void Log<TState>(LogLevel level, EventId id, TState state, Exception ex,
                Func<TState, Exception, string> format) => Add(level);
        }

        static ServiceProvider Build(Action<DependencyUtility.IQuartzSchedulerBuilder> configure = null)
        {
            // configure may be null, as most tests pass none; MySQL tests use it to switch stores.
            TestJob.Runs = new();
            var app = new App();
            app.Services.AddLogging();
            // Every container-made instance gets Source "container", which tells a job built by
            // the container apart from the one passed to AddJob.
            app.Services.AddTransient(_ => new TestJob { Source = "container" });
            app.AddQuartzScheduler(configure);
            return app.Services.BuildServiceProvider();
        }

        /// <summary>
        /// Test triggers fire every 100 ms; count null leaves repeats open, which the CreateSimple
        /// test sees as RepeatCount -1.
        /// </summary>
        static ITrigger Simple(ServiceProvider sp, string name, int? count = null, DateTimeOffset? startAt = null) =>
            sp.GetRequiredService<ITriggerBuilder>().CreateSimple(name, TimeSpan.FromMilliseconds(100), startAt,
                count: count);

        static (TestJob Job, IExecutionContext Context) Next()
        {
            // Blocks up to 30 seconds for the next recorded run and fails with "no run" if none
            // comes.
            Assert.True(TestJob.Runs.TryTake(out var run, TimeSpan.FromSeconds(30)), "no run");
            return run;
        }

        /// <summary>
        /// AddQuartzScheduler must hand its callback the same IServiceCollection and resolve one
        /// shared QuartzScheduler and a QuartzTriggerBuilder.
        /// </summary>
        [Fact]
        public void RegistersSchedulerAndTriggerBuilderIntoTheSameServices()
        {
            IServiceCollection seen = null;
            var app = new App();
            app.Services.AddLogging();
            app.AddQuartzScheduler(b => seen = b.Services);
            using var sp = app.Services.BuildServiceProvider();
            Assert.Same(app.Services, seen);
            Assert.IsType<QuartzScheduler>(sp.GetRequiredService<IScheduler>());
            Assert.Same(sp.GetRequiredService<IScheduler>(), sp.GetRequiredService<IScheduler>());
            Assert.IsType<QuartzTriggerBuilder>(sp.GetRequiredService<ITriggerBuilder>());
        }

        [Fact]
        public void CreateSimpleSetsStartEndIntervalAndRepeats()
        {
            using var sp = Build();
            var start = DateTimeOffset.UtcNow.AddHours(1);
            // Build on the QuartzTrigger gives the Quartz trigger; "g/t" splits into group g and
            // name t, and count 2 becomes RepeatCount 2.
            var told = (ISimpleTrigger) ((QuartzTrigger) sp.GetRequiredService<ITriggerBuilder>()
                .CreateSimple("g/t", TimeSpan.FromSeconds(5), start, start.AddDays(1), 2)).Build();
            Assert.Equal(new TriggerKey("t", "g"), told.Key);
            Assert.Equal(start, told.StartTimeUtc);
            Assert.Equal(start.AddDays(1), told.EndTimeUtc);
            Assert.Equal(TimeSpan.FromSeconds(5), told.RepeatInterval);
            Assert.Equal(2, told.RepeatCount);
            // With no start, end or count, the trigger starts now, has no end, and repeats without
            // limit (-1).
            var plain = (ISimpleTrigger) ((QuartzTrigger) Simple(sp, "t")).Build();
            Assert.InRange(plain.StartTimeUtc, DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow);
            Assert.Null(plain.EndTimeUtc);
            Assert.Equal(-1, plain.RepeatCount);
        }

        [Fact]
        public async Task StartedJobRunsFromItsJsonCountPlusOneTimes()
        {
            using var sp = Build();
            var scheduler = sp.GetRequiredService<IScheduler>();
            // Count 2 means 2 + 1 = 3 runs in all.
            await scheduler.AddJob(new TestJob { Name = "g/run", Message = "stored" }, false, Simple(sp, "g/run", 2));
            await scheduler.Start();
            for (var i = 0; i < 3; i++)
            {
                var (job, context) = Next();
                // Name and Message come from the stored job but Source comes from the container,
                // so each run's instance is container-made and then filled from the JSON.
                Assert.Equal(("g/run", "stored", "container"), (job.Name, job.Message, job.Source));
                Assert.Same(scheduler, context.Scheduler);
            }
            // The job goes when its trigger is done; no run may come after the third.
            for (var i = 0; i < 600 && await scheduler.ContainsJob("g/run"); i++)
                await Task.Delay(50);
            // The polling above allows up to 600 × 50 ms = 30 s for removal; after that, an empty
            // Runs shows that nothing beyond three runs was queued.
            Assert.False(await scheduler.ContainsJob("g/run"));
            Assert.Empty(TestJob.Runs);
        }

        /// <summary>
        /// Triggers start an hour ahead, so nothing fires; a second add under "g/once" with replace
        /// false throws even with a new trigger name, while replace true succeeds even when it
        /// reuses "g/a".
        /// </summary>
        [Fact]
        public async Task AddJobRefusesAnExistingKeyUnlessReplacing()
        {
            using var sp = Build();
            var scheduler = sp.GetRequiredService<IScheduler>();
            var later = DateTimeOffset.UtcNow.AddHours(1);
            await scheduler.AddJob(new TestJob { Name = "g/once" }, false, Simple(sp, "g/a", null, later));
            await Assert.ThrowsAsync<ObjectAlreadyExistsException>(() =>
                scheduler.AddJob(new TestJob { Name = "g/once" }, false, Simple(sp, "g/b", null, later)));
            await scheduler.AddJob(new TestJob { Name = "g/once" }, true, Simple(sp, "g/a", null, later));
        }

        /// <summary>
        /// A bare name lands in group "default", so "kept" and "default/kept" reach the same job;
        /// DeleteJob returns true once and then false.
        /// </summary>
        [Fact]
        public async Task ContainsAndDeleteFindTheJobByItsName()
        {
            using var sp = Build();
            var scheduler = sp.GetRequiredService<IScheduler>();
            await scheduler.AddJob(new TestJob { Name = "kept" }, false, Simple(sp, "kept", null, DateTimeOffset.UtcNow.AddHours(1)));
            Assert.True(await scheduler.ContainsJob("default/kept"));
            Assert.True(await scheduler.DeleteJob("kept"));
            Assert.False(await scheduler.ContainsJob("kept"));
            Assert.False(await scheduler.DeleteJob("kept"));
        }

        /// <summary>
        /// A scheduler built after the first provider is disposed must not see "g/gone", and once
        /// stopped, any call throws Quartz's SchedulerException.
        /// </summary>
        [Fact]
        public async Task StopAndDisposeShutQuartzDown()
        {
            using (var sp = Build())
            {
                await sp.GetRequiredService<IScheduler>().AddJob(new TestJob { Name = "g/gone" }, false,
                    Simple(sp, "g/gone", null, DateTimeOffset.UtcNow.AddHours(1)));
            }
            using var next = Build();
            var scheduler = next.GetRequiredService<IScheduler>();
            Assert.False(await scheduler.ContainsJob("g/gone"));
            await scheduler.Stop();
            await Assert.ThrowsAsync<SchedulerException>(() => scheduler.ContainsJob("g/gone"));
        }

        [Fact]
        public async Task FailedRunsLogAndRefireOnlyWhenAsked()
        {
            using var sp = Build();
            // Drives QuartzJobImpl directly with a hand-built Quartz context, bypassing the
            // scheduler; type and data go into the map only when non-null, so either can be
            // missing.
            async Task<(JobExecutionException, Levels)> Run(string type, string data)
            {
                var map = new JobDataMap();
                if (type != null)
                    map["type"] = type;
                if (data != null)
                    map["data"] = data;
                var detail = JobBuilder.Create<QuartzJobImpl>().SetJobData(map).Build();
                var trigger = (IOperableTrigger) TriggerBuilder.Create().StartNow().Build();
                // The Levels logger is read back afterwards to get exactly what this one run
                // logged.
                var impl = new QuartzJobImpl { ServiceProvider = sp, Logger = new Levels() };
                var context = new JobExecutionContextImpl(null,
                    new TriggerFiredBundle(detail, trigger, null, false, DateTimeOffset.UtcNow, null, null, null), impl);
                // Record.ExceptionAsync returns null when Execute completes, which the skip cases
                // rely on.
                var error = await Record.ExceptionAsync(() => impl.Execute(context));
                return ((JobExecutionException) error, (Levels) impl.Logger);
            }

            var type = TypeAlias.GetTypeName(typeof(TestJob));
            foreach (var (fail, refire, level) in new[]
                     {
                         ("refire", true, LogLevel.Warning), ("validation", false, LogLevel.Warning),
                         ("other", false, LogLevel.Error)
                     })
            {
                // Each failure comes back wrapped with the Fail text as its inner message: refire
                // sets RefireImmediately and logs a warning, validation logs a warning without
                // refire, and other logs one error.
                var (error, levels) = await Run(type, "{\"Fail\":\"" + fail + "\"}");
                Assert.Equal(fail, error.InnerException.Message);
                Assert.Equal(refire, error.RefireImmediately);
                Assert.Equal(new[] { level }, levels);
            }

            // A missing type or missing data must make the impl return without running, throwing
            // or logging.
            foreach (var (skipType, skipData) in new[] { (null, "{}"), (type, (string) null) })
            {
                var (error, levels) = await Run(skipType, skipData);
                Assert.Null(error);
                Assert.Empty(levels);
            }
            // Only the three failing runs reached TestJob.Execute; the two skipped ones never did.
            Assert.Equal(3, TestJob.Runs.Count);
        }

        /// <summary>
        /// A single slash splits group from name; a bare job name goes to "default", a bare trigger
        /// name to Quartz's default group, and two slashes throw.
        /// </summary>
        [Fact]
        public void NamesSplitIntoGroupAndName()
        {
            Assert.Equal(new JobKey("daily", "reports"), QuartzUtility.ParseJobKey("reports/daily"));
            Assert.Equal(new JobKey("reports", "default"), QuartzUtility.ParseJobKey("reports"));
            Assert.Equal(new TriggerKey("t", SchedulerConstants.DefaultGroup), QuartzUtility.ParseTriggerKey("t"));
            Assert.Throws<ArgumentOutOfRangeException>(() => QuartzUtility.ParseJobKey("a/b/c"));
            Assert.Throws<ArgumentOutOfRangeException>(() => QuartzUtility.ParseTriggerKey("a/b/c"));
        }

        [Fact]
        public async Task MySqlKeepsTheJobForTheNextScheduler()
        {
            var connection = Environment.GetEnvironmentVariable("MOONLIT_MYSQL");
            Assert.False(string.IsNullOrEmpty(connection), "MOONLIT_MYSQL is not set");
            using (var sp = Build(q => q.UseMySql(() => connection)))
            {
                var scheduler = sp.GetRequiredService<IScheduler>();
                // Clears any leftover from an earlier run, so AddJob with replace false cannot
                // clash.
                await scheduler.DeleteJob("mysql/kept");
                await scheduler.AddJob(new TestJob { Name = "mysql/kept", Message = "stored" }, false,
                    Simple(sp, "mysql/kept"));
            }
            // The job was added but never started under the first provider, so a second provider
            // on the same database must still find it and run it with its stored Message; deleting
            // it at the end leaves the database clean.
            using var next = Build(q => q.UseMySql(() => connection));
            var again = next.GetRequiredService<IScheduler>();
            Assert.True(await again.ContainsJob("mysql/kept"));
            await again.Start();
            Assert.Equal("stored", Next().Job.Message);
            Assert.True(await again.DeleteJob("mysql/kept"));
        }
    }
}
