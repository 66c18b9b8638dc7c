// Stands in for Xamarin.Essentials (its NuGet build throws off a device): the main thread is the
// calling thread, the clipboard keeps its texts, e-mails, launched URIs and browser pages are kept
// in public lists (composing an e-mail fails when Email.AppInstalled is off), device values come
// from Android.OS.Build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Device services become immediate calls: each one completes at once, and most of them record
    /// what they were given in a static list for tests to read.
    /// </summary>
    public static class MainThread
    {
        public static bool IsMainThread => true;

        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            return funcTask();
        }
    }

    public static class Clipboard
    {
        /// <summary>Every text put on the clipboard, the current one last.</summary>
        public static readonly List<string> Copied = new List<string>();

        public static Task SetTextAsync(string text)
        {
            lock (Copied)
            {
                Copied.Add(text);
            }
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync()
        {
            lock (Copied)
            {
                return Task.FromResult(Copied.LastOrDefault());
            }
        }
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static readonly List<EmailMessage> Composed = new List<EmailMessage>();

        /// <summary>Whether the device has an e-mail app: without one, composing fails.</summary>
        public static bool AppInstalled = true;

        public static Task ComposeAsync(EmailMessage message)
        {
            if (!AppInstalled)
                throw new NotSupportedException("No e-mail app is installed.");
            lock (Composed)
            {
                Composed.Add(message);
            }
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static readonly List<string> Opened = new List<string>();

        public static Task OpenAsync(string uri)
        {
            lock (Opened)
            {
                Opened.Add(uri);
            }
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static readonly List<string> Opened = new List<string>();

        /// <summary>
        /// The launch mode is ignored here; Essentials uses it to choose between an in-app browser
        /// and an external one.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            lock (Opened)
            {
                Opened.Add(uri);
            }
            return Task.CompletedTask;
        }
    }

    public enum DevicePlatform
    {
        Unknown,
        Android
    }

    public enum DeviceIdiom
    {
        Unknown,
        Phone
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static string Manufacturer => global::Android.OS.Build.Manufacturer;

        public static string Model => global::Android.OS.Build.Model;

        public static string Name => global::Android.OS.Build.Model;

        public static string VersionString => "13";

        public static Version Version => new Version(VersionString + ".0");
    }

    public enum EnergySaverStatus
    {
        Unknown,
        On,
        Off
    }

    public static class Battery
    {
        /// <summary>
        /// Always Off in this stub, whatever the device's power-saving state, unlike Essentials,
        /// which reads it.
        /// </summary>
        public static EnergySaverStatus EnergySaverStatus => EnergySaverStatus.Off;
    }
}
