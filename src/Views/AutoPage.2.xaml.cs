using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoTo.Models;
using Rg.Plugins.Popup.Extensions;
using RennoTo.BLL;
using ZXing.Net.Mobile.Forms;
using System.Windows.Input;
using RennoTo.Popups;
using RennoTo.Servicos;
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

        public AutoPage()
        {
            InitializeComponent();
        }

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

        #region "Events listening"
        /// <summary>
        /// Runs on every keystroke, branching on the code's length. Above 3 characters it looks up
        /// a carrier, at 0 it restores the full list, and at 1 to 3 it filters the saved list
        /// locally.
        /// </summary>
        async void codView_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            if(codView.Text.Length > 3)
            {
                try
                {
                    var result = await ApiBLL.SearchTransportadoraPorCodigoRastreio(codView.Text);

                    if (result != null)
                    {
                        var listaEncomenda = Encomenda.ListaEncomendaViewModel;
                        Encomenda.ListaEncomendaViewModel = listaEncomenda;
                        // Contains relies on how CaEncomendas defines equality. A parcel judged
                        // new goes to the top of the shared list, the view list is rebuilt from
                        // it, and the box is cleared.
                        if (!Encomenda.ListaCollectionEncomenda.Contains(result))
                        {
                            Encomenda.ListaCollectionEncomenda.Insert(0, result);
                            Encomenda.ListaEncomendaViewModel = Encomenda.ListaCollectionEncomenda.ToList();
                            listViewEncomendas.ItemsSource = new ObservableCollection<CaEncomendas>(Encomenda.ListaEncomendaViewModel);
                            listViewEncomendas.ScrollTo(result, null, ScrollToPosition.Start, true);
                            // Clearing the text raises TextChanged again with length 0, which
                            // resets ItemsSource to the full list.
                            codView.Text = string.Empty;
                            // Only a signed-in user gets the parcel added to the account. A guest
                            // keeps it in the local list only.
                            if (!(AppConfiguration.UsuarioLogado is null)) await AppConfiguration.AdicionarRastreioAUsuarioComUltimaAtt(result);
                        }
                        else
                        {
                            listViewEncomendas.ScrollTo(Encomenda.ListaEncomendaViewModel.Find(p => p.IdEncomenda == result.IdEncomenda), null, ScrollToPosition.Start, true);
                            codView.Text = string.Empty;
                        }
                        // Saves the list whether the parcel was added or was already present.
                        AppConfiguration.SalvarItems();
                    }
                    else
                    {
                        listViewEncomendas.ScrollTo(Encomenda.ListaEncomendaViewModel.FirstOrDefault(), null, ScrollToPosition.Start, true);
                        // Shorter partial codes fail the lookup silently. The alert appears only
                        // once the input reaches 13 characters.
                        if(codView.Text.Length >= 13) 
                            await DisplayAlert("Dropti", AppConfiguration.MsgConsultarApenasTransportadora, "Ok");
                    }
                }
                catch (Exception)
                {
                }
            }
            else if(codView.Text.Length == 0)
            {
                listViewEncomendas.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<CaEncomendas>(Encomenda.ListaEncomendaViewModel);
                listViewEncomendas.ScrollTo(Encomenda.ListaEncomendaViewModel.FirstOrDefault(), null, ScrollToPosition.Start, true);
            }
            else
            {
                // Tracking codes are matched against the upper-cased input without upper-casing
                // the stored code, while title and description are upper-cased on both sides. A
                // null description counts as no match.
                var lista = Encomenda.ListaEncomendaViewModel.FindAll(p => p.CodRastreio.Contains(codView.Text.ToUpper()) || p.Titulo.ToUpper().Contains(codView.Text.ToUpper()) || (p.Descricao is null?false:p.Descricao.ToUpper().Contains(codView.Text.ToUpper()))).ToList();
                listViewEncomendas.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<CaEncomendas>(lista);
                if (lista is null || lista.Count == 0)
                {
                    listViewEncomendas.ScrollTo(Encomenda.ListaEncomendaViewModel.FirstOrDefault(), null, ScrollToPosition.Start, true);
                }
            }
        }

        private void Handle_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new ZXingScannerPage(new ZXing.Mobile.MobileBarcodeScanningOptions { UseNativeScanning = true, TryInverted = true }) { Title = "Ler código de rastreio" });
        }

        private async void Handle_ItemSelected(object sender, SelectionChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with an empty selection. This
            // check skips that second call.
            if (e.CurrentSelection.Count > 0)
            {
                var encomenda = e.CurrentSelection.FirstOrDefault() as CaEncomendas;

                var route = $"DetalheEncomenda?CodRastreio={encomenda.CodRastreio}";
                await Shell.Current.GoToAsync(route);
                (sender as CollectionView).SelectedItem = null;
            }
        }

        private void Handle_AllClicked(object sender, EventArgs e)
        {
            var route = $"AllPage";
            Shell.Current.GoToAsync(route, true);
        }
        #endregion
    }
}
