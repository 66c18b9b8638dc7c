using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RennoTo.Views;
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

        /// <summary>
        /// Taps the item of the side menu with this title.
        /// </summary>
        public static void Menu(string title)
        {
            var shell = (IShellController)Shell.Current;
            shell.OnFlyoutItemSelected(shell.GenerateFlyoutGrouping().SelectMany(g => g).OfType<BaseShellItem>().Single(m => m.Title == title));
        }

        /// <summary>
        /// Taps this button, once it shows, on the app's own dialog (a MsgPopup on top of the popups,
        /// not answered yet) or on the oldest open system dialog, and returns the dialog's message.
        /// Given a title, the dialog of that title is answered, and the system notices shown before
        /// it are tapped through with their last button.
        /// </summary>
        public static async Task<string> Answer(string button, string title = null)
        {
            Func<string, string, bool> same = (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            InputAlertDialogBase<string> popup = null;
            Button own = null;
            Dialogs.Dialog system = null;
            await Until(() =>
            {
                popup = PopupNavigation.Instance.PopupStack.LastOrDefault() as InputAlertDialogBase<string>;
                popup = popup?.Content is MsgPopup m && !popup.PageClosedTask.IsCompleted && (title == null || same(m.FindByName<Label>("txtTitle").Text, title)) ? popup : null;
                own = new[] { "btnOk", "btnCancel" }.Select(n => popup?.Content.FindByName<Button>(n)).FirstOrDefault(b => b != null && b.IsVisible && same(b.Text, button));
                lock (Dialogs.Answers)
                    system = Dialogs.Pending.FirstOrDefault(d => title == null || same(d.Title, title));
                system = system?.Buttons.Any(b => same(b, button)) == true ? system : null;
                return own != null || system != null;
            });
            if (own != null)
            {
                own.SendClicked();
                await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() != popup);
                return popup.Content.FindByName<Label>("txtMsg").Text;
            }
            while (Dialogs.Pending[0] != system)
                Dialogs.Answer(Dialogs.Pending[0].Buttons.Last());
            Dialogs.Answer(button);
            return system.Message;
        }
    }
}
