/*
 * Drives the Sincronizar page's buttons the way a user taps them, then checks the app's saved
 * lists and, for OneDrive, the list files read straight from the drive through Microsoft Graph.
 * Each test seeds a parcel with Saved, which registers its shipment and event with
 * ReplacementServers so later refreshes find them. It then taps through sign-in, sync and sign-out
 * with Tap, giving the queued answers to the dialogs in the order they open. The finally blocks
 * sign out and delete the test's codes, so every test that shares the one running app starts from
 * the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RennoTo.Servers;
using RennoTo.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RennoTo.Tests
{
    /// <summary>
    /// The Sincronizar tab: OneDrive, Google Drive and Mercado Livre signed in, synced and signed
    /// out as a user does, Mercado Livre's automatic check, and the drive save after a change.
    /// </summary>
    public class CloudTests
    {
        /// <summary>
        /// Every test instance waits here until the app is running, before any page is fetched.
        /// </summary>
        public CloudTests()
        {
            // Wait blocks the constructor because an xUnit constructor cannot be async.
            TestApp.Start().Wait();
        }

        /// <summary>Taps a button of the page once it can be tapped, then answers the dialogs.</summary>
        private static async Task Tap(Page page, string name, params string[] answers)
        {
            var button = page.FindByName<Button>(name);
            // Waits until the button is enabled and visible and the Sincronizar page is on top, so
            // the click is not sent while a sign-in flow or an earlier action still holds the
            // button.
            await TestApp.Until(() => button.IsEnabled && button.IsVisible && Shell.Current.CurrentPage == page);
            // SendClicked raises Clicked directly, as a tap on the rendered button would.
            button.SendClicked();
            // Each answer is awaited before the next, so the answers must follow the order in
            // which the dialogs open.
            foreach (var answer in answers)
                await TestApp.Answer(answer);
        }

        /// <summary>
        /// Registers the parcel with the replacement carrier server and saves it to Em trânsito
        /// (list 0) with the same event text and time, so only events added later are new.
        /// </summary>
        private static async Task Saved(string code)
        {
            // The type passed here matches the type of the TrackerViewObject saved below.
            ReplacementServers.AddShipment(code, 4, "jadlog");
            ReplacementServers.AddEvent(code, "Emissão em Curitiba", "Curitiba/PR", DateTime.Now.AddHours(-10));
            var o = new TrackerViewObject { codigo = code, nome = "Nuvem " + code, type = 4 };
            // The event date is given as dd/MM/yyyy HH:mm text, the form StatusObject takes in
            // these tests.
            o.objetos = new List<StatusObject> { new StatusObject("Emissão em Curitiba", DateTime.Now.AddHours(-10).ToString("dd/MM/yyyy HH:mm")) };
            // Awaited, so the parcel is in the list before a sync reads it.
            await AppSettings.AddEncomenda(0, o, false);
        }

        /// <summary>
        /// Deletes each code from both Em trânsito (0) and Finalizadas (1), so cleanup still works
        /// after a test has archived or unarchived the parcel.
        /// </summary>
        private static async Task Forget(params string[] codes)
        {
            foreach (var code in codes)
            {
                await AppSettings.DelEncomenda(0, code, false);
                await AppSettings.DelEncomenda(1, code, false);
            }
        }

        /// <summary>A list file of the app's OneDrive folder, as the drive holds it.</summary>
        private static async Task<string> OneDriveFile(string name)
        {
            // A new client is made for each read and disposed after it, on the Android handler the
            // app runs on.
            using (var client = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler()))
            {
                // Uses the access token the app's OneDrive service holds, so the read works only
                // while the test is signed in.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.ServiceInstance.AccessToken);
                // Addressing the approot special folder by path, followed by :/content, returns
                // the file body; the tests only search it as text.
                return await client.GetStringAsync("https://graph.microsoft.com/v1.0/me/drive/special/approot:/" + name + ":/content");
            }
        }

        /// <summary>Pulls the Em trânsito (0) or Finalizadas (1) list and taps the parcel.</summary>
        private static async Task<EncomendaDetailsPage> Details(int list, string code)
        {
            // The page and its item collection are chosen by the same list index: 0 for Em
            // trânsito, anything else for Finalizadas.
            Page page = list == 0 ? TestApp.Tab<RemoteItemsPage>("Em trânsito") : TestApp.Tab<ItemsEntreguePage>("Finalizadas");
            var items = list == 0 ? RemoteItemsPage.GetItems() : ItemsEntreguePage.GetItems();
            // Waits out a load already in progress before pulling to refresh.
            await TestApp.Until(() => !RemoteItemsPage.loading);
            // Setting IsRefreshing starts the pull-to-refresh, which reloads the list so a parcel
            // saved just before shows up in items.
            page.FindByName<RefreshView>("refreshView").IsRefreshing = true;
            await TestApp.Until(() => items.Any(i => i.codigo == code));
            // Selecting the item opens its details page; Single throws if the code is listed
            // twice.
            page.FindByName<CollectionView>("ItemsListView").SelectedItem = items.Single(i => i.codigo == code);
            // A RefreshView at full opacity shows that the details page has finished loading, not
            // only that it has been pushed.
            await TestApp.Until(() => Shell.Current.CurrentPage is EncomendaDetailsPage d && TestApp.All(d).OfType<RefreshView>().Any(r => r.Opacity == 1));
            return (EncomendaDetailsPage)Shell.Current.CurrentPage;
        }

        /// <summary>
        /// Syncs, then wipes the local lists as a fresh device has them and syncs again: the
        /// parcel comes back from the drive.
        /// </summary>
        private static async Task SyncAndRestoreOnAFreshDevice(OneDrivePage page, string syncButton, string code)
        {
            await Saved(code);
            // The first sync sends the saved parcel up. Sincronizar confirms the sync and OK
            // closes its result dialog.
            await Tap(page, syncButton, "Sincronizar", "OK");
            // Clearing lists 0, 1 and 2 leaves nothing local, so the parcel can only come back
            // from the drive.
            AppSettings.DelEncomendas(0);
            AppSettings.DelEncomendas(1);
            AppSettings.DelEncomendas(2);
            // Proves the wipe before the second sync, so the restore below cannot be a leftover.
            Assert.False(AppSettings.EncomendaExists(code, true));
            await Tap(page, syncButton, "Sincronizar", "OK");
            // The restore may finish after the dialog closes, so it is polled rather than asserted
            // at once.
            await TestApp.Until(() => AppSettings.EncomendaExists(code, true));
        }

        [Fact]
        public async Task OneDriveSignsInSavesRestoresOnAFreshDeviceAndSignsOut()
        {
            // The two drives and Mercado Livre share this one page and are told apart by button
            // names: no suffix for OneDrive, G for Google Drive and ML for Mercado Livre.
            var page = TestApp.Tab<OneDrivePage>("Sincronizar");
            try
            {
                // Fazer o Login confirms the sign-in and Ok closes the message that follows it.
                await Tap(page, "loginBtn", "Fazer o Login", "Ok");
                // The login button's text changes to REMOVER LOGIN once the user is signed in.
                await TestApp.Until(() => page.FindByName<Button>("loginBtn").Text == "REMOVER LOGIN");
                await SyncAndRestoreOnAFreshDevice(page, "saveBtn", "CLD000000001");
                // Checks the drive itself, not only the local list, for the Em trânsito file.
                Assert.Contains("CLD000000001", await OneDriveFile("pendentes.json"));

                // Tapping the same button while signed in signs out; Remover Dados confirms the
                // removal.
                await Tap(page, "loginBtn", "Remover Dados");
                await TestApp.Until(() => page.FindByName<Button>("loginBtn").Text == "EFETUAR LOGIN");
                Assert.False(App.ServiceInstance.CheckAuthenticate());
                // Signing out also hides the sync button.
                Assert.False(page.FindByName<Button>("saveBtn").IsVisible);
            }
            finally
            {
                // Runs even when the test has already signed out, so a failed test never leaves
                // the drive signed in for the next one.
                await App.ServiceInstance.Logout();
                await Forget("CLD000000001");
            }
        }

        [Fact]
        public async Task GoogleDriveSignsInSavesRestoresOnAFreshDeviceAndSignsOut()
        {
            var page = TestApp.Tab<OneDrivePage>("Sincronizar");
            try
            {
                await Tap(page, "loginBtnG", "Fazer o Login", "Ok");
                // Also waits for Sincronizar to be current again before the sync is tapped.
                await TestApp.Until(() => Shell.Current.CurrentPage == page && page.FindByName<Button>("loginBtnG").Text == "REMOVER LOGIN");
                await SyncAndRestoreOnAFreshDevice(page, "saveBtnG", "CLD000000002");

                await Tap(page, "loginBtnG", "Remover Dados");
                await TestApp.Until(() => page.FindByName<Button>("loginBtnG").Text == "EFETUAR LOGIN");
                Assert.False(App.GDServiceInstance.CheckAuthStatus());
            }
            finally
            {
                // This Logout is called without await, unlike the OneDrive one.
                App.GDServiceInstance.Logout();
                await Forget("CLD000000002");
            }
        }

        /// <summary>Signs out of Mercado Livre and removes its shipments, whatever a test left.</summary>
        private static async Task ForgetMercadoLivre()
        {
            // Turns off the automatic check and the add-all switch and empties the refresh token,
            // the signed-out state the sign-out test checks for.
            AppSettings.set("TryAutoCheck", false);
            AppSettings.set("MLAddAllEncs", false);
            AppSettings.set("MLRefreshToken", string.Empty);
            // Lets any running list load end first, so the deletes below come after it.
            await TestApp.Until(() => !RemoteItemsPage.loading);
            // Every Mercado Livre code these tests check for.
            await Forget("41234567001", "41234567002", "41234567003", "41234567004");
        }

        [Fact]
        public async Task MercadoLivreSignsInAddsTheUsersShipmentsAndSignsOut()
        {
            var page = TestApp.Tab<OneDrivePage>("Sincronizar");
            try
            {
                // Signs in, then runs the first sync with the add-all switch off.
                await Tap(page, "loginBtnML", "Fazer o Login", "Ok");
                await Tap(page, "saveBtnML", "Sincronizar", "Ok");
                // Polls for one code and then asserts another, so both are known to have come in
                // with the same sync.
                await TestApp.Until(() => AppSettings.EncomendaExists("41234567003", true));
                Assert.True(AppSettings.EncomendaExists("41234567001", true));
                // A delivered shipment is added only when the switch asks for all of them.
                Assert.False(AppSettings.EncomendaExists("41234567004", true));
                // The next sync reads this switch and then adds the delivered shipment as well.
                page.FindByName<Switch>("MLAppEncs").IsToggled = true;
                await Tap(page, "saveBtnML", "Sincronizar", "Ok");
                await TestApp.Until(() => AppSettings.EncomendaExists("41234567004", true));

                await Tap(page, "loginBtnML", "Remover Dados");
                await TestApp.Until(() => page.FindByName<Button>("loginBtnML").Text == "EFETUAR LOGIN");
                // Signing out empties the stored refresh token.
                Assert.Equal(string.Empty, AppSettings.get("MLRefreshToken", string.Empty));
                Assert.False(page.FindByName<Button>("saveBtnML").IsVisible);
            }
            finally
            {
                // Reset in finally, so a failing test does not leave the add-all switch on.
                page.FindByName<Switch>("MLAppEncs").IsToggled = false;
                await ForgetMercadoLivre();
            }
        }

        [Fact]
        public async Task AutomaticCheckRenewsAnExpiredMercadoLivreTokenAndAddsTheShipments()
        {
            var page = TestApp.Tab<OneDrivePage>("Sincronizar");
            try
            {
                await Tap(page, "loginBtnML", "Fazer o Login", "Ok");
                // Stores a different access token and a refresh date a minute in the past, so the
                // next use has to renew the token.
                AppSettings.set("MLAccessToken", "vencido");
                AppSettings.set("MLRefreshDate", DateTime.Now.AddMinutes(-1));
                // Turns the automatic check on and sets its last run to the earliest date, so the
                // next refresh counts it as due.
                AppSettings.set("TryAutoCheck", true);
                AppSettings.set("LastAutoCheck", DateTime.MinValue);
                var list = TestApp.Tab<RemoteItemsPage>("Em trânsito");
                // Lets the load started by opening Em trânsito finish, then confirms that this
                // load did not add the shipment.
                await TestApp.Until(() => !RemoteItemsPage.loading);
                Assert.False(AppSettings.EncomendaExists("41234567001", true));
                // The pull-to-refresh is the step expected to run the automatic check.
                list.FindByName<RefreshView>("refreshView").IsRefreshing = true;
                await TestApp.Until(() => AppSettings.EncomendaExists("41234567001", true));
                // The renewed token replaces the old value, and its refresh date moves into the
                // future.
                Assert.NotEqual("vencido", AppSettings.get("MLAccessToken", "vencido"));
                Assert.True(AppSettings.get("MLRefreshDate", DateTime.MinValue) > DateTime.Now);
            }
            finally
            {
                await ForgetMercadoLivre();
            }
        }

        [Fact]
        public async Task SyncingMercadoLivreSignedOutAsksForTheLogin()
        {
            // Picking Mercado Envios syncs through the Sincronizar page once it has been built.
            TestApp.Tab<OneDrivePage>("Sincronizar");
            // Mercado Envios is picked from the carrier list on the Adicionar tab.
            var add = TestApp.Tab<AutoPage>("Adicionar");
            ((IMenuItemController)add.ToolbarItems.First(t => t.Text == "Lista de Transportadoras")).Activate();
            // The carrier list opens as a MyPopup on top of the popup stack.
            await TestApp.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is MyPopup);
            var carriers = PopupNavigation.Instance.PopupStack.Last().FindByName<CollectionView>("listView");
            // ItemsSource is filled later, so the selection waits for it.
            await TestApp.Until(() => carriers.ItemsSource != null);
            // The carrier is picked by its id; Single fails if that id is missing or listed twice.
            carriers.SelectedItem = carriers.ItemsSource.Cast<SearchReply>().Single(c => c.Id == 5001);
            // The Concordo dialog is answered only while RastreiosV13 is true, which is also the
            // value used when the setting is unset.
            if (AppSettings.get("RastreiosV13", true))
                await TestApp.Answer("Concordo");
            // Cancelar declines the login; Answer returns the dialog's message so it can be
            // checked.
            Assert.StartsWith("Para adicionar encomendas do Mercado Livre ao rastreio, é necessário efetuar login", await TestApp.Answer("Cancelar"));
            // Even after the login is declined, the app has moved to the Sincronizar page.
            Assert.IsType<OneDrivePage>(Shell.Current.CurrentPage);
            Assert.False(AppSettings.EncomendaExists("41234567001", true));
        }

        [Fact]
        public async Task AChangeIsSentToTheSignedInOneDriveAsTheSettingSays()
        {
            var page = TestApp.Tab<OneDrivePage>("Sincronizar");
            try
            {
                await Tap(page, "loginBtn", "Fazer o Login", "Ok");
                // Waits until the user is signed in and back on Sincronizar before the settings
                // below are changed.
                await TestApp.Until(() => App.ServiceInstance.CheckAuthenticate() && Shell.Current.CurrentPage == page);
                // Automatic sending is off but the app is set to ask, so the archive below raises
                // the question.
                AppSettings.set("cbEnviarOneDrive", false);
                AppSettings.set("AlwaysAskAutoSync", true);
                await Saved("CLD000000003");
                // Asked first: sent, and from then on sent without asking.
                var details = await Details(0, "CLD000000003");
                ((IMenuItemController)details.ToolbarItems.First(t => t.Text == "Arquivar")).Activate();
                // Confirms the archive, chooses to send, and accepts turning automatic sending on.
                await TestApp.Answer("Arquivar");
                await TestApp.Answer("Enviar");
                await TestApp.Answer("Sim, vamos ativar");
                // Archiving pops the details page back to Em trânsito.
                await TestApp.Until(() => Shell.Current.CurrentPage is RemoteItemsPage);
                Assert.Contains("CLD000000003", await OneDriveFile("finalizadas.json"));
                // Accepting the question turned the setting on, so later changes are sent without
                // asking.
                Assert.True(AppSettings.get("cbEnviarOneDrive", false));

                // Unarchiving from Finalizadas moves the parcel back and sends both files with no
                // question asked.
                details = await Details(1, "CLD000000003");
                ((IMenuItemController)details.ToolbarItems.First(t => t.Text == "Arquivar")).Activate();
                await TestApp.Answer("Desarquivar");
                await TestApp.Until(() => Shell.Current.CurrentPage is ItemsEntreguePage);
                Assert.DoesNotContain("CLD000000003", await OneDriveFile("finalizadas.json"));
                Assert.Contains("CLD000000003", await OneDriveFile("pendentes.json"));

                // A delivered parcel still in Em trânsito, renamed: Em trânsito is sent.
                ReplacementServers.AddShipment("CLD000000004", 4, "jadlog");
                // A delivered event, saved to Em trânsito, so the rename below happens on a
                // finished parcel that has not been moved.
                ReplacementServers.AddEvent("CLD000000004", "Objeto entregue ao destinatário", "Curitiba/PR", DateTime.Now.AddHours(-2));
                var o = new TrackerViewObject { codigo = "CLD000000004", nome = "Nuvem CLD000000004", type = 4 };
                o.objetos = new List<StatusObject> { new StatusObject("Objeto entregue ao destinatário", DateTime.Now.AddHours(-2).ToString("dd/MM/yyyy HH:mm")) };
                await AppSettings.AddEncomenda(0, o, false);
                // With AtivarDialog off, the rename takes its name from the Dialogs answer queue
                // rather than from the popup.
                AppSettings.set("AtivarDialog", false);
                details = await Details(0, "CLD000000004");
                // Checks the delivered parcel's status while it is still in Em trânsito, before
                // the rename.
                Assert.Equal(7, ((TrackerViewObject)details.BindingContext).status);
                // Queued before the rename starts, so the prompt finds its answer waiting.
                Dialogs.Answers.Enqueue("Caixa entregue");
                ((IMenuItemController)details.ToolbarItems.First(t => t.Text == "Renomear")).Activate();
                // Polls the drive file and counts a failed read as not yet; the name is searched
                // in upper case, the form in which renamed names are saved.
                await TestApp.Until(() => OneDriveFile("pendentes.json").ContinueWith(t => t.IsCompletedSuccessfully && t.Result.Contains("CAIXA ENTREGUE")).Result);
                // The rename leaves the details page open, so it is popped here without animation.
                await Shell.Current.Navigation.PopAsync(false);
            }
            finally
            {
                // Turns off automatic sending, which the test switched on.
                AppSettings.set("cbEnviarOneDrive", false);
                await App.ServiceInstance.Logout();
                await Forget("CLD000000003", "CLD000000004");
            }
        }
    }
}
