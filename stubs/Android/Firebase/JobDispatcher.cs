// Stand-in for the Firebase JobDispatcher binding: jobs are really scheduled. When a job's execution
// window opens, a timer starts its service's OnStartJob on the main thread; JobFinished(needsReschedule)
// retries it after its retry strategy's backoff, or, for a recurring job, opens its next window one
// period (the window's end) after the last one opened; Cancel removes it. The stand-in phone always has
// a network, so the network constraints always hold.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Firebase.JobDispatcher
{
    /// <summary>
    /// The real JobParameters also gives the job's service, extras, trigger, constraints and retry
    /// strategy; this stub exposes only the tag.
    /// </summary>
    public interface IJobParameters
    {
        string Tag { get; }
    }

    public abstract class JobService : Android.App.Service
    {
        /// <summary>True while the work goes on after returning (it ends with JobFinished).</summary>
        public abstract bool OnStartJob(IJobParameters job);

        /// <summary>The job was stopped while running; true asks for a retry.</summary>
        public abstract bool OnStopJob(IJobParameters job);

        public void JobFinished(IJobParameters job, bool needsReschedule)
        {
            JobDriver.Finished(this, job as Job, needsReschedule);
        }
    }

    public abstract class JobTrigger
    {
        JobTrigger()
        {
        }

        /// <summary>Run between WindowStart and WindowEnd seconds from scheduling.</summary>
        public sealed class ExecutionWindowTrigger : JobTrigger
        {
            internal ExecutionWindowTrigger(int windowStart, int windowEnd)
            {
                WindowStart = windowStart;
                WindowEnd = windowEnd;
            }

            public int WindowStart { get; }

            public int WindowEnd { get; }
        }
    }

    public static class Trigger
    {
        /// <summary>
        /// This stub accepts any pair of seconds, unlike the real Trigger.executionWindow, which
        /// rejects a negative start or an end before the start.
        /// </summary>
        public static JobTrigger.ExecutionWindowTrigger ExecutionWindow(int windowStart, int windowEnd)
        {
            return new JobTrigger.ExecutionWindowTrigger(windowStart, windowEnd);
        }
    }

    public static class Constraint
    {
        public const int OnUnmeteredNetwork = 1;
        public const int OnAnyNetwork = 2;
        public const int DeviceCharging = 4;
    }

    public sealed class RetryStrategy
    {
        public const int RetryPolicyExponential = 1;
        public const int RetryPolicyLinear = 2;

        internal RetryStrategy(int policy, int initialBackoff, int maximumBackoff)
        {
            Policy = policy;
            InitialBackoff = initialBackoff;
            MaximumBackoff = maximumBackoff;
        }

        public int Policy { get; }

        /// <summary>Seconds.</summary>
        public int InitialBackoff { get; }

        /// <summary>Seconds.</summary>
        public int MaximumBackoff { get; }
    }

    public sealed class Job : IJobParameters
    {
        Job()
        {
        }

        public string Tag { get; private set; }
        public Type Service { get; private set; }
        public JobTrigger Trigger { get; private set; }
        public bool IsRecurring { get; private set; }
        public bool ShouldReplaceCurrent { get; private set; }
        public RetryStrategy RetryStrategy { get; private set; }
        public IReadOnlyList<int> Constraints { get; private set; } = new int[0];

        /// <summary>When the job's next window opens (local time); while it runs, when the running
        /// window opened.</summary>
        public DateTime NextRun { get; internal set; }

        /// <summary>How many times the dispatcher started it.</summary>
        public int Runs { get; internal set; }

        /// <summary>Consecutive runs that finished asking to be rescheduled.</summary>
        public int Failures { get; internal set; }

        public bool IsRunning => RunningService != null;

        internal JobService RunningService { get; set; }
        internal Timer Timer { get; set; }

        public sealed class Builder
        {
            readonly Job job = new Job { RetryStrategy = new RetryStrategy(RetryStrategy.RetryPolicyExponential, 30, 3600) };

            internal Builder()
            {
            }

            internal Builder SetService(Type service, string tag)
            {
                job.Service = service;
                job.Tag = tag;
                return this;
            }

            /// <summary>
            /// Constraints are stored here, but nothing in this stub reads them, so a job starts
            /// even when it asks for DeviceCharging; the real dispatcher waits until every
            /// constraint holds.
            /// </summary>
            public Builder SetConstraints(params int[] constraints)
            {
                job.Constraints = constraints;
                return this;
            }

            public Builder SetReplaceCurrent(bool replaceCurrent)
            {
                job.ShouldReplaceCurrent = replaceCurrent;
                return this;
            }

            public Builder SetTrigger(JobTrigger trigger)
            {
                job.Trigger = trigger;
                return this;
            }

            public Builder SetRecurring(bool recurring)
            {
                job.IsRecurring = recurring;
                return this;
            }

            public Builder SetRetryStrategy(RetryStrategy retryStrategy)
            {
                job.RetryStrategy = retryStrategy;
                return this;
            }

            /// <summary>
            /// Here only a missing service or tag throws, whereas the real builder validates the
            /// whole job and throws a ValidationException for any invalid setting.
            /// </summary>
            public Job Build()
            {
                if (job.Service == null || job.Tag == null)
                    throw new InvalidOperationException("A job needs a service and a tag.");
                return job;
            }
        }
    }

    public class FirebaseJobDispatcher
    {
        public const int ScheduleResultSuccess = 0;
        public const int CancelResultSuccess = 0;

        internal FirebaseJobDispatcher()
        {
        }

        public Job.Builder NewJobBuilder() => new Job.Builder();

        public RetryStrategy NewRetryStrategy(int policy, int initialBackoff, int maximumBackoff)
        {
            return new RetryStrategy(policy, initialBackoff, maximumBackoff);
        }

        /// <summary>
        /// Schedule and Cancel in this stub always report success; the real dispatcher can return
        /// other result codes, such as when no driver is available.
        /// </summary>
        public int Schedule(Job job)
        {
            JobDriver.Schedule(job);
            return ScheduleResultSuccess;
        }

        public int Cancel(string tag)
        {
            JobDriver.Cancel(tag);
            return CancelResultSuccess;
        }
    }

    public static class FirebaseJobDispatcherHelpers
    {
        public static FirebaseJobDispatcher CreateJobDispatcher(this Context context) => new FirebaseJobDispatcher();

        public static Job.Builder SetService<T>(this Job.Builder builder, string tag) where T : JobService
        {
            return builder.SetService(typeof(T), tag);
        }
    }

    /// <summary>The phone's job scheduler: holds the scheduled jobs and starts them on time.</summary>
    internal static class JobDriver
    {
        /// <summary>The scheduler never retries sooner than this (a backoff of 0 would retry at once, forever).</summary>
        internal static readonly TimeSpan MinimumBackoff = TimeSpan.FromSeconds(30);

        static readonly List<Job> jobs = new List<Job>();

        internal static IReadOnlyList<Job> Jobs
        {
            get
            {
                lock (jobs)
                    return jobs.ToList();
            }
        }

        internal static void Schedule(Job job)
        {
            Job replaced;
            lock (jobs)
            {
                replaced = jobs.FirstOrDefault(j => j.Tag == job.Tag);
                if (replaced != null && !job.ShouldReplaceCurrent)
                    return;
                if (replaced != null)
                    Remove(replaced);
                jobs.Add(job);
                var window = job.Trigger as JobTrigger.ExecutionWindowTrigger;
                Arm(job, DateTime.Now.AddSeconds(window?.WindowStart ?? 0));
            }
            if (replaced != null)
                Stop(replaced);
        }

        internal static void Cancel(string tag)
        {
            Job cancelled;
            lock (jobs)
            {
                cancelled = jobs.FirstOrDefault(j => j.Tag == tag);
                if (cancelled != null)
                    Remove(cancelled);
            }
            if (cancelled != null)
                Stop(cancelled);
        }

        internal static void Clear()
        {
            lock (jobs)
            {
                foreach (var job in jobs.ToList())
                    Remove(job);
            }
        }

        static void Remove(Job job)
        {
            jobs.Remove(job);
            job.Timer?.Dispose();
            job.Timer = null;
        }

        // A job stopped while it ran hears OnStopJob; its later JobFinished is ignored.
        static void Stop(Job job)
        {
            var service = job.RunningService;
            job.RunningService = null;
            if (service != null)
                PhoneHost.Post(() => service.OnStopJob(job));
        }

        static void Arm(Job job, DateTime at)
        {
            job.NextRun = at;
            job.Timer?.Dispose();
            var delay = at - DateTime.Now;
            if (delay < TimeSpan.Zero)
                delay = TimeSpan.Zero;
            using (ExecutionContext.SuppressFlow())
                job.Timer = new Timer(_ => PhoneHost.Post(() => Start(job)), null, delay, Timeout.InfiniteTimeSpan);
        }

        // On the main thread, as Android starts a job service.
        static void Start(Job job)
        {
            JobService service;
            lock (jobs)
            {
                if (!jobs.Contains(job) || job.IsRunning)
                    return;
                service = (JobService)Activator.CreateInstance(job.Service);
                job.RunningService = service;
                job.Runs++;
            }
            bool working;
            try
            {
                working = service.OnStartJob(job);
            }
            catch
            {
                Completed(service, job, false);
                throw;
            }
            if (!working)
                Completed(service, job, false);
        }

        internal static void Finished(JobService service, Job job, bool needsReschedule)
        {
            if (job != null)
                PhoneHost.Post(() => Completed(service, job, needsReschedule));
        }

        static void Completed(JobService service, Job job, bool needsReschedule)
        {
            lock (jobs)
            {
                if (job.RunningService != service || !jobs.Contains(job))
                    return;
                job.RunningService = null;
                if (needsReschedule)
                {
                    job.Failures++;
                    Arm(job, DateTime.Now + Backoff(job.RetryStrategy, job.Failures));
                }
                else
                {
                    job.Failures = 0;
                    var window = job.Trigger as JobTrigger.ExecutionWindowTrigger;
                    if (job.IsRecurring && window != null)
                    {
                        var next = job.NextRun.AddSeconds(Math.Max(1, window.WindowEnd));
                        Arm(job, next > DateTime.Now ? next : DateTime.Now);
                    }
                    else
                    {
                        Remove(job);
                    }
                }
            }
        }

        static TimeSpan Backoff(RetryStrategy retry, int failures)
        {
            double seconds = retry.Policy == RetryStrategy.RetryPolicyLinear
                ? (double)retry.InitialBackoff * failures
                : retry.InitialBackoff * Math.Pow(2, failures - 1);
            seconds = Math.Min(seconds, retry.MaximumBackoff);
            var backoff = TimeSpan.FromSeconds(seconds);
            return backoff < MinimumBackoff ? MinimumBackoff : backoff;
        }
    }
}
