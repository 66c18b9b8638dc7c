// Stands in for the Android binding's Android.Content, Android.Content.PM and Android.Content.Res
// (Context, Intent, ComponentName, package manager, resources) on a headless device: system
// services are shared by every context, started intents are kept in Context.StartedActivities,
// and a permission check answers granted.
using System;
using System.Collections.Generic;
using Android.App;
using Android.App.Job;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string JobSchedulerService = "jobscheduler";

        public static readonly List<Intent> StartedActivities = new List<Intent>();

        static readonly Dictionary<string, object> services = new Dictionary<string, object>
        {
            [NotificationService] = new NotificationManager(),
            [PowerService] = new PowerManager(),
            [JobSchedulerService] = new JobScheduler()
        };

        public string PackageName => "com.rennoto.droid";

        /// <summary>
        /// A new object with a fixed uid is built on every read, so changes made to it are not
        /// kept.
        /// </summary>
        public ApplicationInfo ApplicationInfo => new ApplicationInfo { PackageName = PackageName, Uid = 10123 };

        public PackageManager PackageManager { get; } = new PackageManager();

        public Resources Resources { get; } = new Resources();

        public object GetSystemService(string name)
        {
            return services.TryGetValue(name, out var service) ? service : null;
        }

        public Permission CheckSelfPermission(string permission)
        {
            return Permission.Granted;
        }

        /// <summary>
        /// Records the intent; an activity of the named class that is running gets it through
        /// OnNewIntent, as a singleTop activity would.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            lock (StartedActivities)
            {
                StartedActivities.Add(intent);
            }
            if (intent.Component != null && Activity.Running.TryGetValue(intent.Component.ClassName, out var activity))
            {
                activity.OnNewIntent(intent);
            }
        }
    }

    public class ComponentName
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context context, Java.Lang.Class cls) : this(context.PackageName, cls.Name)
        {
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    public class Intent
    {
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(Context context, Type type)
        {
            // Names the component by the .NET full type name, which is also the key
            // Activity.Running uses; Android would use the activity's Java class name.
            Component = new ComponentName(context.PackageName, type.FullName);
        }

        public string Action { get; private set; }

        public ComponentName Component { get; private set; }

        public Net.Uri Data { get; private set; }

        public List<string> Categories { get; } = new List<string>();

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value as string : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000
    }

    public class ApplicationInfo
    {
        public string PackageName { get; set; }

        public int Uid { get; set; }
    }

    public class ResolveInfo
    {
    }

    public class PackageManager
    {
        /// <summary>No other app is installed on this device, so no intent resolves.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            return new List<ResolveInfo>();
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Util.DisplayMetrics DisplayMetrics
        {
            get
            {
                var metrics = new Util.DisplayMetrics();
                new Views.Display().GetMetrics(metrics);
                return metrics;
            }
        }
    }

    public class ColorStateList
    {
        public Graphics.Color DefaultColor { get; private set; }

        public static ColorStateList ValueOf(Graphics.Color color)
        {
            // Keeps only the default color, whereas Android's ValueOf gives a list in which every
            // state maps to that one color.
            return new ColorStateList { DefaultColor = color };
        }
    }
}
