using System;
using Microsoft.Extensions.DependencyInjection;

namespace Moonlit.Scheduling.QuartzImpl
{
    public static class QuartzSchedulerBuilderExtensions
    {
        /// <summary>
        /// The connection string is read when the options are built, not when this is called.
        /// </summary>
        public static DependencyUtility.IQuartzSchedulerBuilder UseMySql(this DependencyUtility.IQuartzSchedulerBuilder builder,
            Func<string> connectionString, string tablePrefix = "QRTZ_")
        {
            builder.Services.Configure<QuartzOptions>(impl =>
            {
                // JSON serialization keeps job data readable in the database tables.
                impl.Props["quartz.serializer.type"] = "json";
                impl.Props["quartz.jobStore.type"] = "Quartz.Impl.AdoJobStore.JobStoreTX, Quartz";
                impl.Props["quartz.jobStore.driverDelegateType"] = "Quartz.Impl.AdoJobStore.StdAdoDelegate, Quartz";
                impl.Props["quartz.jobStore.tablePrefix"] = tablePrefix;
                impl.Props["quartz.jobStore.dataSource"] = "myDS";
                impl.Props["quartz.dataSource.myDS.connectionString"] =
                    connectionString();
                impl.Props["quartz.dataSource.myDS.provider"] = "MySql";
                // With useProperties true, job data values must be strings; AddJob stores only
                // strings.
                impl.Props["quartz.jobStore.useProperties"] = "true";
            });
            return builder;
        }
    }
}
