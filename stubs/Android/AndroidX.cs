// Stands in for the AndroidX binding's NotificationManagerCompat (AndroidX.Core.App) and for the
// Java base types of the Android binding (Java.Lang).
using System;
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat
    {
        NotificationManager manager;

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat { manager = (NotificationManager)context.GetSystemService(Context.NotificationService) };
        }

        public void CancelAll()
        {
            manager.CancelAll();
        }
    }
}

namespace Java.Lang
{
    public class Object
    {
    }

    public class Class
    {
        public string Name { get; private set; }

        public static Class FromType(Type type)
        {
            return new Class { Name = type.FullName };
        }
    }
}
