using System;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using OneSignalSDK.Xamarin;
using RennoTo.Views;
using Xamarin.Forms.Platform.Android;

namespace RennoTo.Droid
{
    /// <summary>
    /// The launcher activity: starts Forms and the app, stores the push device id, schedules the
    /// background refresh and opens the parcel of a tapped notification.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Instance;

        /// <summary>
        /// The background refresh interval for each item of the settings page's interval picker.
        /// </summary>
        private static readonly int[] IntervalMinutes = { 15, 30, 60, 120, 180 };

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            OneSignal.Default.Initialize("YOUR_ONESIGNAL_APP_ID");
            LoadApplication(new App());
            AppSettings.set("PushUserID", OneSignal.Default.UserId);
            ScheduleBGTask(this);
            OpenFromNotification(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            OpenFromNotification(intent);
        }

        /// <summary>
        /// A notification's intent carries the parcel's code in ID.
        /// </summary>
        private static void OpenFromNotification(Intent intent)
        {
            var codigo = intent?.GetStringExtra("ID");
            if (!string.IsNullOrEmpty(codigo))
                RemoteItemsPage.AddToOpen(codigo);
        }

        public static void ScheduleBGTask(Context context)
        {
            var minutes = IntervalMinutes[Math.Clamp(AppSettings.get("AndroidIntervaloFGTask", 1), 0, IntervalMinutes.Length - 1)];
            var job = new JobInfo.Builder(Constants.JOBSERVICE_ID, new ComponentName(context, Java.Lang.Class.FromType(typeof(MyJobService))))
                .SetPeriodic(minutes * 60 * 1000L)
                .SetRequiredNetworkType(NetworkType.Any)
                .SetPersisted(true)
                .Build();
            ((JobScheduler)context.GetSystemService(Context.JobSchedulerService)).Schedule(job);
        }
    }
}
