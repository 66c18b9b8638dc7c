/*
 * Lists the stored entries of category 1 in a collection view with pull-to-refresh, deletion,
 * archiving and tap-to-open navigation, and keeps the tab badge equal to the stored total for that
 * category. The static field itemsEntreguePage holds the most recently constructed page, and the
 * static members ReloadItems, GetItems and SetListViewLoading act on that instance, so a page must
 * be constructed before they run. The static loading flag is shared by refresh and reload so that
 * two loads do not overlap. OnAppearing reloads when the shown count differs from the stored
 * total, and ReloadItems detaches the collection handler during a load and reattaches it
 * afterwards.
 */
#pragma warning disable CS0436 // Type conflicts with imported type
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Share;
using Plugin.Share.Abstractions;
using RennoTo.Helpers;
using RennoTo.Models;
using RennoTo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsEntreguePage : BasePage
    {
        /// <summary>
        /// Shared by every instance; set to true for the duration of a load and reset to false when
        /// the load finishes or throws.
        /// </summary>
        private static bool loading = false;

        /// <summary>
        /// Replaced by each new constructor call; only GetItems checks it for null before use.
        /// </summary>
        internal static ItemsEntreguePage itemsEntreguePage;

        internal EntreguesViewModel entreguesViewModel;

        /// <summary>
        /// Built by the first constructor and reused by later instances; assigned as
        /// EmptyViewTemplate whenever the list has nothing to show.
        /// </summary>
        private static DataTemplate emptyDataTemplate = null;

        /// <summary>
        /// The getter creates a new command on each read; the item code and category 1 are handed
        /// to AppHelper together with the bound list.
        /// </summary>
        public ICommand DeleteCommand => new Xamarin.Forms.Command<string>(async (string codigo) =>
        {
            await AppHelper.DeleteItem(entreguesViewModel.Items, codigo, 1, this);
        });

        public ICommand ArchiveCommand => new Xamarin.Forms.Command<string>(async (string codigo) =>
        {
            await AppHelper.ArchiveItem(entreguesViewModel.Items, codigo, 1, this);
        });

        /// <summary>
        /// Skipped while a load is running; the handler is detached during the await so that
        /// refresh events raised by the reload itself do not start a second one.
        /// </summary>
        private async void Handle_Refreshing(object sender, EventArgs e)
        {
            if (!loading)
            {
                refreshView.Refreshing -= Handle_Refreshing;
                await ReloadItems();
                refreshView.Refreshing += Handle_Refreshing;
            }
        }

        /// <summary>
        /// The column layout is recomputed from the stored total on every size change and is
        /// applied through the static instance, not through this.
        /// </summary>
        void PageSizeChanged(object sender, System.EventArgs e)
        {
            itemsEntreguePage.ItemsListView.ItemsLayout = AppHelper.GetGridItemsLayout(AppSettings.GetEncomendasTotal(1));
        }

        /// <summary>
        /// Every change refreshes the badge; the empty template is only set here when the list
        /// becomes empty and is never cleared.
        /// </summary>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Plugin.Badge.Abstractions.TabBadge.SetBadgeText(itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());

            if (GetItems().Any() != true)
                itemsEntreguePage.ItemsListView.EmptyViewTemplate = emptyDataTemplate;
        }

        /// <summary>
        /// Being async void, callers do not wait for it; each call takes effect 90 ms later, so in
        /// ReloadItems the spinner turns off 90 ms after the load completes.
        /// </summary>
        public static async void SetListViewLoading(bool loading)
        {
            await HelperClass.Sleep(90);
            itemsEntreguePage.refreshView.IsRefreshing = loading;
        }

        /// <summary>
        /// Returns a fresh, unconnected empty collection when the page or its view model is
        /// missing, so callers can call Any() without a null check.
        /// </summary>
        public static ObservableRangeCollection<TrackerViewObject> GetItems()
        {
            if (itemsEntreguePage != null &&
                itemsEntreguePage.entreguesViewModel != null &&
                itemsEntreguePage.entreguesViewModel.Items != null)
            {
                return itemsEntreguePage.entreguesViewModel.Items;
            }
            else return new ObservableRangeCollection<TrackerViewObject>();
        }

        private async void Search_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SearchPage(), AppHelper.PushAnimate);
        }

        public static async Task ReloadItems()
        {
            try
            {
                // The collection handler is removed during the load so that bulk changes do not
                // update the badge and empty template once per item; it is re-attached below on
                // every path, even when loading was already true.
                itemsEntreguePage.entreguesViewModel.Items.CollectionChanged -= itemsEntreguePage.Items_CollectionChanged;
                if (!loading)
                {
                    loading = true;
                    Plugin.Badge.Abstractions.TabBadge.SetBadgeText(itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());

                    // With a stored total of 0 no load happens; the empty view is set instead so
                    // the template with the message is shown.
                    if (AppSettings.GetEncomendasTotal(1) > 0)
                    {
                        SetListViewLoading(true);
                        // ItemsSource is bound before the load so the view fills in as LoadItems
                        // adds entries.
                        itemsEntreguePage.ItemsListView.ItemsSource = itemsEntreguePage.entreguesViewModel.Items;
                        await HelperClass.Sleep(150);

                        await itemsEntreguePage.entreguesViewModel.LoadItems(true);

                        SetListViewLoading(false);
                    }
                    else
                    {
                        itemsEntreguePage.ItemsListView.EmptyView = "";
                        itemsEntreguePage.ItemsListView.EmptyViewTemplate = emptyDataTemplate;
                    }
                    loading = false;
                }
                itemsEntreguePage.entreguesViewModel.Items.CollectionChanged += itemsEntreguePage.Items_CollectionChanged;
                // Runs even when a load was already in progress, so every call scrolls back to the
                // top.
                itemsEntreguePage.ItemsListView.ScrollTo(0);
            }
            catch (Exception e)
            {
                // Resets the flag and spinner so that a later refresh can run; removing and then
                // adding the handler leaves exactly one subscription whether or not the try block
                // had reattached it.
                HelperClass.Log("ReloadItems Finalizadas Exception: " + e.Message);
                loading = false;
                SetListViewLoading(false);
                itemsEntreguePage.entreguesViewModel.Items.CollectionChanged -= itemsEntreguePage.Items_CollectionChanged;
                itemsEntreguePage.entreguesViewModel.Items.CollectionChanged += itemsEntreguePage.Items_CollectionChanged;
            }
        }

        public ItemsEntreguePage()
        {
            InitializeComponent();
            SizeChanged += PageSizeChanged;
            Title = "Finalizadas";

            // The same view model is both the binding context and the field the static members
            // read.
            BindingContext = entreguesViewModel = new EntreguesViewModel();

            if (emptyDataTemplate == null)
            {
                emptyDataTemplate = new DataTemplate(() =>
                {
                    var top = new Grid();
                    // A 60-unit fixed first row acts as spacing; the label goes into the second,
                    // auto-sized row.
                    top.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                    top.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                    top.HorizontalOptions = LayoutOptions.Center;
                    top.VerticalOptions = LayoutOptions.Center;
                    top.Margin = new Thickness(10, 10, 10, 10);

                    var label = new Label { Text = "NENHUMA ENCOMENDA FINALIZADA", HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, TextColor = AppTheme.LookupColor("LightTextColor"), FontSize = 15 };
                    top.Children.Add(label, 0, 1);

                    return top;
                });
            }

            refreshView.Refreshing += Handle_Refreshing;
            // Assigned before the collection handler is attached, because that handler and the
            // static members reach the page through this field.
            itemsEntreguePage = this;

            if (itemsEntreguePage.entreguesViewModel.Items != null)
            {
                itemsEntreguePage.entreguesViewModel.Items.CollectionChanged += Items_CollectionChanged;
            }
            Plugin.Badge.Abstractions.TabBadge.SetBadgeText(this, AppSettings.GetEncomendasTotal(1).ToString());
        }

        /// <summary>
        /// The first tap enters delete mode with multiple selection; a later tap with a selection
        /// while in delete mode asks for confirmation and then removes the selected entries.
        /// </summary>
        private async void Delete_Clicked(object sender, EventArgs e)
        {
            var items = ItemsListView.SelectedItems?.Cast<TrackerViewObject>().ToList();

            if (items != null && items.Any() && entreguesViewModel.Deleting)
            {
                // The removal branch runs only when ShowDialog returns false.
                if (!await AppHelper.ShowDialog(this, "Remover",
                    items.Count() == 1 ? "Você selecionou uma encomenda. Deseja removê-la agora?" : "Você selecionou " + items.Count().ToString() + " encomendas. Deseja removê-las agora?", "Cancelar", "Remover"))
                {
                    // Both handlers are detached so that the removals below neither update the
                    // badge per item nor trigger navigation.
                    itemsEntreguePage.entreguesViewModel.Items.CollectionChanged -= Items_CollectionChanged;
                    ItemsListView.SelectionChanged -= OnCollectionViewSelectionChanged;

                    for (int i = 0; i < items.Count; i++)
                    {
                        var item = items[i];
                        await AppSettings.DelEncomenda(1, item.codigo, true);
                        // A single entry is removed from the list right away. With several entries
                        // they are removed after the loop in one Reset. For example, with 10 shown
                        // and 3 selected, finalCount is 7, and any other resulting count forces a
                        // full reload.
                        if (items.Count == 1)
                            entreguesViewModel.Items.Remove(item);
                    }
                    await AppHelper.AskSaveOneDrive(1, this, true);
                    itemsEntreguePage.entreguesViewModel.Items.CollectionChanged += Items_CollectionChanged;
                    ItemsListView.SelectionChanged += OnCollectionViewSelectionChanged;
                    if (items.Count > 1)
                    {
                        var finalCount = entreguesViewModel.Items.Count - items.Count;
                        entreguesViewModel.Items.RemoveRange(items, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
                        if (entreguesViewModel.Items.Count != finalCount)
                            await ReloadItems();
                    }
                }
                // Runs whether or not removal was confirmed: delete mode ends and, for a toolbar
                // sender, the icon and single selection are restored.
                entreguesViewModel.Deleting = false;
                var toolbarItem = sender as ToolbarItem;
                if (toolbarItem != null)
                {
                    toolbarItem.IconImageSource = IconFont.Trash;
                    ItemsListView.SelectedItems = null;
                    ItemsListView.SelectionMode = SelectionMode.Single;
                }

                await Hide();
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());
            }
            else
            {
                // Deleting flips even when the list is empty, but the icon and selection mode
                // change only when there are items.
                entreguesViewModel.Deleting = !entreguesViewModel.Deleting;
                if (GetItems().Any())
                {
                    var toolbarItem = sender as ToolbarItem;
                    if (toolbarItem != null)
                    {
                        if (entreguesViewModel.Deleting)
                        {
                            toolbarItem.IconImageSource = IconFont.TrashAlt;
                            ItemsListView.SelectionMode = SelectionMode.Multiple;
                            await AppHelper.ShowSnackBar(this, "Selecione os itens e toque novamente em remover", IconFont.Trash, null, null, 0, 2000);
                        }
                        else
                        {
                            toolbarItem.IconImageSource = IconFont.Trash;
                            ItemsListView.SelectedItems = null;
                            ItemsListView.SelectionMode = SelectionMode.Single;
                        }
                    }
                }
            }
        }

        async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Acts only on a single selection outside delete mode, so the multi-select used
                // for deleting never navigates.
                if (entreguesViewModel.Deleting == false && e.CurrentSelection != null && e.CurrentSelection.Count == 1 && ItemsListView.SelectionMode == SelectionMode.Single)
                {
                    var Carga = e.CurrentSelection[0] as TrackerViewObject;

                    if (Carga != null)
                    {
                        // Entries with type below 15000 get an EncomendaDetailsPage that is only
                        // constructed here and not pushed; other entries are pushed as a
                        // ViewWebPage.
                        if (Carga.type < 15000)
                        {
                            new EncomendaDetailsPage(1, Carga);
                        }
                        else
                        {
                            var tempWebView = new ViewWebPage(Carga);
                            await Navigation.PushAsync(tempWebView, AppHelper.PushAnimate);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("OnCollectionViewSelectionChanged: " + ex.Message + " - " + ex.StackTrace);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The ad view is torn down on each disappearance; OnAppearing adds a new one when the
            // container is empty.
            HelperClass.DestroyAdMob(adMob, false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Shell.SetTabBarIsVisible(this, true);
            ItemsListView.ItemsSource = entreguesViewModel.Items;

            if (ItemsListView.SelectedItem != null)
            {
                // Clearing the selection lets the same entry be tapped again after returning,
                // since reselecting an already selected item in single mode raises no change.
                ItemsListView.SelectedItem = null;
            }

            if (BindingContext == null)
                BindingContext = entreguesViewModel = new EntreguesViewModel();

            if (AppHelper.IsTrial)
            {
                // An ad is added only to an empty container, so repeated appearances do not stack
                // ads.
                if (adMob != null && adMob.Children != null && !adMob.Children.Any())
                {
                    adMob.IsVisible = true;
                    adMob.Children.Add(new AdControlView("ca-app-pub-0000000000000000/0000000000"));
                }
            }
            else
            {
                adMob.IsVisible = false;
            }

            if (entreguesViewModel != null && entreguesViewModel.Items != null)
            {
                // A reload happens when the list is empty or its count differs from the stored
                // total. For example, 5 shown against 6 stored triggers it, and an empty list with
                // a total of 0 reloads into the empty-view branch.
                if (entreguesViewModel.Items.Any() != true ||
                    entreguesViewModel.Items.Count != AppSettings.GetEncomendasTotal(1))
                {
                    await ReloadItems();
                }
            }

            HelperClass.SendView(nameof(ItemsEntreguePage));
        }
    }
}
