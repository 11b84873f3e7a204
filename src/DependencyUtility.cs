/*
 * Registers the Quartz-backed scheduler and trigger factory as singletons on the application's
 * service collection. It then hands an optional callback a builder that wraps that same
 * collection, so extensions such as UseMySql can add their options.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Moonlit;
using Moonlit.App;

namespace Moonlit.Scheduling.QuartzImpl
{
    public static class DependencyUtility
    {
        public static IMoonlitApplicationBuilder AddQuartzScheduler(this IMoonlitApplicationBuilder app,
            Action<IQuartzSchedulerBuilder> configure = null)
        {
            app.Services.AddSingleton<IScheduler, QuartzScheduler>();
            app.Services.AddSingleton<ITriggerBuilder, QuartzTriggerBuilder>();
            // The callback runs right away, during registration; when it is null, nothing else is
            // added.
            configure?.Invoke(new QuartzSchedulerBuilderImpl(app.Services));
            return app;
        }

        internal class QuartzSchedulerBuilderImpl : IQuartzSchedulerBuilder
        {
            public QuartzSchedulerBuilderImpl(IServiceCollection services)
            {
                Services = services;
            }

            public IServiceCollection Services { get; }
        }

        public interface IQuartzSchedulerBuilder
        {
            public IServiceCollection Services { get; }
        }
    }
}
