/*
 * Drives the Finalizadas, Via WEB and search screens the way a user would, through toolbar items,
 * list selections and dialog answers. It then checks both what the lists show and what AppSettings
 * stores. Each test seeds parcels straight into a stored list with Saved, then reloads or shows
 * the tab so the page picks them up, acts on it, and removes what it left with Forget. That
 * cleanup keeps later tests starting from the same lists. Lists are numbered as Forget maps them:
 * 0 for the in-transit page, 1 for Finalizadas and 2 for Via WEB. Reloads, navigation and popups
 * finish asynchronously, so every wait goes through TestApp.Until.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RennoTo.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RennoTo.Tests
{
    /// <summary>
    /// Finalizadas, Via WEB with its web page view, and the search page, driven as a user does.
    /// </summary>
    public class ListsTests
    {
        public ListsTests()
        {
            // A constructor cannot await, so the start and the wait below block with Wait. xUnit
            // builds a new instance for every test, so this runs before each one.
            TestApp.Start().Wait();
            // The carriers come from the server with the start's first load.
            TestApp.Until(() => App.PL.GetName(15000) != "", 30).Wait();
        }

        /// <summary>
        /// Stores a parcel in a list as a test fixture, filling the fields the pages need to show
        /// it.
        /// </summary>
        private static async Task Saved(int list, TrackerViewObject o)
        {
            // An unnamed parcel gets "Lista " plus its code, e.g. LSF000000001 becomes "Lista
            // LSF000000001". OpenWeb later checks the web page title against this name.
            o.nome = string.IsNullOrEmpty(o.nome) ? "Lista " + o.codigo : o.nome;
            // A single status dated one day back, formatted dd/MM/yyyy HH:mm, gives the item a
            // history to show.
            o.objetos = new List<StatusObject> { new StatusObject("Objeto postado", System.DateTime.Now.AddDays(-1).ToString("dd/MM/yyyy HH:mm")) };
            await AppSettings.AddEncomenda(list, o, false);
        }

        /// <summary>Removes a parcel a test added from its list and from the tab showing it.</summary>
        private static async Task Forget(int list, string code)
        {
            await AppSettings.DelEncomenda(list, code, false);
            // Besides the stored list, the page's already loaded items are pruned as well. 0 picks
            // the in-transit page, 1 picks Finalizadas and any other value picks Via WEB.
            var items = list == 0 ? RemoteItemsPage.GetItems() : list == 1 ? ItemsEntreguePage.GetItems() : WebTracking.GetItems();
            items.Remove(items.FirstOrDefault(i => i.codigo == code));
        }

        /// <summary>Via WEB with what was saved behind its back (its add popup reloads it so).</summary>
        private static async Task<WebTracking> ViaWeb()
        {
            var page = TestApp.Tab<WebTracking>("Via WEB");
            // Awaiting Reload means parcels saved after the tab last loaded are in
            // WebTracking.GetItems before the caller looks.
            await page.Reload();
            return page;
        }

        /// <summary>
        /// Fires a toolbar item as a tap would. First throws when the page has no item with that
        /// text, which fails the test.
        /// </summary>
        private static void Toolbar(Page page, string text)
        {
            ((IMenuItemController)page.ToolbarItems.First(t => t.Text == text)).Activate();
        }

        /// <summary>
        /// Waits for the details page to be shown (faded in) for a delivered parcel, then leaves it.
        /// </summary>
        private static async Task Details()
        {
            // The details page counts as shown once one of its RefreshViews reaches full opacity,
            // the end of its fade-in.
            await TestApp.Until(() => Shell.Current.CurrentPage is EncomendaDetailsPage d && TestApp.All(d).OfType<RefreshView>().Any(r => r.Opacity == 1));
            Assert.DoesNotContain(Shell.Current.CurrentPage.ToolbarItems, t => t.Text == "Renomear");
            // Popping without animation returns to the page that opened the details.
            await Shell.Current.Navigation.PopAsync(false);
        }

        /// <summary>
        /// Keeps the items' order, so assertions on the result compare order as well as content.
        /// </summary>
        private static List<string> Codes(IEnumerable<TrackerViewObject> items)
        {
            return items.Select(i => i.codigo).ToList();
        }

        /// <summary>
        /// Seeds two delivered parcels and refreshes twice. It then deletes every LSF parcel but
        /// one through the multi-select Remover flow and opens the survivor's details.
        /// </summary>
        [Fact]
        public async Task FinalizadasListsRefreshesDeletesChosenAndOpensDetails()
        {
            await Saved(1, new TrackerViewObject { codigo = "LSF000000001", type = 4 });
            await Saved(1, new TrackerViewObject { codigo = "LSF000000002", type = 4 });
            var page = TestApp.Tab<ItemsEntreguePage>("Finalizadas");
            var refresh = page.FindByName<RefreshView>("refreshView");
            // Waits out any refresh already running, so the one started below is a fresh one that
            // sees both saved parcels.
            await TestApp.Until(() => !refresh.IsRefreshing);
            refresh.IsRefreshing = true;
            // Also waits for that refresh to end, so setting IsRefreshing again starts a new one
            // that picks up LSF000000003.
            await TestApp.Until(() => Codes(ItemsEntreguePage.GetItems()).Contains("LSF000000002") && !refresh.IsRefreshing);

            await Saved(1, new TrackerViewObject { codigo = "LSF000000003", type = 4 });
            refresh.IsRefreshing = true;
            await TestApp.Until(() => Codes(ItemsEntreguePage.GetItems()).Contains("LSF000000003"));

            var list = page.FindByName<CollectionView>("ItemsListView");
            // The first Remover tap switches the list to multiple selection. The second, with
            // items chosen, asks for confirmation.
            Toolbar(page, "Remover");
            Assert.Equal(SelectionMode.Multiple, list.SelectionMode);
            // Chooses every LSF parcel except LSF000000003. ToList fixes the set before any
            // selection changes.
            foreach (var o in ItemsEntreguePage.GetItems().Where(i => i.codigo.StartsWith("LSF") && i.codigo != "LSF000000003").ToList())
                list.SelectedItems.Add(o);
            Toolbar(page, "Remover");
            await TestApp.Answer("Remover");
            // Done once LSF000000001 has left the page and the list is back in single selection.
            await TestApp.Until(() => !Codes(ItemsEntreguePage.GetItems()).Contains("LSF000000001") && list.SelectionMode == SelectionMode.Single);
            // The store is checked too: of the LSF codes in list 1 only LSF000000003 remains, so
            // the deletion reached settings and not just the screen.
            Assert.Equal(new[] { "LSF000000003" }, Codes(await AppSettings.GetEncomendas(1)).Where(c => c.StartsWith("LSF")));

            // In single selection, choosing an item opens its details page.
            list.SelectedItem = ItemsEntreguePage.GetItems().Single(i => i.codigo == "LSF000000003");
            await Details();
            await Forget(1, "LSF000000003");
        }

        /// <summary>
        /// Seeds two Via WEB parcels, one with cookie and Tracker values. It checks that the
        /// carrier page's form is filled from those values, then removes that parcel through the
        /// Remover flow.
        /// </summary>
        [Fact]
        public async Task ViaWebOpensTheCarrierPageFillsItsFormAndDeletesChosen()
        {
            await Saved(2, new TrackerViewObject { codigo = "LSW000000001", type = 15000 });
            await Saved(2, new TrackerViewObject { codigo = "LSW000000002", type = 15000, cookie = "52998224725", Tracker = "4455" });
            var page = await ViaWeb();

            var list = page.FindByName<CollectionView>("WebList");
            // Opening LSW000000002 from the list pushes a ViewWebPage. Web gives the renderer
            // whose Scripts are asserted below.
            var view = Web(await OpenWeb(page, "WebList", WebTracking.GetItems, "LSW000000002"));
            // No script runs headless: the scripts the page was given are what fills its form.
            Assert.Contains("document.getElementById('documento').value = \"52998224725\";", view.Scripts);
            // cookie fills documento and Tracker fills notafiscal, each as a quoted string, next
            // to the parcel code itself.
            Assert.Contains("document.getElementById('notafiscal').value = \"4455\";", view.Scripts);
            Assert.Contains("document.getElementById('codigo').value = \"LSW000000002\";", view.Scripts);
            // Returns to Via WEB before its toolbar is used.
            await Shell.Current.Navigation.PopAsync(false);

            Toolbar(page, "Remover");
            list.SelectedItems.Add(WebTracking.GetItems().Single(i => i.codigo == "LSW000000002"));
            Toolbar(page, "Remover");
            await TestApp.Answer("Remover");
            await TestApp.Until(() => !Codes(WebTracking.GetItems()).Contains("LSW000000002"));
            // LSW000000001 was not chosen, so it must survive in list 2 while the chosen one is
            // gone.
            Assert.Contains("LSW000000001", Codes(await AppSettings.GetEncomendas(2)));
            Assert.DoesNotContain("LSW000000002", Codes(await AppSettings.GetEncomendas(2)));
            await Forget(2, "LSW000000001");
        }

        private static WebViewRenderer Web(ViewWebPage page)
        {
            // Loaded reads this with ?. because the renderer may not exist yet right after
            // navigation.
            return WebViewRenderer.Get(page.FindByName<WebView>("webView"));
        }

        /// <summary>
        /// Waits until the page shows the carrier's form page and its loading popup, up while the
        /// form is filled, has gone.
        /// </summary>
        private static async Task Loaded(ViewWebPage page)
        {
            // All three conditions must hold at once: the form page's address, the expected
            // heading in its HTML, and no MyProgressBar popup left up.
            await TestApp.Until(() => Web(page)?.Url == "https://rastreio.carrier-web.example/consulta" && Web(page).Html?.Contains("<h1>Jadlog (via WEB)</h1>") == true
                && !PopupNavigation.Instance.PopupStack.OfType<MyProgressBar>().Any());
        }

        /// <summary>Taps the parcel in the list and waits for its web page, titled with its name, to be loaded.</summary>
        private static async Task<ViewWebPage> OpenWeb(Page page, string list, System.Func<IList<TrackerViewObject>> items, string code)
        {
            // After a reload the code may take a moment to appear. Without this wait, Single below
            // would throw.
            await TestApp.Until(() => Codes(items()).Contains(code));
            var o = items().Single(i => i.codigo == code);
            // Setting SelectedItem stands for the tap and navigates to the ViewWebPage.
            page.FindByName<CollectionView>(list).SelectedItem = o;
            await TestApp.Until(() => Shell.Current.CurrentPage is ViewWebPage);
            var web = (ViewWebPage)Shell.Current.CurrentPage;
            await Loaded(web);
            // The title is the parcel's name, which for unnamed parcels is the default set by
            // Saved.
            Assert.Equal(o.nome, web.Title);
            return web;
        }

        /// <summary>
        /// Walks one parcel through the web page's toolbar: reload, open in browser, archive to
        /// Finalizadas, unarchive back to Via WEB, then remove.
        /// </summary>
        [Fact]
        public async Task WebPageReloadsOpensBrowserArchivesUnarchivesAndRemoves()
        {
            await Saved(2, new TrackerViewObject { codigo = "LSW000000003", type = 15000, cookie = "52998224725", Tracker = "4455" });
            var viaWeb = await ViaWeb();
            var web = await OpenWeb(viaWeb, "WebList", WebTracking.GetItems, "LSW000000003");
            Toolbar(web, "Atualizar");
            // Right after Atualizar the view is reset to about:blank and the loading popup is up.
            // Loaded then waits for the form to return.
            Assert.Equal("about:blank", Web(web).Url);
            Assert.Contains(PopupNavigation.Instance.PopupStack, p => p is MyProgressBar);
            await Loaded(web);
            Toolbar(web, "Abrir no navegador");
            // The browser receives the form page's address as the last one opened.
            Assert.Equal("https://rastreio.carrier-web.example/consulta", Xamarin.Essentials.Browser.Opened.Last());

            Toolbar(web, "Arquivar");
            await TestApp.Answer("Arquivar");
            // Once confirmed, the page returns to Via WEB and the parcel has moved from list 2 to
            // list 1.
            await TestApp.Until(() => Shell.Current.CurrentPage is WebTracking && AppSettings.EncomendaExists("LSW000000003", 1));
            Assert.False(AppSettings.EncomendaExists("LSW000000003", 2));
            // Opened from Finalizadas, the same Arquivar item now asks Desarquivar. That moves the
            // parcel back to list 2 and returns to Finalizadas.
            web = await OpenWeb(TestApp.Tab<ItemsEntreguePage>("Finalizadas"), "ItemsListView", ItemsEntreguePage.GetItems, "LSW000000003");
            Toolbar(web, "Arquivar");
            await TestApp.Answer("Desarquivar");
            await TestApp.Until(() => Shell.Current.CurrentPage is ItemsEntreguePage && AppSettings.EncomendaExists("LSW000000003", 2));
            Assert.False(AppSettings.EncomendaExists("LSW000000003", 1));

            viaWeb = TestApp.Tab<WebTracking>("Via WEB");
            web = await OpenWeb(viaWeb, "WebList", WebTracking.GetItems, "LSW000000003");
            Toolbar(web, "Remover Encomenda");
            // No dialog is answered for Remover Encomenda. The wait goes straight to Via WEB being
            // shown with the parcel gone from list 2, so no Forget is needed.
            await TestApp.Until(() => Shell.Current.CurrentPage is WebTracking && !AppSettings.EncomendaExists("LSW000000003", 2));
        }

        /// <summary>Types the text, presses search and gives the codes found once the search ends.</summary>
        private static async Task<List<string>> Search(SearchPage page, string text)
        {
            // Calling OnSearchButtonPressed runs the search as a keyboard submit would. The search
            // counts as over when no popup of any kind remains, and a null ItemsSource reads as no
            // results.
            var bar = page.FindByName<SearchBar>("stackSearch");
            bar.Text = text;
            bar.OnSearchButtonPressed();
            await TestApp.Until(() => !PopupNavigation.Instance.PopupStack.Any());
            return Codes((IEnumerable<TrackerViewObject>)page.FindByName<CollectionView>("SearchList").ItemsSource ?? new TrackerViewObject[0]);
        }

        [Fact]
        public async Task SearchFindsInTheThreeListsOpensAndDeletesChosenFromTheirOwnList()
        {
            // NextCodigo lets a search for lsn7 find this parcel by a code other than its own.
            await Saved(0, new TrackerViewObject { codigo = "LSS000000001", type = 4, NextCodigo = "LSN777" });
            await Saved(1, new TrackerViewObject { codigo = "LSS000000002", type = 4, nome = "Presente da Vovó" });
            await Saved(2, new TrackerViewObject { codigo = "LSS000000003", type = 15000 });
            // Lets the in-transit page's own load finish, then forces a reload so the new list-0
            // parcel is in it.
            await TestApp.Until(() => !RemoteItemsPage.loading);
            await RemoteItemsPage.ReloadItems(force: true, update: false);
            await ViaWeb();
            var finalizadas = TestApp.Tab<ItemsEntreguePage>("Finalizadas");
            // The search reloads Finalizadas only when the tab's own reload, started by showing it, has ended.
            await TestApp.Until(() => !(bool)typeof(ItemsEntreguePage).GetField("loading", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            Toolbar(finalizadas, "Pesquisar");
            await TestApp.Until(() => Shell.Current.CurrentPage is SearchPage);
            var page = (SearchPage)Shell.Current.CurrentPage;
            // Matching ignores case, since lss0 finds all three. Results come in list order 0, 2,
            // then 1.
            Assert.Equal(new[] { "LSS000000001", "LSS000000003", "LSS000000002" }, await Search(page, "lss0"));
            Assert.Equal(new[] { "LSS000000001" }, await Search(page, "lsn7"));
            // A parcel's name is searched as well as its code, so this finds only the named
            // Finalizadas parcel.
            Assert.Equal(new[] { "LSS000000002" }, await Search(page, "vovó"));
            // Only LS codes are compared, since other stored Via WEB parcels may match this text
            // too.
            Assert.Equal(new[] { "LSS000000003" }, (await Search(page, "(via web)")).Where(c => c.StartsWith("LS")));

            var list = page.FindByName<CollectionView>("SearchList");
            // Refills the results with all three parcels before one is selected from them.
            Assert.Equal(3, (await Search(page, "LSS0")).Count);
            list.SelectedItem = ((IEnumerable<TrackerViewObject>)list.ItemsSource).Single(i => i.codigo == "LSS000000002");
            await Details();

            Toolbar(page, "Remover");
            // Every result but LSS000000002 is chosen, so one deletion spans lists 0 and 2 and
            // each parcel leaves its own list.
            foreach (var o in ((IEnumerable<TrackerViewObject>)list.ItemsSource).Where(i => i.codigo != "LSS000000002").ToList())
                list.SelectedItems.Add(o);
            Toolbar(page, "Remover");
            await TestApp.Answer("Remover");
            // Done once the list is back in single selection and no popup remains.
            await TestApp.Until(() => list.SelectionMode == SelectionMode.Single && !PopupNavigation.Instance.PopupStack.Any());
            Assert.Equal(new[] { "LSS000000002" }, Codes((IEnumerable<TrackerViewObject>)list.ItemsSource));
            Assert.False(AppSettings.EncomendaExists("LSS000000001", 0) || AppSettings.EncomendaExists("LSS000000003", 2));
            Assert.True(AppSettings.EncomendaExists("LSS000000002", 1));
            await Shell.Current.Navigation.PopAsync(false);
            await Forget(1, "LSS000000002");
        }

        [Fact]
        public async Task SearchOfOneCharacterFindsNothingAndAnEmptyFieldClears()
        {
            await Saved(2, new TrackerViewObject { codigo = "LSO000000001", type = 15000 });
            // The search reloads Finalizadas through its page, which exists once its tab was shown.
            TestApp.Tab<ItemsEntreguePage>("Finalizadas");
            // From Via WEB the search toolbar item carries this longer label.
            Toolbar(await ViaWeb(), "Pesquisar nas encomendas");
            await TestApp.Until(() => Shell.Current.CurrentPage is SearchPage);
            var page = (SearchPage)Shell.Current.CurrentPage;
            Assert.Contains("LSO000000001", await Search(page, "LS"));
            // One character finds nothing even though the parcel would match it. Two characters
            // find it again.
            Assert.Empty(await Search(page, "L"));
            Assert.NotEmpty(await Search(page, "LS"));
            // Clearing the text, without pressing search, empties the results at once.
            page.FindByName<SearchBar>("stackSearch").Text = "";
            Assert.Empty(Codes((IEnumerable<TrackerViewObject>)page.FindByName<CollectionView>("SearchList").ItemsSource));
            await Shell.Current.Navigation.PopAsync(false);
            await Forget(2, "LSO000000001");
        }
    }
}
