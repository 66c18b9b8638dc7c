using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Android;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RennoTo.Tests
{
    /// <summary>
    /// Starts the app once for all tests, as the phone does, in a fresh personal folder and
    /// with its network pointed at the replacement servers.
    /// </summary>
    public static class TestApp
    {
        private static readonly Lazy<Task> started = new Lazy<Task>(async () =>
        {
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("rennoto").FullName);
            Environment.SetEnvironmentVariable("RENNOTO_NET", await Servers.ReplacementServers.StartAsync(0));
            // A first start greets the user with three notices.
            foreach (var answer in new[] { "ENTENDI", "OK", "ENTENDI" })
                Dialogs.Answers.Enqueue(answer);
            new Android.App.Instrumentation().CallActivityOnCreate(new Droid.MainActivity(), null);
            FirstPage = Xamarin.Forms.Shell.Current?.CurrentPage;
            await Until(() => Dialogs.Answers.Count == 0);
        });

        /// <summary>
        /// The page shown right after the start, before any test moved on.
        /// </summary>
        public static Xamarin.Forms.Page FirstPage { get; private set; }

        public static Task Start()
        {
            return started.Value;
        }

        /// <summary>
        /// Waits for a condition the app reaches on its own, failing after a few seconds.
        /// </summary>
        public static async Task Until(Func<bool> condition, int seconds = 15)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); !condition(); await Task.Delay(50))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("condition not reached");
            }
        }

        public static string LastDialog()
        {
            return Dialogs.Shown.LastOrDefault()?.Message;
        }
    }
}
