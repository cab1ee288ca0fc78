// Stand-in for Shiny.Jobs: jobs registered with the job manager run on its interval while they
// stay registered, and at once on Run.
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Shiny.Jobs
{
    public enum InternetAccess { None, Any, Unmetered }

    public record JobInfo(
        string Identifier,
        Type JobType,
        bool RunOnForeground = false,
        Dictionary<string, string> Parameters = null,
        InternetAccess RequiredInternetAccess = InternetAccess.None,
        bool DeviceCharging = false,
        bool BatteryNotLow = false,
        bool IsSystemJob = false);

    public abstract class Job
    {
        protected Job(ILogger logger) => Logger = logger;

        protected ILogger Logger { get; }

        /// <summary>The least time between two scheduled runs; null runs on every tick.</summary>
        public TimeSpan? MinimumTime { get; set; }

        public DateTimeOffset? LastRunTime { get; private set; }

        internal async Task Execute(bool scheduled, CancellationToken cancelToken)
        {
            var now = DateTimeOffset.UtcNow;
            if (scheduled && MinimumTime is { } minimum && LastRunTime is { } last && now - last < minimum)
            {
                return;
            }

            LastRunTime = now;
            await Run(cancelToken);
        }

        protected abstract Task Run(CancellationToken cancelToken);
    }

    public interface IJobManager
    {
        JobInfo GetJob(string jobIdentifier);
        void Register(JobInfo jobInfo);
        Task Run(string jobIdentifier, CancellationToken cancelToken = default);
        void Cancel(string jobIdentifier);
    }

    public class JobManager : IJobManager
    {
        private static int running;

        /// <summary>How often registered jobs run; zero or less runs them only on demand.</summary>
        public static TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>How many job runs are under way.</summary>
        public static int Running => running;

        readonly IServiceProvider services;
        readonly ILogger<JobManager> logger;
        readonly ConcurrentDictionary<string, (JobInfo Info, Timer Timer)> registered = new();
        readonly ConcurrentDictionary<string, Job> instances = new();

        public JobManager(IServiceProvider services, IEnumerable<JobInfo> startupJobs, ILogger<JobManager> logger)
        {
            this.services = services;
            this.logger = logger;
            foreach (var job in startupJobs)
            {
                Register(job);
            }
        }

        public JobInfo GetJob(string jobIdentifier) =>
            registered.TryGetValue(jobIdentifier, out var entry) ? entry.Info : null;

        /// <summary>
        /// In this stub a registered job runs on an in-process timer every Interval, and the
        /// JobInfo's RequiredInternetAccess, DeviceCharging and BatteryNotLow values are ignored;
        /// Shiny hands jobs to the platform's background scheduler, which holds a job back until
        /// those conditions are met.
        /// </summary>
        public void Register(JobInfo jobInfo)
        {
            Cancel(jobInfo.Identifier);
            var timer = Interval > TimeSpan.Zero
                ? new Timer(_ => _ = RunJob(jobInfo, scheduled: true, CancellationToken.None), null, Interval, Interval)
                : null;
            registered[jobInfo.Identifier] = (jobInfo, timer);
        }

        public async Task Run(string jobIdentifier, CancellationToken cancelToken = default)
        {
            if (registered.TryGetValue(jobIdentifier, out var entry))
            {
                await RunJob(entry.Info, scheduled: false, cancelToken);
            }
        }

        public void Cancel(string jobIdentifier)
        {
            if (registered.TryRemove(jobIdentifier, out var entry))
            {
                entry.Timer?.Dispose();
            }
        }

        async Task RunJob(JobInfo jobInfo, bool scheduled, CancellationToken cancelToken)
        {
            Interlocked.Increment(ref running);
            try
            {
                var job = instances.GetOrAdd(jobInfo.Identifier,
                    _ => (Job)ActivatorUtilities.CreateInstance(services, jobInfo.JobType));
                await job.Execute(scheduled, cancelToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Job {Identifier} failed", jobInfo.Identifier);
            }
            finally
            {
                Interlocked.Decrement(ref running);
            }
        }
    }
}
