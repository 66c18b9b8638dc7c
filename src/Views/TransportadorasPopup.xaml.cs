/*
 * Shows a popup listing carriers and opens the page for adding a tracking entry with the one the
 * user picks. On first appearance it reads the menu from App.PL.GetAddMenu, forces a remote plugin
 * update when fewer than 9 entries come back, and stores the result in the shared list that both
 * the grid and the search filter read. When tipo is 1 only ids of 15000 and up are kept, sorted by
 * name. Selecting an entry builds a page from the local plugin or, failing that, the remote one,
 * closes the popup and pushes the page on the host page's navigation. Trial users get an ad view,
 * which is destroyed when the popup disappears.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using RennoTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPopup : PopUpBase
    {
        /// <summary>
        /// Backing list for the carrier grid, which the search filter reads; it is null until the
        /// first load fills it.
        /// </summary>
        ObservableCollection<SearchReply> list;

        /// <summary>
        /// Host page: it shows and hides the progress message during updates and is the navigation
        /// target after selection, since the popup itself is popped first.
        /// </summary>
        BasePage page;

        /// <summary>
        /// With tipo 1 the constructor hides the search bar, but OnAppearing later sets its
        /// visibility from the list size, so with more than 12 carriers the bar shows again.
        /// </summary>
        int tipo;
        public MyPopup(BasePage page, int tipo = 0)
        {
            InitializeComponent();
            this.page = page;
            this.tipo = tipo;

            if(tipo == 1)
            {
                searchBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Closes the popup; any error from popping is ignored.
        /// </summary>
        private async void Handle_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopPopupAsync();
            }
            catch { }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Loads only once: ItemsSource stays non-null after the first load or a search, so
                // later appearances skip this block, while an exception before the assignment
                // below leaves it null and the next appearance retries.
                if (listView.ItemsSource == null)
                {
                    var items = App.PL.GetAddMenu();

                    // A short menu triggers a forced update: with 8 entries it refreshes, with 9
                    // or more it does not.
                    if (items == null || !items.Any() || items.Count < 9)
                    {
                        HelperClass.Log("*** Force Get Remote Plugins");

                        await page.Show("Atualizando Transportadoras");
                        await App.PL.UpdateRemotePlugins(15, true);
                        await page.Hide();

                        items = App.PL.GetAddMenu();
                    }

                    if (tipo == 1)
                    {
                        list = new ObservableCollection<SearchReply>();

                        // Keeps ids from 15000 up, so 15001 stays and 14999 is dropped, then
                        // orders by Nome.
                        foreach (var item in items.Where(p => p.Id >= 15000).OrderBy(n => n.Nome))
                            list.Add(item);

                        // The list was just created, so only the empty check matters here; an
                        // empty filter result triggers a second forced update and the filter runs
                        // again on the new menu.
                        if(list == null || !list.Any())
                        {

                            HelperClass.Log("*** Force Get Remote Plugins");

                            await page.Show("Atualizando Transportadoras");
                            await App.PL.UpdateRemotePlugins(15, true);
                            await page.Hide();

                            items = App.PL.GetAddMenu();

                            foreach (var item in items.Where(p => p.Id >= 15000).OrderBy(n => n.Nome))
                                list.Add(item);
                        }
                    }
                    else
                    {
                        // Other types take every menu entry in the order GetAddMenu returns.
                        list = new ObservableCollection<SearchReply>();
                        foreach (var item in items)
                            list.Add(item);
                    }


                    // The grid shows the full list, and the search handler filters this same
                    // collection.
                    listView.ItemsSource = list;

                    // An empty list leaves the grid empty and only informs the user.
                    if (list == null || !list.Any())
                    {
                        await AppHelper.ShowDialog(this, "Falha", "Não conseguimos atualizar a lista de transportadoras pela Internet.\n\n" +
                            "Uma lista básica de transportadoras está disponível para uso.\n\n" +
                            "Verifique sua conexão à Internet, ou tente reiniciar o dispositivo.", "OK", null);
                    }
                    else
                    {
                        // The search bar appears only for long lists: 13 carriers show it, 12 hide
                        // it.
                        searchBar.IsVisible = list.Count > 12;
                    }
                }

                if (AppHelper.IsTrial)
                {
                    // The ad view is added only while the container has no children, so repeated
                    // appearances do not stack ads.
                    if (adMob != null && adMob.Children != null && !adMob.Children.Any())
                    {
                        adMob.IsVisible = true;
                        adMob.Children.Add(new AdControlView("ca-app-pub-0000000000000000/0000000000"));
                    }
                }
                else if (adMob != null)
                    adMob.IsVisible = false;

                HelperClass.SendView("LISTA DE TRANSPORTADORAS");

            }
            catch { }

        }

        /// <summary>
        /// Filters the grid on each text change by replacing ItemsSource with a filtered sequence
        /// over list.
        /// </summary>
        private void searchText(object sender, TextChangedEventArgs e)
        {
            string texto = stackSearch.Text;

            if (string.IsNullOrEmpty(texto) || texto.Length < 1)
            {
                // Empty text restores the full list.
                listView.ItemsSource = list;
                Focus();
            }
            else
            {
                // Three matches allow for typed or stored spaces: "sedex 10" and "sedex10" both
                // match a carrier named "Sedex 10". Until the first load fills the list there is
                // nothing to filter.
                listView.ItemsSource = list?.Where(p => (p.Nome.Contains(texto, StringComparison.OrdinalIgnoreCase)
                    || p.Nome.Replace(" ", "").Contains(texto, StringComparison.OrdinalIgnoreCase)
                    || p.Nome.Contains(texto.Replace(" ", ""), StringComparison.OrdinalIgnoreCase)));
            }
        }

        private void OnSearchBarButtonPressed(object sender, EventArgs args)
        {
            // Pressing the search button only moves focus.
            Focus();
        }

        private async void Handle_ItemSelected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the selection below raises this event again with an empty selection,
                // which this check ignores.
                if (e.CurrentSelection.Any())
                {
                    var selectedItem = e.CurrentSelection[0];
                    if (selectedItem is SearchReply item)
                    {
                        try
                        {
                            HelperClass.Log($"Transportadora Select: {item.Nome} -> {item.IsLocal}");

                            // Resetting the selection lets the same carrier be picked again later.
                            listView.SelectedItem = null;

                            // The notice shows while the setting is true, its default; declining
                            // returns without navigating and leaves the flag set, so the notice
                            // returns next time, while agreeing clears it.
                            if (AppSettings.get("RastreiosV13", true))
                            {
                                if (!await AppHelper.ShowDialog(this, "Informações", "Caso tenha algum problema ou dúvida sobre o uso do App ou sobre o rastreio em alguma das diversas transportadoras, use a opção \"Reportar problemas\" disponível no menu lateral e informe em detalhes o que está ocorrendo, juntamente com os dados de rastreio.\n\n" +
                                    "Estamos sempre aprimorando as opções de rastreio e transportadoras do App, mas todas elas dependem exclusivamente de sites e serviços externos que podem apresentar falhas ou instabilidades, por isso, tente sempre conversar conosco pelo menu Reportar antes de fazer uma avaliação negativa do App na Loja sem ao menos buscar ajuda.\n\n" +
                                    "Estamos à disposição!\n\nObrigado pela compreensão!", "Concordo", "Não concordo"))
                                    return;

                                AppSettings.set("RastreiosV13", false);
                            }

                            Xamarin.Forms.Page np = null;
                            bool viaWeb = false;

                            // Local plugins are tried first; NewAddPage is built when the plugin
                            // has no page of its own or its page's type name contains NewAddPage,
                            // otherwise the plugin's own page instance is reused and retitled.
                            if (item.IsLocal)
                            {
                                var plugin = App.PL.GetLocalPlugin(item.Id);

                                if (plugin != null && plugin.Enabled && item.Id == plugin.Id)
                                {
                                    if (plugin.UPage == null || (plugin.UPage != null && plugin.UPage.ToString().Contains("NewAddPage")))
                                    {
                                        np = new NewAddPage(
                                            plugin.Id,
                                            plugin.Ask, plugin.Ask2, plugin.Ask3, plugin.Info,
                                            plugin.AskFormat, plugin.Ask2Format, plugin.Ask3Format)
                                        {
                                            Title = plugin.Name
                                        };
                                    }
                                    else if (plugin.UPage != null)
                                    {
                                        np = plugin.UPage;
                                        np.Title = plugin.Name;
                                    }
                                }

                                // Plugins with ids of 15000 or more are marked for the page switch
                                // done before pushing.
                                if (np != null)
                                    viaWeb = plugin.Id >= 15000;
                            }

                            // Falls back to the remote plugin when the entry is not local or the
                            // local plugin gave no page.
                            if (np == null)
                            {
                                var plugin = App.PL.GetRemotePlugin(item.Id, false);

                                if (plugin != null && plugin.Enabled && plugin.Id == item.Id)
                                {
                                    // When the entry carries a cookie, the second prompt and its
                                    // format are blanked and the cookie and tracker are handed to
                                    // the page.
                                    np = new NewAddPage(
                                        plugin.Id,
                                        plugin.Ask,
                                        item.Cookie == null ? plugin.Ask2 : "",
                                        plugin.Ask3, plugin.Info, plugin.AskFormat, item.Cookie == null ? plugin.Ask2Format : "", plugin.Ask3Format, null, item.Cookie, item.Tracker)
                                    {
                                        Title = item.Nome
                                    };
                                }

                                if (np != null)
                                    viaWeb = plugin.Id >= 15000;
                            }


                            try
                            {
                                // The popup is closed before any push, and a failure to close is
                                // ignored so navigation still proceeds.
                                await Navigation.PopPopupAsync(AppHelper.PushAnimate);
                            }
                            catch { }

                            if (np != null)
                            {
                                // ChangePage(1) runs before the push for entries marked above.
                                if (viaWeb)
                                    AppHelper.ChangePage(1);

                                await page.Navigation.PushAsync(np, AppHelper.PushAnimate);
                            }
                            else
                            {
                                // Without a page, only the carrier matching MERCADOENVIOS does
                                // anything, switching to page 4 when the static remoteItemsPage
                                // exists; any other entry just closes the popup.
                                if(item.Id == Constants.MERCADOENVIOS && RemoteItemsPage.remoteItemsPage != null)
                                    AppHelper.ChangePage(4);
                            }

                        }
                        catch
                        {

                        }

                    }
                }
            }
            catch { }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The pop is started without awaiting it, so the method returns at once.
                Navigation.PopPopupAsync(AppHelper.PushAnimate);
            }
            catch { }
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The ad view added in OnAppearing is handed to HelperClass.DestroyAdMob when the
            // popup leaves the screen.
            HelperClass.DestroyAdMob(adMob, true);
        }
    }
}
