/*
 * Shows the web-tracked orders (list 2 in AppSettings) in a CollectionView and keeps the page's
 * tab badge equal to the stored total for that list. The static webTracking field points at the
 * most recently built page, so GetItems can hand out the collection bound there, and the static
 * result collection is replaced on every Reload. OnAppearing triggers Reload when the shown items
 * fall out of step with storage. The delete toolbar button switches the list between single
 * selection, where a tap opens an item in a web page, and multiple selection, where a second press
 * removes the chosen items.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Badge.Abstractions;
using RennoTo.Helpers;
using RennoTo.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace RennoTo.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WebTracking : BasePage
{
    /// <summary>
    /// The constructor subscribes to this instance, and Reload subscribes to each new collection
    /// it assigns.
    /// </summary>
    public static ObservableRangeCollection<TrackerViewObject> result = new ObservableRangeCollection<TrackerViewObject>();
    /// <summary>
    /// Set by the constructor, so it always refers to the last page created; GetItems depends on
    /// it.
    /// </summary>
    public static WebTracking webTracking;
    /// <summary>
    /// Built the first time Reload finds no stored items and reused after that; until then
    /// Items_CollectionChanged sets a null template.
    /// </summary>
    DataTemplate emptyDataTemplate;

    /// <summary>
    /// Never returns null: when there is no page, the bound source is some other type, or reading
    /// it throws, callers get a new empty collection.
    /// </summary>
    public static ObservableRangeCollection<TrackerViewObject> GetItems()
    {
        try
        {
            if(webTracking != null)
            {
                var source = webTracking.WebList.ItemsSource as ObservableRangeCollection<TrackerViewObject>;
                if (source != null)
                {
                    return source;
                }
            }
        }
        catch
        {

        }
        return new ObservableRangeCollection<TrackerViewObject>();
    }

    /// <summary>
    /// List 2 is the web-tracked set. The total is read again for the layout and the badge, so
    /// the badge shows the stored count even when loading fails.
    /// </summary>
    public async Task Reload()
    {
        try
        {
            // The stored total picks the branch, e.g. a total of 3 sizes the grid layout from 3
            // and loads the items, while 0 shows the empty template.
            if (AppSettings.GetEncomendasTotal(2) > 0)
            {
                WebList.ItemsLayout = AppHelper.GetGridItemsLayout(AppSettings.GetEncomendasTotal(2));
                result = new ObservableRangeCollection<TrackerViewObject>();
                // The handler is attached before ReplaceRange so the change raised while filling
                // already updates the badge.
                result.CollectionChanged += Items_CollectionChanged;
                result.ReplaceRange(await AppSettings.GetEncomendas(2));
                // Bound only after filling, so the view receives the loaded collection in a single
                // assignment.
                WebList.ItemsSource = result;
            }
            else
            {
                if(emptyDataTemplate == null)
                {
                    emptyDataTemplate = new DataTemplate(() =>
                    {
                        var grid = new Grid()
                        {
                            RowDefinitions =
                            {
                                new RowDefinition{ Height = new GridLength(60)},
                                new RowDefinition{ Height = new GridLength(0, GridUnitType.Auto)},
                                new RowDefinition{ Height = new GridLength(0, GridUnitType.Auto)}
                            },
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(10, 10, 10, 10),
                            RowSpacing = 10
                        };
                        var label = new Label
                        {
                            Text = "NENHUMA ENCOMENDA WEB.",
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontAttributes = FontAttributes.Bold,
                            VerticalTextAlignment = TextAlignment.Center,
                            TextColor = AppTheme.LookupColor("LightTextColor"),
                            FontSize = 15
                        };
                        var imageBtn = new ImageButton
                        {
                            Source = IconFont.PlusCircle,
                            BackgroundColor = Color.Transparent,
                            HeightRequest = 46,
                            WidthRequest = 46
                        };
                        imageBtn.Clicked += Add_Clicked;
                        // Row 0 stays an empty 60-unit spacer; the text goes in row 1 and the add
                        // button in row 2.
                        grid.Children.Add(label, 0, 1);
                        grid.Children.Add(imageBtn, 0, 2);
                        return grid;
                    });
                }
                // An empty collection is still bound, so ItemsSource is not null and later changes
                // raise Items_CollectionChanged.
                result = new ObservableRangeCollection<TrackerViewObject>();
                result.CollectionChanged += Items_CollectionChanged;
                WebList.ItemsSource = result;
                WebList.EmptyView = "";
                WebList.EmptyViewTemplate = emptyDataTemplate;
            }
            TabBadge.SetBadgeText(this, AppSettings.GetEncomendasTotal(2).ToString());
        }
        catch (Exception e)
        {
            HelperClass.Log("Reload WebTracking Exception: " + e.Message);
        }
    }

    public WebTracking()
    {
        InitializeComponent();
        webTracking = this;
        Title = "Via WEB";
        // This handler is attached to the collection that exists at construction; Reload attaches
        // it again to each new one.
        result.CollectionChanged += Items_CollectionChanged;
        WebList.SelectionMode = SelectionMode.Single;
    }

    private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // When the list empties, the empty template is restored and the badge is left as it was.
        if (!result.Any())
        {
            WebList.EmptyView = "";
            WebList.EmptyViewTemplate = emptyDataTemplate;
            return;
        }
        TabBadge.SetBadgeText(this, AppSettings.GetEncomendasTotal(2).ToString());
    }

    private async void Add_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushPopupAsync(new MyPopup(this, 1));
    }

    private async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only acts in single-selection mode; in multiple mode taps just build up the set that
        // Delete_Clicked removes.
        if (e.CurrentSelection != null && e.CurrentSelection.Count == 1 && WebList.SelectionMode == SelectionMode.Single)
        {
            var current = e.CurrentSelection[0];
            if (current is TrackerViewObject item)
            {
                // Items without a url are first passed to CheckEncomendas.Atualiza before the web
                // page opens.
                if (string.IsNullOrEmpty(item.url))
                {
                    await new CheckEncomendas(App.PL).Atualiza(item, false);
                }
                var webview = new ViewWebPage(item);
                await Navigation.PushAsync(webview, AppHelper.PushAnimate);
                // Clearing the selection lets the same item be tapped again after coming back,
                // since reselecting a selected item raises no change.
                WebList.SelectedItems = null;
            }
        }
    }

    private async void Search_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new SearchPage(), AppHelper.PushAnimate);
    }

    private async void Delete_Clicked(object sender, EventArgs e)
    {
        // Order of presses: with items and nothing selected, the first press enters multiple mode;
        // a second press with a selection asks for confirmation, while one with none goes back to
        // single mode.
        var items = WebList.SelectedItems;
        if (items != null && items.Any() && WebList.SelectionMode == SelectionMode.Multiple)
        {
            if (!await AppHelper.ShowDialog(this, "Remover", items.Count() == 1 ? "Você selecionou uma encomenda. Deseja removê-la agora?" : "Você selecionou " + items.Count() + " encomendas. Deseja removê-las agora?", "Cancelar", "Remover"))
            {
                // Each selected item is removed from list 2 by its codigo, then the selection is
                // cleared, saving is offered and the list is reloaded.
                for (var i = 0; i < items.Count; i++)
                {
                    TrackerViewObject item = items[i] as TrackerViewObject;
                    await AppSettings.DelEncomenda(2, item.codigo, true);
                }
                WebList.SelectedItems = null;
                await AppHelper.AskSaveOneDrive(2, this, true);
                Reload();
            }
            // Whatever the dialog answer, the trash icon and single selection are restored.
            if (sender is ToolbarItem item2)
            {
                item2.IconImageSource = IconFont.Trash;
                WebList.SelectedItems = null;
                WebList.SelectionMode = SelectionMode.Single;
            }
            await Hide();
            // The badge is read from storage again so it shows the total left after removal.
            TabBadge.SetBadgeText(this, AppSettings.GetEncomendasTotal(2).ToString());
        }
        else if (result.Any())
        {
            if (sender is ToolbarItem item2)
            {
                if (WebList.SelectionMode == SelectionMode.Single)
                {
                    item2.IconImageSource = IconFont.TrashAlt;
                    WebList.SelectionMode = SelectionMode.Multiple;
                    await AppHelper.ShowSnackBar(this, "Selecione os itens e toque novamente em remover", IconFont.Trash);
                }
                else
                {
                    item2.IconImageSource = IconFont.Trash;
                    WebList.SelectedItems = null;
                    WebList.SelectionMode = SelectionMode.Single;
                }
            }
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        Shell.SetTabBarIsVisible(this, true);
        // Clears any selection left from the last opened item.
        if (WebList.SelectedItem != null)
        {
            WebList.SelectedItem = null;
        }
        // In trial mode an ad view is added once to an empty container; if the container already
        // holds one, it is reloaded instead.
        if (AppHelper.IsTrial)
        {
            if (adMob != null && adMob.Children != null && !adMob.Children.Any())
            {
                adMob.IsVisible = true;
                adMob.Children.Add(new AdControlView("ca-app-pub-0000000000000000/0000000000"));
            }
            else
            {
                HelperClass.ReloadAdMob(adMob);
            }
        }
        else
        {
            adMob.IsVisible = false;
        }
        // Reloads when nothing is shown, no source is bound, or the counts differ, e.g. a stored
        // total of 5 with 4 items shown.
        if (result == null || !result.Any() || AppSettings.GetEncomendasTotal(2) != result.Count || WebList.ItemsSource == null)
        {
            await Reload();
        }
        HelperClass.SendView("WebTracking");
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // The ad is destroyed on leaving; OnAppearing adds or reloads it again on return.
        HelperClass.DestroyAdMob(adMob, false);
    }

    private void Handle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is Label label)
        {
            // A label is visible only while its text is non-empty.
            label.IsVisible = !string.IsNullOrEmpty(label.Text);
        }
    }
}
