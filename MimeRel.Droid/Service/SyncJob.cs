/*
 * Runs a background data sync as a recurring job under the Firebase JobDispatcher. Schedule
 * registers the job under a single tag with a time window built from a minute interval, replacing
 * any earlier job with that tag, and Cancel removes it by the same tag. When the job fires,
 * OnStartJob runs the sync off the main thread and reports completion through JobFinished, asking
 * for a reschedule only when the sync fails.
 */
using System;
using Android.Content;
using Firebase.JobDispatcher;
using MimeRel.Data;

namespace MimeRel.Droid.Service
{
    [Android.App.Service(Name = "com.peldalor.choferes.SyncJob")]
    [Android.App.IntentFilter(new[] { "com.firebase.jobdispatcher.ACTION_EXECUTE" })]
    public class SyncJob : JobService
    {
        // Schedule and Cancel share this tag, so Cancel finds the job only while the two match.
        static readonly string TAG = "X:QrValidationJob";

        IJobParameters job;
        cProgress serviceHelper;

        public override bool OnStartJob(IJobParameters jobParameters)
        {
            job = jobParameters;

            // The execution is offloaded onto a background thread because long-running work should not be 
            // performed on the main thread.
            System.Threading.Tasks.Task.Run(() =>
            {
                serviceHelper = new cProgress();
                serviceHelper.PerformSync((success, foundData) => {
                    // The second argument asks the dispatcher to reschedule, so only a failed sync
                    // is retried.
                    JobFinished(job, !success);
                });

            });
            // True tells the dispatcher the work goes on in another thread and ends with
            // JobFinished.
            return true;
        }

        public override bool OnStopJob(IJobParameters jobParameters)
        {
            serviceHelper = null;
            return true;
        }

        public static void Schedule(Context ctx, int retryMinutes)
        {
            var dispatcher = FirebaseJobDispatcherHelpers.CreateJobDispatcher(ctx);
            var sec = retryMinutes * 60;
            // With retryMinutes 5, sec is 300, giving a window of 240 to 360 seconds and a linear
            // retry from 240 up to 360. With 0, the window is 0 to 60 and the retry ceiling is
            // held at 300.
            var time = Trigger.ExecutionWindow(Math.Max(0, sec - 60), sec + 60);
            var retry = dispatcher.NewRetryStrategy(RetryStrategy.RetryPolicyLinear, Math.Max(0, sec - 60), Math.Max(300, sec + 60));

            Job myJob = FirebaseJobDispatcherHelpers
                        .SetService<SyncJob>(dispatcher.NewJobBuilder(), TAG)
                        .SetConstraints(Constraint.OnAnyNetwork)
                        .SetReplaceCurrent(true)
                        .SetTrigger(time)
                        .SetRecurring(true)
                        .SetRetryStrategy(retry)
                        .Build();


            dispatcher.Schedule(myJob);
        }

        public static void Cancel(Context ctx)
        {
            var dispatcher = FirebaseJobDispatcherHelpers.CreateJobDispatcher(ctx);

            dispatcher.Cancel(TAG);
        }
    }
}
