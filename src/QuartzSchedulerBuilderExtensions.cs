/*
 * Points the scheduler at a MySQL-backed ADO job store, including the JSON serializer, by
 * registering a QuartzOptions configuration that sets the Quartz properties it needs. These
 * entries are written only when the options are resolved, which QuartzScheduler's constructor
 * does.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Moonlit.Scheduling.QuartzImpl
{
    public static class QuartzSchedulerBuilderExtensions
    {
        public static DependencyUtility.IQuartzSchedulerBuilder UseMySql(this DependencyUtility.IQuartzSchedulerBuilder builder,
            Func<string> connectionString, string tablePrefix = "QRTZ_")
        {
            builder.Services.Configure<QuartzOptions>(options =>
            {
                options.Props["quartz.serializer.type"] = "json";
                options.Props["quartz.jobStore.type"] = "Quartz.Impl.AdoJobStore.JobStoreTX, Quartz";
                options.Props["quartz.jobStore.driverDelegateType"] = "Quartz.Impl.AdoJobStore.StdAdoDelegate, Quartz";
                options.Props["quartz.jobStore.tablePrefix"] = tablePrefix;
                options.Props["quartz.jobStore.dataSource"] = "myDS";
                // The delegate is called when the options are built, not when UseMySql runs, so
                // the connection string can come from configuration that is set up later.
                options.Props["quartz.dataSource.myDS.connectionString"] =
                    connectionString();
                options.Props["quartz.dataSource.myDS.provider"] = "MySql";
                options.Props["quartz.jobStore.useProperties"] = "true";
            });
            return builder;
        }
    }
}
