/*
 * Each test seeds shipments and events with AddShipment and AddEvent and opens a tab through
 * TestApp. It then sets control properties, sends clicks and submits searches, and answers the
 * app's dialogs with TestApp.Answer. Each wait polls a condition with TestApp.Until, because
 * loads, popups and navigation finish after the call that starts them. The helpers build on one
 * another: Carriers opens a popup list, Form picks a carrier and returns its NewAddPage, Fill
 * submits it, and Saved waits for the stored parcel, reads it and deletes it. Tests also undo
 * their changes: they clear search bars and reset the test purchase.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using RennoTo.Helpers;
using RennoTo.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZXing.Net.Mobile.Forms;
using static RennoTo.Servers.ReplacementServers;

namespace RennoTo.Tests
{
    /// <summary>
    /// Adding parcels: the Adicionar tab's search, the carrier list and its form, the web carriers
    /// and the barcode scanner, driven as a user does.
    /// </summary>
    public class AddingTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this start-up and wait run before each
        /// one; Start is waited on synchronously because a constructor cannot await.
        /// </summary>
        public AddingTests()
        {
            TestApp.Start().Wait();
            // The adds reload Em trânsito, which its first update may still hold.
            TestApp.Until(() => RemoteItemsPage.loaded && !RemoteItemsPage.loading, 30).Wait();
            AppSettings.set("RastreiosV13", false);
        }

        /// <summary>
        /// The popup currently shown, or null when the stack is empty.
        /// </summary>
        private static PopupPage Top()
        {
            return PopupNavigation.Instance.PopupStack.LastOrDefault();
        }

        /// <summary>Types the description the app asks for and confirms it.</summary>
        private static async Task Describe(string text)
        {
            Entry entry = null;
            // The assignment inside the condition keeps the entry found on the last check. The app
            // may instead ask through a dialog whose buttons include ADICIONAR in any case, and
            // then entry stays null.
            await TestApp.Until(() => (entry = Top() == null ? null : TestApp.All(Top()).OfType<Entry>().FirstOrDefault(e => e.Placeholder == "Ex: Relógio, tênis, etc...")) != null || Dialogs.Pending.Any(d => d.Buttons.Contains("ADICIONAR", System.StringComparer.OrdinalIgnoreCase)));
            if (entry == null)
            {
                Dialogs.Answer(text);
                return;
            }
            // Captured before the click, so the wait below checks that this popup left the stack,
            // not that the stack is empty.
            var popup = Top();
            entry.Text = text;
            TestApp.All(popup).OfType<Button>().Single(b => b.Text == "ADICIONAR").SendClicked();
            await TestApp.Until(() => !PopupNavigation.Instance.PopupStack.Contains(popup));
        }

        private static List<TrackerViewObject> Rows(Page page)
        {
            // Needs ItemsSource to be set, since Cast on a null source throws.
            return TestApp.All(page).OfType<CollectionView>().First().ItemsSource.Cast<TrackerViewObject>().ToList();
        }

        private static void Search(AutoPage page, string text)
        {
            // Setting Text and then calling OnSearchButtonPressed submits the search as the
            // keyboard's search key does.
            var bar = TestApp.All(page).OfType<SearchBar>().First();
            bar.Text = text;
            bar.OnSearchButtonPressed();
        }

        /// <summary>Opens the carrier list of the page's add button.</summary>
        private static async Task<CollectionView> Carriers(Page page, string button)
        {
            ((IMenuItemController)page.ToolbarItems.First(t => t.Text == button)).Activate();
            // The list is taken from the top popup only once that popup is a MyPopup, and is
            // returned only after its carriers are loaded.
            await TestApp.Until(() => Top() is MyPopup);
            var list = TestApp.All(Top()).OfType<CollectionView>().First();
            await TestApp.Until(() => list.ItemsSource != null);
            return list;
        }

        private static async Task<NewAddPage> Form(CollectionView carriers, int carrier)
        {
            // Selecting a carrier, looked up by Id, is what opens its form; First throws if no
            // carrier has that Id.
            carriers.SelectedItem = carriers.ItemsSource.Cast<SearchReply>().First(c => c.Id == carrier);
            await TestApp.Until(() => Shell.Current.Navigation.NavigationStack.LastOrDefault() is NewAddPage);
            return (NewAddPage)Shell.Current.Navigation.NavigationStack.Last();
        }

        private static void Fill(NewAddPage form, string code, string description)
        {
            // The code goes into the form's first Entry and the description into the one with that
            // placeholder; several of each may be joined by ';' and are paired by position.
            TestApp.All(form).OfType<Entry>().First().Text = code;
            TestApp.All(form).OfType<Entry>().First(e => e.Placeholder == "Ex: Roupas, Peças, etc").Text = description;
            TestApp.All(form).OfType<Button>().First(b => b.Text == "PESQUISAR").SendClicked();
        }

        /// <summary>Holds the code before the camera until the scanner opened on the page takes it.</summary>
        private static async Task Scan(Page page, string text)
        {
            await TestApp.Until(() => page.Navigation.NavigationStack.LastOrDefault() is ZXingScannerPage);
            var scanner = (ZXingScannerPage)page.Navigation.NavigationStack.Last();
            // Until re-evaluates this condition on each check, so Deliver is repeated until the
            // scanner stops scanning, which shows it took the code.
            await TestApp.Until(() =>
            {
                scanner.Deliver(text);
                return !scanner.IsScanning;
            });
        }

        private static async Task<TrackerViewObject> Saved(int list, string code)
        {
            // Waits for the parcel in the given list, reads it, then deletes it so the code does
            // not stay stored after the test.
            await TestApp.Until(() => AppSettings.EncomendaExists(code, list));
            var o = await AppSettings.GetEncomenda(list, code);
            await AppSettings.DelEncomenda(list, code, false);
            return o;
        }

        [Fact]
        public async Task SearchByCodeAsksConsentOnceListsItsCarriersAndAddsTheTappedOne()
        {
            // Two shipments share one code under carriers 4 and 5000, so the search should list
            // one row per carrier.
            AddShipment("AD123450001XX", 4);
            AddShipment("AD123450001XX", 5000);
            AddEvent("AD123450001XX", "Pacote recebido", "Campinas/SP");
            AppSettings.set("RastreiosSearchV2", true);
            var page = TestApp.Tab<AutoPage>("Adicionar");

            Search(page, "AD123450001XX");
            await TestApp.Answer("Concordo");
            await TestApp.Until(() => Rows(page).Count == 2);
            Assert.Equal(new[] { 4, 5000 }, Rows(page).Select(r => r.type).OrderBy(t => t));
            // Tapping the carrier 5000 row starts the add, and Describe then supplies the
            // description.
            TestApp.All(page).OfType<CollectionView>().First().SelectedItem = Rows(page).First(r => r.type == 5000);
            await Describe("Fone de ouvido");

            await TestApp.Until(() => RemoteItemsPage.GetItems().Any(i => i.codigo == "AD123450001XX"));
            var o = await Saved(0, "AD123450001XX");
            // The description and status are stored in upper case: Fone de ouvido becomes FONE DE
            // OUVIDO, and the event Pacote recebido becomes PACOTE RECEBIDO.
            Assert.Equal(("FONE DE OUVIDO", 5000, "PACOTE RECEBIDO"), (o.nome, o.type, o.situacao));

            TestApp.All(page).OfType<SearchBar>().First().Text = "";
            Assert.Empty(Rows(page));
            // This repeated search gets no answer, so the two rows must come back without a second
            // consent dialog.
            Search(page, "AD123450001XX");
            await TestApp.Until(() => Rows(page).Count == 2);
            TestApp.All(page).OfType<SearchBar>().First().Text = "";
        }

        [Fact]
        public async Task SearchByCodeOffersTheFallbackCarrierThatFindsIt()
        {
            AddShipment("AD123450013XX", 7);
            AddEvent("AD123450013XX", "Shipment picked up", "Miami");
            AddShipment("AD123450013XX", 4);
            AppSettings.set("RastreiosSearchV2", false);
            var page = TestApp.Tab<AutoPage>("Adicionar");

            Search(page, "AD123450013XX");
            // The event is added after the carrier 7 shipment and before the carrier 4 one; the
            // wait needs exactly one row, and that row must be carrier 7.
            await TestApp.Until(() => Rows(page).Count == 1 && Rows(page)[0].type == 7);
            Assert.Equal(1, Rows(page)[0].updatestatus);
            TestApp.All(page).OfType<SearchBar>().First().Text = "";
        }

        [Fact]
        public async Task SearchByCpfListsTheRecentParcelsOfThatDocument()
        {
            AppSettings.set("RastreiosSearchV2", false);
            // The document is stored formatted for one shipment and as plain digits for the
            // others, so both forms must match the formatted search.
            AddShipment("AD123450002XX", 4, "", "714.602.380-01");
            AddEvent("AD123450002XX", "Emissão", "Curitiba/PR");
            AddShipment("AD123450003XX", 5000, "", "71460238001");
            AddEvent("AD123450003XX", "Pacote recebido", "Niterói/RJ");
            AddShipment("AD123450004XX", 112, "", "71460238001");
            // This event is 90 days old, and AD123450004XX is the code left out of the expected
            // list.
            AddEvent("AD123450004XX", "Postado", "Recife/PE", System.DateTime.Now.AddDays(-90));
            AddShipment("AD123450005XX", 4, "", "71460238001");
            AddEvent("AD123450005XX", "Coletado", "Curitiba/PR");
            var page = TestApp.Tab<AutoPage>("Adicionar");

            Search(page, "714.602.380-01");
            await TestApp.Until(() => Rows(page).Count > 0);
            Assert.Equal(new[] { "AD123450002XX", "AD123450003XX", "AD123450005XX" }, Rows(page).Select(r => r.codigo).OrderBy(c => c));
            TestApp.All(page).OfType<SearchBar>().First().Text = "";
        }

        [Fact]
        public async Task PlusOfTheEmptyListOpensAdicionarWhichRefusesAnEmptySearch()
        {
            var list = TestApp.Tab<RemoteItemsPage>("Em trânsito").FindByName<CollectionView>("ItemsListView");
            // CreateContent builds a new instance of the empty view from its template, and its
            // only ImageButton is clicked there.
            TestApp.All((Element)list.EmptyViewTemplate.CreateContent()).OfType<ImageButton>().Single().SendClicked();
            await TestApp.Until(() => Shell.Current.CurrentPage is AutoPage);
            var page = (AutoPage)Shell.Current.CurrentPage;
            Search(page, " ");
            Assert.Equal("Entre com o código de rastreio para prosseguir.", await TestApp.Answer("Ok"));
            Assert.Empty(Rows(page));
        }

        [Fact]
        public async Task CarrierListFiltersAndItsFormAddsOneParcel()
        {
            AddShipment("AD123450005XX", 4);
            AddEvent("AD123450005XX", "Em transferência", "Curitiba/PR");
            var carriers = await Carriers(TestApp.Tab<AutoPage>("Adicionar"), "Lista de Transportadoras");
            var all = carriers.ItemsSource.Cast<SearchReply>().Count();
            // Typing into the popup's search bar filters without pressing search. The typed jadlog
            // matches names that contain Jadlog, which Assert.Contains compares case-sensitively,
            // so the filter ignores case.
            TestApp.All(Top()).OfType<SearchBar>().First().Text = "jadlog";
            var found = carriers.ItemsSource.Cast<SearchReply>().ToList();
            Assert.True(found.Count < all);
            Assert.All(found, c => Assert.Contains("Jadlog", c.Nome));

            var form = await Form(carriers, 4);
            Assert.Equal("Jadlog", form.Title);
            Assert.Contains(TestApp.All(form).OfType<Label>(), l => l.Text == "Código de rastreio");
            Fill(form, "AD123450005XX", "Cafeteira");
            // The carrier form asks for confirmation, answered with Finalizar, before returning to
            // the Em trânsito page.
            await TestApp.Answer("Finalizar");
            await TestApp.Until(() => Shell.Current.CurrentPage is RemoteItemsPage);
            var o = await Saved(0, "AD123450005XX");
            Assert.Equal(("CAFETEIRA", 4, "EM TRANSFERÊNCIA"), (o.nome, o.type, o.situacao));
        }

        [Fact]
        public async Task CarrierSearchTypedWhileTheListLoadsWaitsForTheList()
        {
            // Emptying the add menu makes the popup load its carriers again, so the filter below
            // is typed before the list arrives.
            App.PL.GetAddMenu().Clear();
            var page = TestApp.Tab<AutoPage>("Adicionar");
            ((IMenuItemController)page.ToolbarItems.First(t => t.Text == "Lista de Transportadoras")).Activate();
            var popup = PopupNavigation.Instance.PopupStack.OfType<MyPopup>().Single();
            TestApp.All(popup).OfType<SearchBar>().First().Text = "jadlog";
            var carriers = TestApp.All(popup).OfType<CollectionView>().First();
            // The wait needs at least 9 carriers back in the menu, and carrier 4 must then appear
            // in the list filtered by jadlog.
            await TestApp.Until(() => carriers.ItemsSource != null && App.PL.GetAddMenu().Count >= 9);
            Assert.Contains(carriers.ItemsSource.Cast<SearchReply>(), c => c.Id == 4);
        }

        [Fact]
        public async Task FormRefusesAShortDescriptionAndCancelCloses()
        {
            AddShipment("AD123450006XX", 4);
            AddEvent("AD123450006XX", "Em transferência", "Curitiba/PR");
            var form = await Form(await Carriers(TestApp.Tab<AutoPage>("Adicionar"), "Lista de Transportadoras"), 4);
            // The description ab has two characters, fewer than the three the form requires, so it
            // is refused and nothing is stored.
            Fill(form, "AD123450006XX", "ab");
            Assert.Equal("A descrição precisa ter entre 3 e 90 caracteres.", await TestApp.Answer("OK"));
            Assert.False(AppSettings.EncomendaExists("AD123450006XX", 0));
            TestApp.All(form).OfType<Button>().First(b => b.Text == "CANCELAR").SendClicked();
            await TestApp.Until(() => Shell.Current.CurrentPage is RemoteItemsPage);
        }

        [Fact]
        public async Task FormAddsABatchAndReportsHowManyWereAdded()
        {
            foreach (var code in new[] { "AD123450007XX", "AD123450008XX" })
            {
                AddShipment(code, 4);
                AddEvent(code, "Em transferência", "Curitiba/PR");
            }
            var form = await Form(await Carriers(TestApp.Tab<AutoPage>("Adicionar"), "Lista de Transportadoras"), 4);
            // Three codes with three descriptions; AD123450009XX was given no shipment, so the
            // summary counts two added and one failure.
            Fill(form, "AD123450007XX;AD123450008XX;AD123450009XX", "Livro;Caneca;Mochila");
            Assert.Equal("2 encomendas foram adicionadas com sucesso.\n\nInclusões com Falha: 1", await TestApp.Answer("OK"));
            await TestApp.Until(() => Shell.Current.CurrentPage is RemoteItemsPage);
            Assert.Equal("LIVRO", (await Saved(0, "AD123450007XX")).nome);
            Assert.Equal("CANECA", (await Saved(0, "AD123450008XX")).nome);
            Assert.False(AppSettings.EncomendaExists("AD123450009XX", true));
        }

        [Fact]
        public async Task WebCarrierAddsToTheWebList()
        {
            var carriers = await Carriers(TestApp.Tab<WebTracking>("Via WEB"), "Adicionar");
            Assert.All(carriers.ItemsSource.Cast<SearchReply>(), c => Assert.True(c.Id >= 15000));
            var form = await Form(carriers, 15000);
            Fill(form, "AD123450010XX", "Tapete");
            // No confirmation is answered here: the web form saves on submit, into list 2, with
            // the carrier's page as url.
            await TestApp.Until(() => WebTracking.GetItems().Any(i => i.codigo == "AD123450010XX"));
            var o = await Saved(2, "AD123450010XX");
            Assert.Equal(("TAPETE", 15000, "https://rastreio.carrier-web.example/consulta"), (o.nome, o.type, o.url));
            // The closed form goes back to Via WEB a moment later.
            await Task.Delay(300);
        }

        [Fact]
        public async Task ScannerNeedsThePurchaseThenFillsTheSearchOrAddsAMelhorEnvioParcel()
        {
            AppSettings.set("RastreiosSearchV2", false);
            var page = TestApp.Tab<AutoPage>("Adicionar");
            var scan = TestApp.All(page).OfType<ImageButton>().First();
            scan.SendClicked();
            // Without a purchase, the two dialogs are answered and the scanner page is never
            // opened.
            await TestApp.Answer("Ver detalhes");
            await TestApp.Answer("OK");
            Assert.DoesNotContain(page.Navigation.NavigationStack, p => p is ZXingScannerPage);

            // A purchased app product lets the scanner open; the finally block keeps the static
            // test purchase and the saved BUY-STATE from outliving this test.
            CrossInAppBilling.SetPurchaseForTest(new InAppBillingPurchase { ProductId = HelperClass.appProductId, State = PurchaseState.Purchased });
            try
            {
                scan.SendClicked();
                await TestApp.Answer("Ver detalhes");
                await TestApp.Answer("OK");
                await TestApp.Answer("OK");
                await Scan(page, "AD123450011XX");
                // A scanned plain code is confirmed and then placed in the search bar.
                await TestApp.Answer("Entendi");
                Assert.Equal("AD123450011XX", TestApp.All(page).OfType<SearchBar>().First().Text);

                scan.SendClicked();
                // A ';'-separated text adds a parcel directly: its first field gives nome
                // LUMINÁRIA, the second type 4, the third the code and the last Tracker jadlog.
                await Scan(page, "Luminária;4;AD123450012XX;ME;;jadlog");
                var o = await Saved(0, "AD123450012XX");
                Assert.Equal(("LUMINÁRIA", 4, "jadlog"), (o.nome, o.type, o.Tracker));
            }
            finally
            {
                CrossInAppBilling.SetPurchaseForTest(null);
                AppSettings.set("BUY-STATE", PurchaseState.Unknown);
            }
        }
    }
}
