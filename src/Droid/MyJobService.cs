using System;
using System.Threading.Tasks;
using Android.App.Job;
using Android.Content;
using RennoTo.Views;

namespace RennoTo.Droid
{
    /// <summary>
    /// The background refresh that MainActivity.ScheduleBGTask schedules. Its PluginList has this
    /// service as source, so every carrier call runs as a background run. With push-only
    /// notifications the backend sends the news and nothing is checked here.
    /// </summary>
    public class MyJobService : JobService
    {
        /// <summary>
        /// Called on the main thread: the refresh goes on there, between its network waits, and
        /// finishes the job.
        /// </summary>
        public override bool OnStartJob(JobParameters jobParams)
        {
            _ = Run(jobParams);
            return true;
        }

        private async Task Run(JobParameters jobParams)
        {
            await Refresh();
            JobFinished(jobParams, false);
        }

        public override bool OnStopJob(JobParameters jobParams)
        {
            return true;
        }

        internal async Task Refresh()
        {
            if (AppSettings.get("PushNotificationsOnly", false))
                return;
            var items = new ObservableRangeCollection<TrackerViewObject>(await AppSettings.GetEncomendas(0));
            await new PendentesViewModel(new CheckEncomendas(new PluginList(this))).LoadItems(items, false, true);
            AppSettings.set("LATESTBGRUN2", DateTime.Now);
            // With the app open, Em trânsito shows what this run stored.
            if (RemoteItemsPage.remoteItemsPage != null)
                await RemoteItemsPage.ReloadItems(false, false);
        }

        public static void CancelAllJobs(Context context)
        {
            ((JobScheduler)context.GetSystemService(Context.JobSchedulerService)).CancelAll();
        }
    }
}
