// Stands in for the Android binding's Android.App and Android.App.Job: the application context,
// activities (Instrumentation.CallActivityOnCreate is how the phone creates one), notifications
// (NotificationManager keeps channels and posted notifications in public lists; a PendingIntent
// sends its intent), and the job scheduler (keeps scheduled jobs in a list a test can run).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        internal static readonly Dictionary<string, Activity> Running = new Dictionary<string, Activity>();

        public Intent Intent { get; set; }

        public IWindowManager WindowManager { get; } = new WindowManager();

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
            // Unlike Android, this registers the activity by its .NET type name, so
            // Context.StartActivity can pass later intents for this class to it through
            // OnNewIntent.
            Running[GetType().FullName] = this;
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>Every permission is already granted here, so nothing is asked.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // Runs as a plain StartActivity: the request code is ignored and no result ever comes
            // back to the caller, unlike Android.
            StartActivity(intent);
        }
    }

    public class Instrumentation
    {
        /// <summary>
        /// The app's personal folder exists on a device before its first activity starts.
        /// </summary>
        public void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            System.IO.Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.DoNotVerify));
            activity.OnCreate(icicle);
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        OneShot = 0x40000000
    }

    public class PendingIntent
    {
        Context context;

        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Ignores requestCode and flags and makes a new object on every call, whereas Android
            // may return an existing PendingIntent for an equal intent and request code.
            return new PendingIntent { context = context, Intent = intent };
        }

        public void Send()
        {
            context.StartActivity(Intent);
        }
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public Graphics.Color LightColor { get; set; }

        public NotificationVisibility LockscreenVisibility { get; set; }

        /// <summary>
        /// This and the setters below discard their arguments, so only the id, name, importance,
        /// light color and lockscreen visibility are kept.
        /// </summary>
        public void SetSound(Net.Uri sound, Media.AudioAttributes audioAttributes)
        {
        }

        public void EnableLights(bool lights)
        {
        }

        public void SetShowBadge(bool showBadge)
        {
        }

        public void EnableVibration(bool vibration)
        {
        }

        public void SetVibrationPattern(long[] vibrationPattern)
        {
        }
    }

    public class Notification
    {
        public string Tag { get; internal set; }

        public int Id { get; internal set; }

        public string ChannelId { get; private set; }

        public string Title { get; private set; }

        public string Text { get; private set; }

        public PendingIntent ContentIntent { get; private set; }

        public bool AutoCancel { get; private set; }

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetChannelId(string channelId)
            {
                notification.ChannelId = channelId;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            /// <summary>
            /// Icon, ticker, category, defaults and visibility are all discarded here, so a
            /// notification built without an icon is still accepted.
            /// </summary>
            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetTicker(string tickerText)
            {
                return this;
            }

            public Builder SetCategory(string category)
            {
                return this;
            }

            public Builder SetDefaults(NotificationDefaults defaults)
            {
                return this;
            }

            public Builder SetVisibility(NotificationVisibility visibility)
            {
                return this;
            }

            public Notification Build()
            {
                // Returns the builder's single Notification object on every call, so a setter
                // called after Build changes a notification that was already built or posted.
                return notification;
            }
        }
    }

    public class NotificationManager
    {
        public readonly List<NotificationChannel> Channels = new List<NotificationChannel>();

        public readonly List<Notification> Notifications = new List<Notification>();

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (Channels)
            {
                return Channels.FirstOrDefault(c => c.Id == channelId);
            }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels)
            {
                // Replaces a stored channel that has the same id outright, whereas Android keeps
                // an existing channel and updates only a few of its fields.
                Channels.RemoveAll(c => c.Id == channel.Id);
                Channels.Add(channel);
            }
        }

        /// <summary>A notification with the same tag and id replaces the one shown.</summary>
        public void Notify(string tag, int id, Notification notification)
        {
            notification.Tag = tag;
            notification.Id = id;
            lock (Notifications)
            {
                Notifications.RemoveAll(n => n.Tag == tag && n.Id == id);
                Notifications.Add(notification);
            }
        }

        public void CancelAll()
        {
            lock (Notifications)
            {
                Notifications.Clear();
            }
        }
    }

    public class Service : Context
    {
    }
}

namespace Android.App.Job
{
    public enum NetworkType
    {
        None = 0,
        Any = 1,
        Unmetered = 2
    }

    public class JobInfo
    {
        public int Id { get; private set; }

        public ComponentName Service { get; private set; }

        public long IntervalMillis { get; private set; }

        public NetworkType NetworkType { get; private set; }

        public bool IsPersisted { get; private set; }

        public class Builder
        {
            readonly JobInfo job = new JobInfo();

            public Builder(int jobId, ComponentName jobService)
            {
                job.Id = jobId;
                job.Service = jobService;
            }

            public Builder SetPeriodic(long intervalMillis)
            {
                job.IntervalMillis = intervalMillis;
                return this;
            }

            public Builder SetRequiredNetworkType(NetworkType networkType)
            {
                job.NetworkType = networkType;
                return this;
            }

            public Builder SetPersisted(bool isPersisted)
            {
                job.IsPersisted = isPersisted;
                return this;
            }

            public JobInfo Build()
            {
                return job;
            }
        }
    }

    public class JobParameters
    {
        internal readonly TaskCompletionSource<bool> finished = new TaskCompletionSource<bool>();

        public JobParameters(int jobId)
        {
            JobId = jobId;
        }

        public int JobId { get; }

        /// <summary>Completes when the service calls JobFinished, with its wantsReschedule.</summary>
        public Task<bool> Finished => finished.Task;
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        public void JobFinished(JobParameters @params, bool wantsReschedule)
        {
            @params.finished.TrySetResult(wantsReschedule);
        }
    }

    public class JobScheduler
    {
        public const int ResultSuccess = 1;

        readonly List<JobInfo> jobs = new List<JobInfo>();

        public IList<JobInfo> AllPendingJobs
        {
            get
            {
                lock (jobs)
                {
                    return jobs.ToList();
                }
            }
        }

        /// <summary>A job with the same id replaces the scheduled one.</summary>
        public int Schedule(JobInfo job)
        {
            lock (jobs)
            {
                jobs.RemoveAll(j => j.Id == job.Id);
                jobs.Add(job);
            }
            // Always reports success; no constraint is checked and no job is ever rejected.
            return ResultSuccess;
        }

        public void Cancel(int jobId)
        {
            lock (jobs)
            {
                jobs.RemoveAll(j => j.Id == jobId);
            }
        }

        public void CancelAll()
        {
            lock (jobs)
            {
                jobs.Clear();
            }
        }
    }
}
