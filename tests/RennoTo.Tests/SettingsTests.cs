/*
 * Drives the settings page through the side menu and its controls, then checks each change against
 * the stored settings, the push server's alerts, the scheduled job or the intents the app starts.
 * Open can first restore a fake purchase so that premium controls are enabled, and Touch rejects
 * any control that sits inside a disabled layout. The constructor snapshots every settings file,
 * and Dispose deletes or rewrites files until the folder matches that snapshot, so one test's
 * settings never reach the next. Each test deletes the parcels it added through Parcel, and the
 * wipe tests end with Settled to clear the notices a reset brings back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Plugin.InAppBilling;
using RennoTo.Droid;
using RennoTo.Helpers;
using RennoTo.Servers;
using RennoTo.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RennoTo.Tests
{
    /// <summary>
    /// The settings page (Configurações), opened from the flyout and driven as a user does. Each
    /// test puts the settings back as it found them.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Path of each settings file mapped to its bytes, taken once per test and compared by
        /// Dispose.
        /// </summary>
        private readonly Dictionary<string, byte[]> settings;

        public SettingsTests()
        {
            TestApp.Start().Wait();
            // The notices of a first start are shown once, by whatever reload comes first.
            AppSettings.set("AppVersion", HelperClass.GetFullVersion());
            // Taken after AppVersion is set, so restoring the snapshot also keeps that value.
            settings = Directory.GetFiles(AppSettings.settingsPath).ToDictionary(f => f, File.ReadAllBytes);
        }

        public void Dispose()
        {
            // Removes the purchase Open(paid: true) may have put in the store, so the next test
            // starts without it.
            CrossInAppBilling.SetPurchaseForTest(null);
            // Files created during the test are deleted first.
            foreach (var file in Directory.GetFiles(AppSettings.settingsPath).Where(f => !settings.ContainsKey(f)))
                File.Delete(file);
            // Only snapshot files that are missing or whose bytes differ are rewritten; unchanged
            // files are not touched.
            foreach (var file in settings.Where(f => !File.Exists(f.Key) || !File.ReadAllBytes(f.Key).SequenceEqual(f.Value)))
                File.WriteAllBytes(file.Key, file.Value);
        }

        /// <summary>
        /// Opens the settings from the side menu; paid, as a paying user does, once the Premium
        /// item has restored the purchase the store holds (Dispose clears it).
        /// </summary>
        private static async Task<ConfigPage> Open(bool paid = false)
        {
            // The store is made to return a purchased item with the app's product id. The Premium
            // menu item then restores it, and the COMPRA RESTAURADA dialog must be answered before
            // IsTrial turns false.
            if (paid)
            {
                CrossInAppBilling.SetPurchaseForTest(new InAppBillingPurchase { ProductId = HelperClass.appProductId, State = PurchaseState.Purchased });
                TestApp.Menu("Premium");
                await TestApp.Answer("OK", "COMPRA RESTAURADA");
                Assert.False(AppHelper.IsTrial);
            }
            TestApp.Menu("Configurações");
            // Menu navigation completes later, so this polls until the settings page is on top of
            // the stack before returning it.
            await TestApp.Until(() => Shell.Current.Navigation.NavigationStack.LastOrDefault() is ConfigPage);
            return (ConfigPage)Shell.Current.Navigation.NavigationStack.Last();
        }

        private static async Task Close()
        {
            // Pops only when the settings page is still on top, so calling this after the page has
            // already gone does nothing.
            if (Shell.Current.Navigation.NavigationStack.LastOrDefault() is ConfigPage)
                await Shell.Current.Navigation.PopAsync(false);
        }

        /// <summary>A control of the page as a user touches it: it and the layouts holding it are enabled.</summary>
        private static T Touch<T>(Page page, string name) where T : VisualElement
        {
            var view = page.FindByName<T>(name);
            // Walks from the control up through each parent to the page and fails on the first
            // disabled one, so a control inside a layout disabled in trial is refused.
            for (Element e = view; e != page; e = e.Parent)
                Assert.True(((VisualElement)e).IsEnabled, name + " is disabled");
            return view;
        }

        private static void Tap(Page page, string text)
        {
            // Only direct Button children of stackLayout are searched, matched by visible text.
            // First throws when no button has that text, and SendClicked runs the click handler.
            page.FindByName<StackLayout>("stackLayout").Children.OfType<Button>().First(b => b.Text == text).SendClicked();
        }

        /// <summary>
        /// A wiped app greets the user as on a first start at its next reload: taps through those
        /// notices until the app has been idle for a second.
        /// </summary>
        private static async Task Settled()
        {
            // Counts consecutive quiet polls; a pending dialog or a running load resets it to 0.
            var idle = 0;
            await TestApp.Until(() =>
            {
                // Each notice is answered with its last button, one per poll.
                if (Dialogs.Pending.Any())
                    Dialogs.Answer(Dialogs.Pending[0].Buttons.Last());
                idle = RemoteItemsPage.loading || Dialogs.Pending.Any() ? 0 : idle + 1;
                // True only after 21 quiet polls in a row, so a dialog that appears late starts
                // the count over.
                return idle > 20;
            });
        }

        private static async Task Parcel(int list, string code, string text = "Objeto postado")
        {
            var o = new TrackerViewObject { codigo = code, nome = "Config " + code, type = 4 };
            // One event two hours old, dated in the dd/MM/yyyy HH:mm text form that StatusObject
            // is given.
            o.objetos = new List<StatusObject> { new StatusObject(text, DateTime.Now.AddHours(-2).ToString("dd/MM/yyyy HH:mm")) };
            await AppSettings.AddEncomenda(list, o, false);
        }

        private static Intent LastIntent()
        {
            // Reads the last started intent while holding the list's own lock; null when nothing
            // was started.
            lock (Context.StartedActivities)
                return Context.StartedActivities.LastOrDefault();
        }

        [Fact]
        public async Task SwitchesSaveUnderTheirKeysAndRunTheirActions()
        {
            // Paid, because cbTryAutoCheck and AtivarDialog are reached through Touch, which fails
            // inside layouts disabled in trial.
            var page = await Open(paid: true);
            page.FindByName<Switch>("DesativarIndicadoresQuantitativos").IsToggled = true;
            // Each notice is answered before the next toggle, so at most one dialog is pending at
            // a time.
            await TestApp.Answer("ENTENDI", "REINICIE O APP");
            Touch<Switch>(page, "cbTryAutoCheck").IsToggled = true;
            await TestApp.Answer("ENTENDI", "SOBRE A DETECÇÃO DE NOVAS ENCOMENDAS");
            // These three save with no dialog, so their keys are checked together below.
            // cbEnviarOneDrive saves under its own name, while cbTryAutoCheck saves as
            // TryAutoCheck.
            page.FindByName<Switch>("cbEnviarOneDrive").IsToggled = true;
            Touch<Switch>(page, "AtivarDialog").IsToggled = true;
            page.FindByName<Switch>("VibrarNotificar").IsToggled = false;
            Assert.True(AppSettings.get("DesativarIndicadoresQuantitativos", false) && AppSettings.get("TryAutoCheck", false));
            Assert.True(AppSettings.get("cbEnviarOneDrive", false) && AppSettings.get("AtivarDialog", false));
            Assert.False(AppSettings.get("VibrarNotificar", true));

            var notifications = page.FindByName<Switch>("cbAtivarNotificacoes");
            // Turning notifications off disables the vibrate switch after the notice, hence the
            // wait.
            notifications.IsToggled = false;
            await TestApp.Answer("ENTENDI", "SOBRE AS NOTIFICAÇÕES");
            await TestApp.Until(() => !page.FindByName<Switch>("VibrarNotificar").IsEnabled);
            Assert.False(AppSettings.get("cbAtivarNotificacoes", true));

            // With no exemptions recorded, turning notifications on leads to an
            // ignore-battery-optimisations request carrying the app's package uri.
            PowerManager.Exempt.Clear();
            notifications.IsToggled = true;
            await TestApp.Answer("ENTENDI", "IMPORTANTE");
            await TestApp.Until(() => LastIntent()?.Action == Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
            // The package is recorded as exempt after the request appears, and the vibrate switch
            // is then expected enabled again.
            PowerManager.Exempt.Add(MainActivity.Instance.PackageName);
            Assert.Equal("package:com.rennoto.droid", LastIntent().Data.ToString());
            await TestApp.Until(() => page.FindByName<Switch>("VibrarNotificar").IsEnabled);
            await Close();
        }

        [Fact]
        public async Task PushOnlyAndAlternativeServerRegisterThePendingParcels()
        {
            // The push user id stored at start; ReplacementServers.Alerts lists the codes
            // registered for it.
            var upid = AppSettings.get("PushUserID", "");
            await Parcel(0, "CFG000000001");
            var page = await Open(paid: true);
            var push = page.FindByName<Switch>("PushOnly");
            // Turning PushOnly on registers the pending list-0 parcel, so the test polls the
            // alerts for its code.
            push.IsToggled = true;
            await TestApp.Until(() => ReplacementServers.Alerts(upid).Any(a => (string)a["codigo"] == "CFG000000001"));

            await Parcel(0, "CFG000000002");
            // A parcel added after PushOnly is on gets registered when the alternative server is
            // switched on, so that switch also re-sends the pending parcels.
            Touch<Switch>(page, "ServidorAlternativo").IsToggled = true;
            await TestApp.Answer("ENTENDI", "SERVIDOR ALTERNATIVO");
            await TestApp.Until(() => ReplacementServers.Alerts(upid).Any(a => (string)a["codigo"] == "CFG000000002"));
            Assert.True(AppSettings.get("ServidorAlternativo", false));

            push.IsToggled = false;
            // Turning PushOnly off removes every alert for this user, not only one code.
            await TestApp.Until(() => !ReplacementServers.Alerts(upid).Any());
            Assert.False(AppSettings.get("PushNotificationsOnly", true));
            await Close();
            await AppSettings.DelEncomenda(0, "CFG000000001", false);
            await AppSettings.DelEncomenda(0, "CFG000000002", false);
        }

        [Fact]
        public async Task PushOnlyTurnsTheNotificationsOnAndRegistersEveryPendingParcel()
        {
            var upid = AppSettings.get("PushUserID", "");
            // Notifications start off so the test can see PushOnly turn them on.
            AppSettings.set("cbAtivarNotificacoes", false);
            // This parcel has no events at all, unlike those from Parcel, so a parcel without
            // events must be registered as well.
            await AppSettings.AddEncomenda(0, new TrackerViewObject { codigo = "CFG000000004", nome = "Config CFG000000004", type = 4 }, false);
            await Parcel(0, "CFG000000005");
            var page = await Open(paid: true);
            var push = Touch<Switch>(page, "PushOnly");
            push.IsToggled = true;
            // The battery notice comes with notifications being turned on; after it, both switches
            // read on.
            await TestApp.Answer("OK", "OTIMIZAÇÃO DE BATERIA");
            Assert.True(page.FindByName<Switch>("cbAtivarNotificacoes").IsToggled);
            Assert.True(push.IsToggled);
            await TestApp.Until(() => new[] { "CFG000000004", "CFG000000005" }.All(c => ReplacementServers.Alerts(upid).Any(a => (string)a["codigo"] == c)));
            Assert.True(AppSettings.get("PushNotificationsOnly", false));

            push.IsToggled = false;
            await TestApp.Until(() => !ReplacementServers.Alerts(upid).Any());
            await Close();
            await AppSettings.DelEncomenda(0, "CFG000000004", false);
            await AppSettings.DelEncomenda(0, "CFG000000005", false);
        }

        [Fact]
        public async Task ThemePickerSwitchesTheColoursAndIsSaved()
        {
            var page = await Open();
            var tema = page.FindByName<Picker>("pickerTema");
            // Index 2 is the dark theme and index 1 the light one; each is applied to the
            // application resources at once and saved under Tema as its index.
            tema.SelectedIndex = 2;
            Assert.Equal(Theme.DARK, AppTheme.CurrentTheme);
            Assert.Equal(AppTheme.Dark["pageBackgroundColor"], Application.Current.Resources["pageBackgroundColor"]);
            Assert.Equal(2, AppSettings.get("Tema", 0));
            tema.SelectedIndex = 1;
            Assert.Equal(AppTheme.Light["pageBackgroundColor"], Application.Current.Resources["pageBackgroundColor"]);
            Assert.Equal(1, AppSettings.get("Tema", 0));
            await Close();
        }

        [Fact]
        public async Task IntervalPickerReschedulesTheBackgroundJob()
        {
            var page = await Open();
            // Index 3 gives 120 minutes and index 1 gives 30, compared in milliseconds. Single
            // also checks that rescheduling replaced the job rather than adding another.
            page.FindByName<Picker>("pickerIntervalo").SelectedIndex = 3;
            var scheduler = (JobScheduler)MainActivity.Instance.GetSystemService(Context.JobSchedulerService);
            Assert.Equal(120 * 60 * 1000L, scheduler.AllPendingJobs.Single().IntervalMillis);
            page.FindByName<Picker>("pickerIntervalo").SelectedIndex = 1;
            Assert.Equal(30 * 60 * 1000L, scheduler.AllPendingJobs.Single().IntervalMillis);
            await Close();
        }

        [Fact]
        public async Task MovePickerDecidesWhetherDeliveredParcelsMove()
        {
            // The carrier store already holds the code as delivered, so every refresh finds it
            // delivered.
            ReplacementServers.AddShipment("CFG000000003", 4);
            ReplacementServers.AddEvent("CFG000000003", "Objeto entregue ao destinatário", "Curitiba", DateTime.Now.AddHours(-2));
            var page = await Open();
            var move = page.FindByName<Picker>("pickerMove");
            // Each wait lets a running load end before the next change, so one step's result is
            // not mixed into the next.
            await TestApp.Until(() => !RemoteItemsPage.loading);
            // With index 0, a delivered parcel stays in list 0 after a refresh; switching to index
            // 1 moves it to list 1 without another pull.
            move.SelectedIndex = 0;
            await TestApp.Until(() => !RemoteItemsPage.loading);
            await Parcel(0, "CFG000000003", "Objeto entregue ao destinatário");
            // Setting IsRefreshing starts the same reload that a pull does.
            RemoteItemsPage.remoteItemsPage.FindByName<RefreshView>("refreshView").IsRefreshing = true;
            await TestApp.Until(() => !RemoteItemsPage.loading);
            Assert.True(AppSettings.EncomendaExists("CFG000000003", 0));
            move.SelectedIndex = 1;
            await TestApp.Until(() => AppSettings.EncomendaExists("CFG000000003", 1));
            await Close();
            await AppSettings.DelEncomenda(0, "CFG000000003", false);
            await AppSettings.DelEncomenda(1, "CFG000000003", false);
        }

        [Fact]
        public async Task CpfCnpjEntryKeepsAValidNumber()
        {
            var page = await Open(paid: true);
            // An 11-digit value and a 14-digit value are both kept exactly as typed.
            Touch<Entry>(page, "CPFCNPJ").Text = "52998224725";
            Assert.Equal("52998224725", AppSettings.get("CPFCNPJ", ""));
            Touch<Entry>(page, "CPFCNPJ").Text = "11222333000181";
            Assert.Equal("11222333000181", AppSettings.get("CPFCNPJ", ""));
            await Close();
        }

        [Fact]
        public async Task InvalidCpfCnpjIsDropped()
        {
            AppSettings.set("CPFCNPJ", "52998224725");
            var page = await Open(paid: true);
            // The saved value fills the entry when the page opens.
            Assert.Equal("52998224725", page.FindByName<Entry>("CPFCNPJ").Text);
            // With the last digit changed, the saved key is cleared to an empty string rather than
            // keeping the earlier number.
            Touch<Entry>(page, "CPFCNPJ").Text = "52998224724";
            Assert.Equal("", AppSettings.get("CPFCNPJ", ""));
            await Close();
        }

        [Fact]
        public async Task NotificationAutostartAndBatteryButtons()
        {
            var page = await Open();
            // Starts the system settings for channel NotificationActivity.ChannelHighID, which
            // must already exist.
            Tap(page, "TESTAR NOTIFICAÇÕES");
            var intent = LastIntent();
            Assert.Equal(Android.Provider.Settings.ActionChannelNotificationSettings, intent.Action);
            Assert.Equal(NotificationActivity.ChannelHighID, intent.GetStringExtra(Android.Provider.Settings.ExtraChannelId));
            var manager = (Android.App.NotificationManager)MainActivity.Instance.GetSystemService(Context.NotificationService);
            Assert.NotNull(manager.GetNotificationChannel(NotificationActivity.ChannelHighID));

            Tap(page, "VERIFICAR INICIALIZAÇÃO AUTOMÁTICA");
            await TestApp.Answer("OK", "ATUALIZAÇÕES AUTOMÁTICAS");
            Tap(page, "VERIFICAR CONFIGURAÇÕES DE BATERIA");
            await TestApp.Answer("OK", "OTIMIZAÇÃO DE BATERIA");
            // The autostart and battery buttons only show dialogs here, so the last started intent
            // is still the notifications one.
            Assert.Same(intent, LastIntent());
            await Close();
        }

        [Fact]
        public async Task LimparTudoWipesEveryListAndSetting()
        {
            // One parcel in each of lists 0, 1 and 2, with codes CFG000000010 to CFG000000012.
            for (var list = 0; list < 3; list++)
                await Parcel(list, "CFG00000001" + list);
            AppSettings.set("TryAutoCheck", true);
            var page = await Open();
            await TestApp.Until(() => !RemoteItemsPage.loading);
            Tap(page, "LIMPAR TODOS OS DADOS");
            // The first dialog confirms and the second reports; only after both are the lists and
            // settings empty.
            await TestApp.Answer("LIMPAR TUDO", "REMOVER DADOS");
            await TestApp.Answer("ENTENDI", "DADOS REMOVIDOS");
            Assert.Equal(0, AppSettings.GetEncomendasTotal(0) + AppSettings.GetEncomendasTotal(1) + AppSettings.GetEncomendasTotal(2));
            Assert.False(AppSettings.get("TryAutoCheck", false));
            // The items shown on Em trânsito are cleared too, not only the stored lists.
            Assert.Empty(RemoteItemsPage.GetItems());
            // The wipe leaves the settings page by itself, so Close is not called; Settled then
            // answers the first-start notices the reset brings back.
            await TestApp.Until(() => !(Shell.Current.Navigation.NavigationStack.LastOrDefault() is ConfigPage));
            await Settled();
        }

        [Fact]
        public async Task CancelledLimparTudoKeepsEverything()
        {
            await Parcel(0, "CFG000000020");
            AppSettings.set("TryAutoCheck", true);
            var page = await Open();
            Tap(page, "LIMPAR TODOS OS DADOS");
            // Cancelling leaves the parcel, the setting and the open page as they were.
            await TestApp.Answer("CANCELAR", "REMOVER DADOS");
            Assert.True(AppSettings.EncomendaExists("CFG000000020", 0));
            Assert.True(AppSettings.get("TryAutoCheck", false));
            Assert.Same(page, Shell.Current.Navigation.NavigationStack.Last());
            await Close();
            await AppSettings.DelEncomenda(0, "CFG000000020", false);
        }

        [Fact]
        public async Task LimparConfigResetsTheSettingsAndKeepsTheLists()
        {
            await Parcel(0, "CFG000000021");
            AppSettings.set("TryAutoCheck", true);
            var page = await Open();
            await TestApp.Until(() => !RemoteItemsPage.loading);
            Tap(page, "LIMPAR CONFIGURAÇÕES");
            // Only the settings are reset: TryAutoCheck returns to false, while the parcel in list
            // 0 stays.
            await TestApp.Answer("LIMPAR CONFIG.", "REMOVER DADOS");
            await TestApp.Answer("ENTENDI", "CONFIGURAÇÕES REMOVIDAS");
            Assert.False(AppSettings.get("TryAutoCheck", false));
            Assert.True(AppSettings.EncomendaExists("CFG000000021", 0));
            await TestApp.Until(() => !(Shell.Current.Navigation.NavigationStack.LastOrDefault() is ConfigPage));
            await Settled();
            await AppSettings.DelEncomenda(0, "CFG000000021", false);
        }

        [Fact]
        public async Task PremiumControlsStayDisabledInTrial()
        {
            Assert.True(AppHelper.IsTrial);
            var page = await Open();
            // The three premium layouts are disabled in trial, while PushOnly stays enabled.
            Assert.False(page.FindByName<StackLayout>("stackDetect").IsEnabled);
            Assert.False(page.FindByName<StackLayout>("stackDialog").IsEnabled);
            Assert.False(page.FindByName<StackLayout>("stackServer").IsEnabled);
            Assert.True(page.FindByName<Switch>("PushOnly").IsEnabled);
            await Close();
        }
    }
}
