using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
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
            Environment.SetEnvironmentVariable("RENNOTO_NET", await Servers.ReplacementServers.StartAsync(0, Directory.CreateTempSubdirectory("rennoto-servers").FullName));
            // A first start greets the user with three notices.
            foreach (var answer in new[] { "ENTENDI", "OK", "ENTENDI" })
                Dialogs.Answers.Enqueue(answer);
            new Android.App.Instrumentation().CallActivityOnCreate(new Droid.MainActivity(), null);
            FirstPage = Shell.Current?.CurrentPage;
            await Until(() => Dialogs.Answers.Count == 0);
        });

        /// <summary>
        /// The page shown right after the start, before any test moved on.
        /// </summary>
        public static Page FirstPage { get; private set; }

        /// <summary>
        /// Starts the app once; each test then begins on Em trânsito with no dialog, popup or
        /// pushed page left by another.
        /// </summary>
        public static async Task Start()
        {
            await started.Value;
            while (Dialogs.Pending.Any())
                Dialogs.Answer(Dialogs.Pending[0].Buttons.LastOrDefault());
            Dialogs.Answers.Clear();
            if (PopupNavigation.Instance.PopupStack.Any())
                await PopupNavigation.Instance.PopAllAsync(false);
            var shell = Shell.Current;
            foreach (var section in shell.Items.SelectMany(i => i.Items))
            {
                while (section.Navigation.ModalStack.Any())
                    await section.Navigation.PopModalAsync(false);
                if (section.Navigation.NavigationStack.Count > 1)
                    await section.Navigation.PopToRootAsync(false);
            }
            await shell.GoToAsync("//Encomendas/Pendentes");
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

        /// <summary>
        /// The element and every element under it.
        /// </summary>
        public static IEnumerable<Element> All(Element e)
        {
            return new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));
        }

        /// <summary>
        /// Shows the tab with this title, as a tap on it does, and returns its page.
        /// </summary>
        public static T Tab<T>(string title) where T : Page
        {
            var tabs = (IShellItemController)Shell.Current.CurrentItem;
            var section = tabs.GetItems().First(s => s.Title == title);
            tabs.ProposeSection(section, true);
            return (T)((IShellContentController)section.CurrentItem).GetOrCreateContent();
        }
    }
}
