/*
 * Opens parcels from the Em trânsito and Finalizadas lists and drives the details page through its
 * toolbar items, event list and pull-to-refresh, checking both what the page shows and what is
 * saved. Each test seeds a parcel with Saved and opens it with Tap. It acts through Toolbar, Share
 * or private fields read by reflection, then calls Leave and deletes the code. Leave must run
 * before the delete: it waits for the popups to close and pops the details page, and leaving that
 * page can itself move or save the parcel. The constructor resets AtivarDialog and the
 * background-run time for every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.Share;
using RennoTo.Helpers;
using RennoTo.Servers;
using RennoTo.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace RennoTo.Tests
{
    /// <summary>
    /// The parcel details page, opened by tapping a parcel and driven through its toolbar, list and
    /// refresh as a user does.
    /// </summary>
    public class DetailsTests
    {
        public DetailsTests()
        {
            // Blocks until the app is running before any page is used.
            TestApp.Start().Wait();
            // Renomear uses the popup unless a test turns this setting off.
            AppSettings.set("AtivarDialog", true);
            // As after a background run, so coming back to Em trânsito does not update (and save)
            // the list while a test changes one of its parcels.
            AppSettings.set("LATESTBGRUN2", DateTime.Now);
        }

        /// <summary>
        /// Events are given newest first: event i is dated 10 + i hours ago, so with two events the
        /// first is 10h old and the second 11h.
        /// </summary>
        private static async Task<TrackerViewObject> Saved(int list, string code, int type, params string[] events)
        {
            var o = new TrackerViewObject { codigo = code, nome = "Detalhe " + code, type = type };
            o.objetos = events.Select((e, i) => new StatusObject(e, DateTime.Now.AddHours(-10 - i).ToString("dd/MM/yyyy HH:mm"), "Curitiba/PR")).ToList();
            // The saved object is returned so a test can change its fields and save it again under
            // the same code.
            await AppSettings.AddEncomenda(list, o, false);
            return o;
        }

        /// <summary>Taps the parcel in the Em trânsito (0) or Finalizadas (1) list.</summary>
        private static async Task<EncomendaDetailsPage> Tap(int list, string code)
        {
            Page page = list == 0 ? TestApp.Tab<RemoteItemsPage>("Em trânsito") : TestApp.Tab<ItemsEntreguePage>("Finalizadas");
            IList<TrackerViewObject> items = list == 0 ? RemoteItemsPage.GetItems() : ItemsEntreguePage.GetItems();
            // While the code is not listed, each poll calls ReloadItems so a newly saved parcel is
            // loaded; the wait also ends if that call returns null.
            await TestApp.Until(() => items.Any(i => i.codigo == code) || (list == 0 ? RemoteItemsPage.ReloadItems(false, false) : ItemsEntreguePage.ReloadItems()) == null);
            var view = page.FindByName<CollectionView>("ItemsListView");
            // Clearing the selection first means selecting the same parcel again counts as a
            // change, even when an earlier Tap left it selected.
            view.SelectedItem = null;
            view.SelectedItem = items.Single(i => i.codigo == code);
            // Waits for the details of this code, not a page left over from before, and for its
            // private refreshView to reach full opacity.
            await TestApp.Until(() => Shell.Current.CurrentPage is EncomendaDetailsPage d && d.BindingContext is TrackerViewObject o && o.codigo == code && Field<RefreshView>(d, "refreshView").Opacity == 1);
            return (EncomendaDetailsPage)Shell.Current.CurrentPage;
        }

        private static void Toolbar(Page page, string text)
        {
            ((IMenuItemController)page.ToolbarItems.First(t => t.Text == text)).Activate();
        }

        private static T Field<T>(object o, string name)
        {
            // Reads a private instance field by name; GetField returns null for a wrong name, so
            // the call then throws a NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static List<string> Texts(Element e)
        {
            // Collects the texts of every Label TestApp.All finds under the element, null texts
            // included.
            return TestApp.All(e).OfType<Label>().Select(l => l.Text).ToList();
        }

        /// <summary>Picks an option of the share sheet.</summary>
        private static async Task Share(Page page, string option)
        {
            Toolbar(page, "Compartilhar");
            // The option text answers the share sheet's dialog.
            await TestApp.Answer(option);
        }

        private static async Task Leave(Page page)
        {
            // Waits for every popup to close, so no dialog stays over the list.
            await TestApp.Until(() => !PopupNavigation.Instance.PopupStack.Any());
            // Pops only if the page is still on top, since archiving and removing have already
            // left it.
            if (Shell.Current.CurrentPage == page)
                await Shell.Current.Navigation.PopAsync(false);
        }

        [Fact]
        public async Task TappingAParcelShowsItsDetailsAndPullToRefreshSavesNewEvents()
        {
            // The server holds the same event the parcel was saved with, so only the event added
            // later counts as new.
            ReplacementServers.AddShipment("DET000000001", 4, "jadlog");
            ReplacementServers.AddEvent("DET000000001", "Emissão em Curitiba", "Curitiba/PR", DateTime.Now.AddHours(-10));
            await Saved(0, "DET000000001", 4, "Emissão em Curitiba");
            var page = await Tap(0, "DET000000001");
            var texts = Texts(page);
            // The name shows upper-cased, and the in-transit age counts from the event saved ten
            // hours ago.
            Assert.Contains("DETALHE DET000000001", texts);
            Assert.Contains("DET000000001", texts);
            Assert.Contains("Jadlog", texts);
            Assert.Contains(texts, t => t != null && t.StartsWith("Em trânsito há 10h"));
            // Neither item is offered for this parcel, which has no url set.
            Assert.DoesNotContain(page.ToolbarItems, t => t.Text == "Ver na WEB" || t.Text == "Traduzir");
            var list = Field<CollectionView>(page, "ItemsListView");
            // A row is built from the list's template and bound to the single event, so its labels
            // can be read without rendering the list.
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = list.ItemsSource.Cast<object>().Single();
            Assert.Contains("EMISSÃO EM CURITIBA", Texts(row));
            Assert.Contains("Curitiba/PR", Texts(row));

            // Added on the server only, so a second item after the refresh proves the refresh
            // fetched it.
            ReplacementServers.AddEvent("DET000000001", "Em transferência para Campinas", "Curitiba/PR");
            Field<RefreshView>(page, "refreshView").IsRefreshing = true;
            // Waits both for the new event and for the refresh to end.
            await TestApp.Until(() => list.ItemsSource.Cast<object>().Count() == 2 && !Field<RefreshView>(page, "refreshView").IsRefreshing);
            // The saved situacao is now the new event in upper case, so the refresh also saved the
            // parcel.
            Assert.Equal("EM TRANSFERÊNCIA PARA CAMPINAS", (await AppSettings.GetEncomenda(0, "DET000000001")).situacao);
            await Leave(page);
            await AppSettings.DelEncomenda(0, "DET000000001", false);
        }

        [Fact]
        public async Task AParcelBeingUpdatedStillShowsItsDetails()
        {
            await Saved(0, "DET000000021", 4, "Emissão em Curitiba");
            // Makes sure the list holds the parcel before its Updating flag is set on the listed
            // copy.
            await TestApp.Until(() => RemoteItemsPage.GetItems().Any(i => i.codigo == "DET000000021") || RemoteItemsPage.ReloadItems(false, false) == null);
            RemoteItemsPage.GetItems().Single(i => i.codigo == "DET000000021").Updating = true;
            var page = await Tap(0, "DET000000021");
            // A parcel whose Updating flag is set must still open to full opacity.
            await TestApp.Until(() => Field<RefreshView>(page, "refreshView").Opacity == 1);
            await Leave(page);
            await AppSettings.DelEncomenda(0, "DET000000021", false);
        }

        [Fact]
        public async Task RenameSavesTheNewNameAndShowsItOnTheList()
        {
            await Saved(0, "DET000000002", 4, "Emissão em Curitiba");
            var page = await Tap(0, "DET000000002");
            Toolbar(page, "Renomear");
            await TestApp.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is PopUpBase);
            var popup = PopupNavigation.Instance.PopupStack.Last();
            // The new name goes into the popup's first Entry.
            TestApp.All(popup).OfType<Entry>().First().Text = "Caixa nova";
            TestApp.All(popup).OfType<Button>().Single(b => b.Text == "RENOMEAR").SendClicked();
            // The page shows the name upper-cased, and storage holds the same.
            await TestApp.Until(() => Texts(page).Contains("CAIXA NOVA"));
            Assert.Equal("CAIXA NOVA", (await AppSettings.GetEncomenda(0, "DET000000002")).nome);
            await Leave(page);
            // Back on the list, the new name appears once the items are reloaded.
            await TestApp.Until(() => RemoteItemsPage.GetItems().Any(i => i.nome == "CAIXA NOVA") || RemoteItemsPage.ReloadItems(false, false) == null);
            await AppSettings.DelEncomenda(0, "DET000000002", false);
        }

        [Fact]
        public async Task RenameInTheSystemPromptKeepsTheParcelsNote()
        {
            var saved = await Saved(0, "DET000000012", 4, "Emissão em Curitiba");
            saved.Info = "Presente da Ana";
            // Saving again under the same code gives the parcel a note in Info.
            await AppSettings.AddEncomenda(0, saved, false);
            // Turned off so Renomear uses the system prompt, which is fed from the Dialogs queue.
            AppSettings.set("AtivarDialog", false);
            var page = await Tap(0, "DET000000012");
            Dialogs.Answers.Enqueue("Caixa nova");
            Toolbar(page, "Renomear");
            await TestApp.Until(() => Texts(page).Contains("CAIXA NOVA"));
            // The rename keeps the Info the parcel already had.
            Assert.Equal("Presente da Ana", (await AppSettings.GetEncomenda(0, "DET000000012")).Info);
            await Leave(page);
            await AppSettings.DelEncomenda(0, "DET000000012", false);
        }

        [Fact]
        public async Task RenameRefusesANameShorterThanThreeCharacters()
        {
            await Saved(0, "DET000000003", 4, "Emissão em Curitiba");
            var page = await Tap(0, "DET000000003");
            Toolbar(page, "Renomear");
            await TestApp.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is PopUpBase);
            TestApp.All(PopupNavigation.Instance.PopupStack.Last()).OfType<Entry>().First().Text = "ab";
            TestApp.All(PopupNavigation.Instance.PopupStack.Last()).OfType<Button>().Single(b => b.Text == "RENOMEAR").SendClicked();
            // Two characters falls below the allowed range; Answer returns the error dialog's text
            // so it can be checked.
            Assert.Equal("A descrição precisa ter entre 3 e 70 caracteres.", await TestApp.Answer("Ok"));
            // After Ok the rename popup comes back, and CANCELAR then closes it with the name
            // unchanged.
            await TestApp.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is PopUpBase);
            TestApp.All(PopupNavigation.Instance.PopupStack.Last()).OfType<Button>().Single(b => b.Text == "CANCELAR").SendClicked();
            await Leave(page);
            Assert.Equal("DETALHE DET000000003", (await AppSettings.GetEncomenda(0, "DET000000003")).nome);
            await AppSettings.DelEncomenda(0, "DET000000003", false);
        }

        [Fact]
        public async Task ArchiveMovesAPendingParcelToFinalizadasAndBack()
        {
            await Saved(0, "DET000000004", 4, "Emissão em Curitiba");
            var page = await Tap(0, "DET000000004");
            Toolbar(page, "Arquivar");
            await TestApp.Answer("Arquivar");
            // Archiving leaves the details page and moves the parcel to list 1.
            await TestApp.Until(() => Shell.Current.CurrentPage is RemoteItemsPage && AppSettings.EncomendaExists("DET000000004", 1));
            Assert.False(AppSettings.EncomendaExists("DET000000004", 0));
            Assert.DoesNotContain(RemoteItemsPage.GetItems(), i => i.codigo == "DET000000004");

            page = await Tap(1, "DET000000004");
            // An archived parcel offers no Renomear.
            Assert.DoesNotContain(page.ToolbarItems, t => t.Text == "Renomear");
            Toolbar(page, "Arquivar");
            // The same toolbar item unarchives the parcel from Finalizadas.
            await TestApp.Answer("Desarquivar");
            await TestApp.Until(() => Shell.Current.CurrentPage is ItemsEntreguePage && AppSettings.EncomendaExists("DET000000004", 0));
            Assert.False(AppSettings.EncomendaExists("DET000000004", 1));
            await AppSettings.DelEncomenda(0, "DET000000004", false);
        }

        [Fact]
        public async Task RemoveDeletesTheParcelAndUndoRestoresIt()
        {
            await Saved(0, "DET000000005", 4, "Emissão em Curitiba");
            var page = await Tap(0, "DET000000005");
            Toolbar(page, "Remover");
            // A snackbar another test left open is not this removal's.
            await TestApp.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SnackBar bar && bar.FindByName<Button>("actionButton").BindingContext is TrackerViewObject o && o.codigo == "DET000000005");
            Assert.IsType<RemoteItemsPage>(Shell.Current.CurrentPage);
            Assert.False(AppSettings.EncomendaExists("DET000000005", 0));
            Assert.DoesNotContain(RemoteItemsPage.GetItems(), i => i.codigo == "DET000000005");
            // The snackbar's action button is bound to the removed parcel; clicking it restores
            // that parcel.
            PopupNavigation.Instance.PopupStack.Last().FindByName<Button>("actionButton").SendClicked();
            // Also waits for the snackbar to close.
            await TestApp.Until(() => RemoteItemsPage.GetItems().Any(i => i.codigo == "DET000000005") && !PopupNavigation.Instance.PopupStack.Any());
            Assert.True(AppSettings.EncomendaExists("DET000000005", 0));
            await AppSettings.DelEncomenda(0, "DET000000005", false);
        }

        [Fact]
        public async Task ShareHandsEachOptionsTextToTheShareSheet()
        {
            await Saved(0, "DET000000006", 4, "Em transferência para Campinas", "Emissão em Curitiba");
            var page = await Tap(0, "DET000000006");
            // The url is set only on the bound object, not saved, and the shared texts include it.
            var o = (TrackerViewObject)page.BindingContext;
            o.url = "https://rastreio.carrier-web.example/consulta";
            // A shared link is the url, a blank line, then the code.
            var link = "https://rastreio.carrier-web.example/consulta\n\nDET000000006";
            // Every shared message is recorded here; only this parcel's title is counted, so
            // messages from other tests are ignored.
            var shared = CrossShare.Current.Shared;
            await Share(page, "Apenas o código/URL");
            await Share(page, "Apenas a última movimentação");
            await Share(page, "Código/URL e a última movimentação");
            await Share(page, "Toda movimentação");
            // Cancelar shares nothing, so four messages are expected.
            await Share(page, "Cancelar");
            await TestApp.Until(() => shared.Count(m => m.Title == "DETALHE DET000000006") == 4);
            // The full history lists the events newest first, each with its date, then blank lines
            // and the link.
            Assert.Equal(new[]
            {
                "DETALHE DET000000006\n" + link,
                "DETALHE DET000000006 - EM TRANSFERÊNCIA PARA CAMPINAS",
                "DETALHE DET000000006 - EM TRANSFERÊNCIA PARA CAMPINAS\n" + link,
                $"DETALHE DET000000006:\n\n{o.objetos[0].data} - EM TRANSFERÊNCIA PARA CAMPINAS\n{o.objetos[1].data} - EMISSÃO EM CURITIBA\n\n\n" + link
            }, shared.Where(m => m.Title == "DETALHE DET000000006").Select(m => m.Text));
            await Leave(page);
            await AppSettings.DelEncomenda(0, "DET000000006", false);
        }

        [Fact]
        public async Task ShareQRCodeShowsTheFieldsAnotherDeviceReads()
        {
            var saved = await Saved(0, "DET000000007", 4, "Emissão em Curitiba");
            saved.cookie = "JADLOG";
            saved.NextCodigo = "DET000000077";
            saved.Tracker = "jadlog";
            // The cookie, next code and tracker are saved under the same code, so the QR code can
            // carry them.
            await AppSettings.AddEncomenda(0, saved, false);
            var page = await Tap(0, "DET000000007");
            await Share(page, "QRCode para inclusão em outro dispositivo");
            // OK closes the message shown before the code.
            await TestApp.Answer("OK");
            await TestApp.Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is PopupImagePage);
            var popup = PopupNavigation.Instance.PopupStack.Last();
            var qr = (ZXingBarcodeImageView)popup.FindByName<Grid>("imgGrid").Children.Single();
            Assert.Equal(ZXing.BarcodeFormat.QR_CODE, qr.BarcodeFormat);
            // The QR text joins name, type, code, cookie, next code and tracker with semicolons.
            Assert.Equal("DETALHE DET000000007;4;DET000000007;JADLOG;DET000000077;jadlog", qr.BarcodeValue);
            // The back press closes the image popup, so Leave does not wait on it.
            Rg.Plugins.Popup.Popup.SendBackPressed();
            await Leave(page);
            await AppSettings.DelEncomenda(0, "DET000000007", false);
        }

        [Fact]
        public async Task ShareCopyPutsTheChosenCodeOnTheClipboard()
        {
            await Saved(0, "DET000000008", 4, "Emissão em Curitiba");
            var page = await Tap(0, "DET000000008");
            await Share(page, "Copiar o código");
            // The clipboard is polled because the copy may land after the sheet closes.
            await TestApp.Until(() => Xamarin.Essentials.Clipboard.GetTextAsync().Result == "DET000000008");

            ((TrackerViewObject)page.BindingContext).NextCodigo = "DET000000088";
            await Share(page, "Copiar o código");
            // With a NextCodigo set, copying asks which code to copy; Secundário picks the next
            // one.
            await TestApp.Answer("Secundário");
            await TestApp.Until(() => Xamarin.Essentials.Clipboard.GetTextAsync().Result == "DET000000088");
            await Leave(page);
            await AppSettings.DelEncomenda(0, "DET000000008", false);
        }

        [Fact]
        public async Task TranslateShowsTheTranslatorsTextsAndTogglesBack()
        {
            // Events in English, so Traduzir has text to change.
            await Saved(0, "DET000000009", 50, "Arrived at destination country", "Departed from sorting center");
            var page = await Tap(0, "DET000000009");
            var o = (TrackerViewObject)page.BindingContext;
            Toolbar(page, "Traduzir");
            // Waits until every event is flagged as translated and the update has finished.
            await TestApp.Until(() => o.objetos.All(e => e.isTranslate) && !o.Updating);
            // The translated texts carry a [PT] prefix; they are upper-cased here for the
            // comparison.
            Assert.Equal(new[] { "[PT] ARRIVED AT DESTINATION COUNTRY", "[PT] DEPARTED FROM SORTING CENTER" }, o.objetos.Select(e => e.Situacao.ToUpper()));
            // The translation is saved as well as shown.
            Assert.True((await AppSettings.GetEncomenda(0, "DET000000009")).objetos.All(e => e.isTranslate));
            Toolbar(page, "Traduzir");
            await TestApp.Until(() => o.objetos.All(e => !e.isTranslate) && !o.Updating);
            // Toggling again restores the original texts.
            Assert.Equal(new[] { "ARRIVED AT DESTINATION COUNTRY", "DEPARTED FROM SORTING CENTER" }, o.objetos.Select(e => e.Situacao));
            await Leave(page);
            await AppSettings.DelEncomenda(0, "DET000000009", false);
        }

        [Fact]
        public async Task WebOpensTheParcelsUrlAndAnEventsLinkOpens()
        {
            // Each event carries a link: the first opens outside the app, and the second equals
            // the parcel's url.
            var saved = await Saved(0, "DET000000010", 4, "Retire na agência https://www.correios.example/agencia", "Detalhes em https://rastreio.carrier-web.example/consulta");
            saved.url = "https://rastreio.carrier-web.example/consulta";
            await AppSettings.AddEncomenda(0, saved, false);
            var page = await Tap(0, "DET000000010");
            Toolbar(page, "Ver na WEB");
            await TestApp.Until(() => Shell.Current.CurrentPage is ViewWebPage);
            // Waits until the web view's renderer has loaded the parcel's url.
            await TestApp.Until(() => WebViewRenderer.Get(Shell.Current.CurrentPage.FindByName<WebView>("webView"))?.Url == saved.url);
            await Leave(Shell.Current.CurrentPage);

            var list = Field<CollectionView>(page, "ItemsListView");
            // Selecting an event with a link opens that link through the Launcher.
            list.SelectedItem = list.ItemsSource.Cast<StatusObject>().First();
            await TestApp.Until(() => Xamarin.Essentials.Launcher.Opened.LastOrDefault() == "https://www.correios.example/agencia");
            // The list clears its selection afterwards, so the next event can be selected.
            await TestApp.Until(() => list.SelectionMode == SelectionMode.Single && list.SelectedItem == null);
            list.SelectedItem = list.ItemsSource.Cast<StatusObject>().Last();
            // An event link equal to the parcel's url opens the in-app page instead, and only
            // once.
            await TestApp.Until(() => Shell.Current.CurrentPage is ViewWebPage && WebViewRenderer.Get(Shell.Current.CurrentPage.FindByName<WebView>("webView"))?.Url == saved.url && !PopupNavigation.Instance.PopupStack.Any());
            Assert.Single(Shell.Current.Navigation.NavigationStack.OfType<ViewWebPage>());
            // The Launcher has still been called only for the first link.
            Assert.Single(Xamarin.Essentials.Launcher.Opened, "https://www.correios.example/agencia");
            await Leave(Shell.Current.CurrentPage);
            await Leave(page);
            await AppSettings.DelEncomenda(0, "DET000000010", false);
        }

        [Fact]
        public async Task LeavingADeliveredParcelMovesItAsTheSettingSays()
        {
            await Saved(0, "DET000000011", 4, "Objeto entregue ao destinatário");
            // With this value, leaving a delivered parcel keeps it in Em trânsito.
            AppSettings.set("MoverFinalizadasPckr", 0);
            await Leave(await Tap(0, "DET000000011"));
            // A fixed delay, since there is no change to wait for when the parcel stays where it
            // is.
            await Task.Delay(300);
            Assert.True(AppSettings.EncomendaExists("DET000000011", 0));

            // With this value, leaving the delivered parcel moves it to Finalizadas.
            AppSettings.set("MoverFinalizadasPckr", 2);
            await Leave(await Tap(0, "DET000000011"));
            await TestApp.Until(() => AppSettings.EncomendaExists("DET000000011", 1) && !AppSettings.EncomendaExists("DET000000011", 0));
            // Set to 1 before the cleanup, which deletes the parcel from list 1, where it now is.
            AppSettings.set("MoverFinalizadasPckr", 1);
            await AppSettings.DelEncomenda(1, "DET000000011", false);
        }
    }
}
