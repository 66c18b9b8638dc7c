using System;
using System.Threading.Tasks;
using Android.App.Job;
using Android.Content;

namespace RennoTo.Droid
{
    /// <summary>
    /// The background refresh that MainActivity.ScheduleBGTask schedules. Its PluginList has this
    /// service as source, so every carrier call runs as a background run. With push-only
    /// notifications the backend sends the news and nothing is checked here.
    /// </summary>
    public class MyJobService : JobService
    {
        public override bool OnStartJob(JobParameters jobParams)
        {
            _ = Task.Run(async () =>
            {
                await Refresh();
                JobFinished(jobParams, false);
            });
            return true;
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
        }

        public static void CancelAllJobs(Context context)
        {
            ((JobScheduler)context.GetSystemService(Context.JobSchedulerService)).CancelAll();
        }
    }
}
