// Stands in for the Android binding's Android.OS, Android.Provider, Android.Net, Android.Media,
// Android.Runtime and Android.Manifest: a device on Android 13 (API 33) whose maker is none of the
// ones the app looks for, where the app is already exempt from battery optimisation (the user can
// take it off PowerManager.Exempt, as in the system's battery settings).
using System.Collections.Generic;

namespace Android
{
    /// <summary>
    /// Fixed platform values for one emulated phone; PowerManager.Exempt is the only state, and it
    /// is read again on each check.
    /// </summary>
    public class Manifest
    {
        public class Permission
        {
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        O = 26,
        Q = 29,
        Tiramisu = 33
    }

    public static class Build
    {
        public static string Manufacturer => "Google";

        public static string Model => "sdk_gphone64_x86_64";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public class Bundle
    {
    }

    public class PowerManager
    {
        public static readonly List<string> Exempt = new List<string> { "com.rennoto.droid" };

        public bool IsIgnoringBatteryOptimizations(string packageName)
        {
            return Exempt.Contains(packageName);
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionChannelNotificationSettings = "android.settings.CHANNEL_NOTIFICATION_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
        public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";
        public const string ExtraChannelId = "android.provider.extra.CHANNEL_ID";
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2
    }

    public enum AudioContentType
    {
        Sonification = 4
    }

    public enum AudioUsageKind
    {
        Notification = 5
    }

    public static class RingtoneManager
    {
        /// <summary>
        /// The type is ignored and the notification sound is always returned, unlike Android, which
        /// gives each type its own default.
        /// </summary>
        public static Net.Uri GetDefaultUri(RingtoneType type)
        {
            return Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }

    public class AudioAttributes
    {
        public AudioContentType ContentType { get; private set; }

        public AudioUsageKind Usage { get; private set; }

        public class Builder
        {
            readonly AudioAttributes attributes = new AudioAttributes();

            public Builder SetContentType(AudioContentType contentType)
            {
                attributes.ContentType = contentType;
                return this;
            }

            public Builder SetUsage(AudioUsageKind usage)
            {
                attributes.Usage = usage;
                return this;
            }

            /// <summary>
            /// Returns the builder's single instance, so later Set calls change an object already
            /// built; Android builds a new one each time.
            /// </summary>
            public AudioAttributes Build()
            {
                return attributes;
            }
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Library resource ids need no update: the app's ids are its own constants.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
