/*
 * Search screen that matches the typed text against three in-memory parcel lists and shows the
 * hits in one CollectionView. A search first makes sure the delivered list and the web-tracking
 * list are loaded, then fills the shared result collection from the remote list, the web list and
 * the delivered list, in that order. Single selection opens an item; the trash toolbar item
 * switches the view to multiple selection so the chosen items can be deleted from storage and from
 * their source lists, after which the search runs again.
 */
using RennoTo.Helpers;
using RennoTo.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : BasePage
    {
        /// <summary>
        /// Each read of this property builds a new Command, which calls the search handler with
        /// null arguments; the handler ignores both.
        /// </summary>
        public ICommand SearchCommand => new Command(() =>
        {
            OnSearchBarButtonPressed(null, null);
        });
        /// <summary>
        /// The single collection bound as ItemsSource. Each search refills it in place, so the view
        /// follows its changes without being rebound.
        /// </summary>
        ObservableRangeCollection<TrackerViewObject> result = new ObservableRangeCollection<TrackerViewObject>();

        public SearchPage()
        {
            InitializeComponent();
            IconImageSource = IconFont.Search;

            if (emptyDataTemplate == null)
            {
                emptyDataTemplate = new DataTemplate(() =>
                {
                    // Two rows: a fixed 60-unit spacer, then an auto-height row that holds the
                    // label.
                    Grid grid = new Grid
                    {
                        RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) },
                            new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }
                        },
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(10)
                    };

                    Label lbl = new Label
                    {
                        Text = "Nenhum resultado a exibir.\nEfetue uma pesquisa.",
                        TextTransform = TextTransform.Uppercase,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = AppTheme.LookupColor("LightTextColor"),
                        FontSize = 15
                    };

                    // Column 0, row 1: the label sits under the spacer.
                    grid.Children.Add(lbl, 0, 1);

                    return grid;
                });
            }

            SearchList.SelectionMode = SelectionMode.Single;
        }

        DataTemplate emptyDataTemplate;
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only an empty result switches the view to the custom empty template; EmptyView is
            // set to an empty string alongside it.
            if (!result.Any())
            {
                SearchList.EmptyView = "";
                SearchList.EmptyViewTemplate = emptyDataTemplate;
            }
        }

        private async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only single-selection mode opens an item. In multiple mode taps only mark items for
            // deletion.
            if (e.CurrentSelection != null && e.CurrentSelection.Count == 1 && SearchList.SelectionMode == SelectionMode.Single)
            {
                TrackerViewObject obj = e.CurrentSelection[0] as TrackerViewObject;
                if (obj != null)
                {
                    // Items with a type below 15000 open the details page; any other type is
                    // pushed as a web page.
                    if (obj.type < 15000)
                    {
                        // The first argument is 0 when the code is already stored in list 0,
                        // otherwise 1.
                        new EncomendaDetailsPage(AppSettings.EncomendaExists(obj.codigo) ? 0 : 1, obj);
                    }
                    else
                    {
                        var page = new ViewWebPage(obj);
                        await Navigation.PushAsync(page, AppHelper.PushAnimate);
                    }
                    
                    // Clearing the selection lets the same item be tapped again and raise
                    // SelectionChanged.
                    SearchList.SelectedItems = null;
                }
            }
        }

        private void searchText(object sender, TextChangedEventArgs e)
        {
            // Emptying the search box clears the results; typing alone never starts a search.
            if (string.IsNullOrEmpty(stackSearch.Text))
            {
                result.Clear();
            }
        }

        private async void OnSearchBarButtonPressed(object sender, EventArgs args)
        {
            string texto = stackSearch.Text;
            //Keyboard search key

            if (!string.IsNullOrEmpty(texto) && texto.Length > 1)
            {
                try
                {
                    await Show("Pesquisando...");
                    
					HelperClass.SendEvent("SEARCH", "STRING", texto);
                    // The delivered list is reloaded when it is empty or its count differs from
                    // the stored total of list 1. For example, 8 items in memory against 9 stored
                    // forces a reload.
                    if (!ItemsEntreguePage.GetItems().Any() || ItemsEntreguePage.GetItems().Count != AppSettings.GetEncomendasTotal(1))
                    {
                        await ItemsEntreguePage.ReloadItems();
                    }
                    

                    // The web-tracking list is filled from stored list 2 only when it holds
                    // nothing, so later searches reuse it.
                    if (WebTracking.result == null || !WebTracking.result.Any())
                    {
                        WebTracking.result.ReplaceRange(await AppSettings.GetEncomendas(2));
                    }

                    SearchList.ItemsSource = result;

                    // Because && binds tighter than ||, an item matches when its NextCodigo is
                    // non-empty and contains the text, or when nome is non-empty and nome, codigo
                    // or type_name contains it. Matching ignores case, so "ab12" finds NextCodigo
                    // "XAB123". codigo and type_name are checked only for items that have a nome.
                    var temp = RemoteItemsPage.GetItems().Where(x => !string.IsNullOrEmpty(x.NextCodigo) && x.NextCodigo.Contains(texto, StringComparison.InvariantCultureIgnoreCase) || (!string.IsNullOrEmpty(x.nome) && (x.nome.Contains(texto, StringComparison.InvariantCultureIgnoreCase) || x.codigo.Contains(texto, StringComparison.InvariantCultureIgnoreCase) || x.type_name.Contains(texto, StringComparison.InvariantCultureIgnoreCase)))).ToList();
                    // ReplaceRange drops the previous search's results. The later sources are
                    // appended with AddRange, and an item found in more than one source appears
                    // more than once.
                    result.ReplaceRange(temp);

                    await HelperClass.Sleep(100);

                    var temp2 = WebTracking.result.Where(x => !string.IsNullOrEmpty(x.NextCodigo) && x.NextCodigo.Contains(texto, StringComparison.InvariantCultureIgnoreCase) || (!string.IsNullOrEmpty(x.nome) && (x.nome.Contains(texto, StringComparison.InvariantCultureIgnoreCase) || x.codigo.Contains(texto, StringComparison.InvariantCultureIgnoreCase) || x.type_name.Contains(texto, StringComparison.InvariantCultureIgnoreCase)))).ToList();
                    if (temp2.Any())
                    {
                        result.AddRange(temp2);
                    }

                    await HelperClass.Sleep(100);

                    var temp3 = ItemsEntreguePage.GetItems().Where(x => !string.IsNullOrEmpty(x.NextCodigo) && x.NextCodigo.Contains(texto, StringComparison.InvariantCultureIgnoreCase) || (!string.IsNullOrEmpty(x.nome) && (x.nome.Contains(texto, StringComparison.InvariantCultureIgnoreCase) || x.codigo.Contains(texto, StringComparison.InvariantCultureIgnoreCase) || x.type_name.Contains(texto, StringComparison.InvariantCultureIgnoreCase)))).ToList();
                    if (temp3.Any())
                    {
                        result.AddRange(temp3);
                    }

                    await HelperClass.Sleep(200);

                    // An empty result shows the empty template; otherwise the grid layout is
                    // chosen from the hit count.
                    if (!result.Any())
                    {
                        SearchList.EmptyView = "";
                        SearchList.EmptyViewTemplate = emptyDataTemplate;
                    }
                    else
                    {
                        SearchList.ItemsLayout = AppHelper.GetGridItemsLayout(result.Count);
                    }

                    await Hide();

                    // The interstitial ad is requested only after a search that did not throw.
                    AppHelper.ShowInterAd2();
                }
                catch (Exception ex)
                {
                    // On any failure the overlay is hidden and the results are cleared, so no
                    // partial list is left showing; only the message is logged.
                    await Hide();
                    result.Clear();
                    HelperClass.Log("Search Exception: " + ex.Message);
                }
            }
            else
            {
                result.Clear();
            }
        }

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            var selected = SearchList.SelectedItems;

            // Deletion needs multiple-selection mode and at least one checked item. Without a
            // selection, the else branch toggles the mode instead.
            if (selected != null && selected.Any() && SearchList.SelectionMode == SelectionMode.Multiple)
            {
                // The removal below runs when ShowDialog returns false. The message uses the
                // singular text for exactly one item and the count otherwise.
                if (!await AppHelper.ShowDialog(this, "Remover",
                        selected.Count() == 1 ? $"Você selecionou uma encomenda. Deseja removê-la agora?" : $"Você selecionou {selected.Count()} encomendas. Deseja removê-las agora?",
                        "Cancelar", "Remover"))
                {
                    // Each code is removed from its own list (0, 2, else 1) and from the list its
                    // tab shows, which the search below reads again.
                    for (int i = 0; i < selected.Count; i++)
                    {
                        var obj = selected[i] as TrackerViewObject;
                        var list = AppSettings.EncomendaExists(obj.codigo) ? 0 : AppSettings.EncomendaExists(obj.codigo, 2) ? 2 : 1;
                        await AppSettings.DelEncomenda(list, obj.codigo, true);
                        (list == 0 ? RemoteItemsPage.GetItems() : list == 2 ? WebTracking.result : ItemsEntreguePage.GetItems()).Remove(obj);
                    }

                    // The selection is cleared before the search reruns, so removed objects are no
                    // longer held as selected.
                    SearchList.SelectedItems = null;

                    await AppHelper.AskSaveOneDrive(2, this, true);

                    // The search is rerun with the current box text so the results reflect the
                    // removals.
                    OnSearchBarButtonPressed(sender, null);
                }

                // Whether or not the removal was confirmed, a toolbar sender gets its normal trash
                // icon back and the view returns to single selection.
                if (sender is ToolbarItem item)
                {
                    item.IconImageSource = IconFont.Trash;
                    SearchList.SelectedItems = null;
                    SearchList.SelectionMode = SelectionMode.Single;
                }

                await Hide();

                // The tab badges are recalculated from the stored totals of lists 0 and 1.
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(RemoteItemsPage.remoteItemsPage, AppSettings.GetEncomendasTotal(0).ToString());
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(ItemsEntreguePage.itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());
            }
            else if (result.Any())
            {
                if (sender is ToolbarItem item)
                {
                    // With no selection, the first tap enters multiple mode and shows the hint for
                    // two seconds; a second tap with nothing selected returns to single mode.
                    if (SearchList.SelectionMode == SelectionMode.Single)
                    {
                        item.IconImageSource = IconFont.TrashAlt;
                        SearchList.SelectionMode = SelectionMode.Multiple;

                        await AppHelper.ShowSnackBar(this, "Selecione os itens e toque novamente em remover", IconFont.Trash, null, null, 0, 2000);
                    }
                    else
                    {
                        item.IconImageSource = IconFont.Trash;
                        SearchList.SelectedItems = null;
                        SearchList.SelectionMode = SelectionMode.Single;
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clearing any leftover selection means an item opened before navigating away can be
            // opened again.
            if (SearchList.SelectedItem != null)
            {
                SearchList.SelectedItem = null;
            }

            if (AppHelper.IsTrial)
            {
                // The banner is added only when the container is empty, so repeated appearances do
                // not stack ads.
                if (adMob != null && adMob.Children != null && adMob.Children.Count == 0)
                {
                    adMob.IsVisible = true;
                    adMob.Children.Add(new AdControlView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX"));
                }
            }
            else
            {
                adMob.IsVisible = false;
            }

            HelperClass.SendView("SearchPage");
        }

        /// <summary>
        /// The overlay is hidden before the page leaves, and the banner container is passed to
        /// DestroyAdMob.
        /// </summary>
        protected override async void OnDisappearing()
        {
            await Hide();
            base.OnDisappearing();

            HelperClass.DestroyAdMob(adMob);
        }

        private void Handle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is Label lbl)
            {
                // A label is shown only while its text is non-empty.
                lbl.IsVisible = !string.IsNullOrEmpty(lbl.Text);
            }
        }
    }
}
