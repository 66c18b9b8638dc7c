/*
 * Builds the add-parcel page in code: a search bar with a barcode button above a result list and
 * an ad slot. Each row of the list is built from the item template in the page's embedded XAML.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoTo.Models;
using Rg.Plugins.Popup.Extensions;
using ZXing.Net.Mobile.Forms;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoPage : BasePage
    {
        private AutoPage ThisPage;
        private MySearchBar codView;
        private CollectionView listViewEncomendas;
        private Grid adMob;
        private Grid adMob2;

        private void InitializeComponent()
        {
            ThisPage = this;
            var isMobile = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS;
            var isUwp = Device.RuntimePlatform == Device.UWP;

            Title = "Adicionar";
            Shell.SetTabBarIsVisible(this, true);
            SetDynamicResource(BackgroundColorProperty, "pageBackgroundColor");
            IconImageSource = IconFont.PlusCircleTB;

            var toolbarItem = new ToolbarItem
            {
                IconImageSource = IconFont.Truck,
                Text = "Lista de Transportadoras",
                Order = ToolbarItemOrder.Primary
            };
            toolbarItem.Clicked += Handle_AllClicked;
            ToolbarItems.Add(toolbarItem);

            var mainGrid = new Grid
            {
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, Auto")
            };

            object gridSpace;
            if (!Resources.TryGetValue("GridSpace", out gridSpace))
                Application.Current.Resources.TryGetValue("GridSpace", out gridSpace);

            var contentGrid = new Grid
            {
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *"),
                Padding = (Thickness)gridSpace
            };

            var searchFrame = new Frame
            {
                Padding = new Thickness(5, 0),
                VerticalOptions = LayoutOptions.Start,
                HasShadow = false,
                Margin = new Thickness(5),
                CornerRadius = isUwp ? 0 : (isMobile ? 6 : 0)
            };
            searchFrame.SetDynamicResource(BackgroundColorProperty, "BGCircleColor");

            var searchGrid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, Auto")
            };
            searchGrid.SetDynamicResource(BackgroundColorProperty, "BGCircleColor");

            codView = new MySearchBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                PlaceholderColor = Color.Gray,
                Placeholder = "Entre com o código de rastreio",
                InputTransparent = false,
                IsSpellCheckEnabled = false,
                Keyboard = Keyboard.Plain,
                Margin = isUwp ? new Thickness(-4, 0, -4, 0) : (isMobile ? new Thickness(-6, 0, -6, 0) : new Thickness(0))
            };
            codView.FontSize = Device.GetNamedSize(NamedSize.Caption, codView);
            codView.SetDynamicResource(SearchBar.TextColorProperty, "LightTextColor");
            codView.SetDynamicResource(SearchBar.CancelButtonColorProperty, "LightTextColor");
            codView.SetBinding(SearchBar.SearchCommandProperty, new Binding("SearchCommand", source: ThisPage));
            codView.TextChanged += codView_TextChanged;
            searchGrid.Children.Add(codView);

            var scanButton = new ImageButton
            {
                Padding = new Thickness(0),
                Margin = new Thickness(10, 0),
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Source = IconFont.Barcode
            };
            Grid.SetColumn(scanButton, 1);
            scanButton.Clicked += Handle_Clicked;
            searchGrid.Children.Add(scanButton);

            searchFrame.Content = searchGrid;
            contentGrid.Children.Add(searchFrame);

            adMob = new Grid
            {
                Margin = new Thickness(0, 15, 0, 0),
                WidthRequest = 300,
                HeightRequest = 250,
                IsVisible = isMobile
            };

            listViewEncomendas = new CollectionView
            {
                Margin = new Thickness(5),
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(LoadDataTemplate),
                Footer = adMob
            };
            Grid.SetRow(listViewEncomendas, 1);
            listViewEncomendas.SelectionChanged += Handle_ItemSelected;
            contentGrid.Children.Add(listViewEncomendas);

            mainGrid.Children.Add(contentGrid);

            adMob2 = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                IsVisible = isUwp
            };
            Grid.SetRow(adMob2, 1);
            mainGrid.Children.Add(adMob2);

            Content = mainGrid;
        }

        /// <summary>
        /// Builds one result row from the ItemTemplate of the CollectionView in AutoPage.xaml, an
        /// embedded resource without x:Class.
        /// </summary>
        private object LoadDataTemplate()
        {
            // Reads and parses the embedded XAML again for every row the list creates.
            using (var reader = new System.IO.StreamReader(typeof(AutoPage).Assembly.GetManifestResourceStream("RennoTo.Views.AutoPage.xaml")))
            {
                var page = new ContentPage().LoadFromXaml(reader.ReadToEnd());
                // The root Content of that XAML must be a CollectionView with an ItemTemplate, or
                // the cast fails.
                return ((CollectionView)page.Content).ItemTemplate.CreateContent();
            }
        }
    }
}
