using System;
using RastreadorCorreios;
using RennoTo.Models;
using RennoTo.Services;
using Xamarin.Forms;
using RennoTo.ViewModels;
using System.Linq;
using RennoTo.Util;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using DroidX.Views.PopUp;
using Plugin.Share.Abstractions;
using Plugin.Share;
using Xamarin.Essentials;
using DroidX.Services;

namespace RennoTo.Views
{
    public partial class EncomendaDetailsPage : BasePage
    {
        bool handleSelection;
        public static EncomendaDetailsPage instance;

        /// <summary>
        /// Refers to this page and serves as the binding source for the header and the event list.
        /// </summary>
        EncomendaDetailsPage DetailsPage;
        ToolbarItem btnRename;
        ToolbarItem btnArchive;
        ToolbarItem btnDelete;
        ToolbarItem btnTraduzir;
        ToolbarItem btnWeb;
        RefreshView refreshView;
        ScrollView MainScroll;
        CollectionView ItemsListView;
        Grid adMob;

        public EncomendaDetailsPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            DetailsPage = this;
            Title = "  ";
            Shell.SetTabBarIsVisible(this, false);
            SetDynamicResource(VisualElement.BackgroundColorProperty, "pageBackgroundColor");

            btnRename = new ToolbarItem { IconImageSource = IconFont.Edit, Text = "Renomear" };
            btnRename.Clicked += Handle_RenameClicked;
            ToolbarItems.Add(btnRename);

            btnArchive = new ToolbarItem { IconImageSource = IconFont.Archive, Text = "Arquivar" };
            btnArchive.Clicked += Handle_FinalizarClicked;
            ToolbarItems.Add(btnArchive);

            btnDelete = new ToolbarItem { IconImageSource = IconFont.Trash, Text = "Remover" };
            btnDelete.Clicked += Handle_DeleteClicked;
            ToolbarItems.Add(btnDelete);

            ToolbarItem shareItem = new ToolbarItem { IconImageSource = IconFont.ShareAlt, Text = "Compartilhar" };
            shareItem.Clicked += Handle_ShareClicked;
            ToolbarItems.Add(shareItem);

            btnTraduzir = new ToolbarItem { IconImageSource = IconFont.Language, Text = "Traduzir" };
            btnTraduzir.Clicked += Handle_TraduzirClicked;
            ToolbarItems.Add(btnTraduzir);

            btnWeb = new ToolbarItem { IconImageSource = IconFont.Globe, Text = "Ver na WEB" };
            btnWeb.Clicked += Handle_WebClicked;
            ToolbarItems.Add(btnWeb);

            Grid rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            refreshView = new RefreshView { RefreshColor = Color.DarkGray };
            refreshView.SetDynamicResource(VisualElement.BackgroundColorProperty, "pageBackgroundColor");
            refreshView.Refreshing += Handle_Refreshing2;

            MainScroll = new ScrollView();

            Grid contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            contentGrid.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: MainScroll));

            Grid headerGrid = new Grid { Padding = (Thickness)Application.Current.Resources["DetailMargin"] };
            headerGrid.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: DetailsPage));

            Frame headerFrame = new Frame
            {
                CornerRadius = 6f,
                Padding = new Thickness(0),
                HasShadow = true,
                Margin = new Thickness(0, 5, 0, 15)
            };
            headerFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BGCircleColor");

            Grid cardGrid = new Grid
            {
                Margin = new Thickness(5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(0.5) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(0.5) },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Grid titleGrid = new Grid
            {
                Margin = new Thickness(5, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            Label nameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextTransform = TextTransform.Uppercase,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 3
            };
            nameLabel.SetDynamicResource(Label.TextColorProperty, "BoldTextColor");
            nameLabel.SetBinding(Label.TextProperty, "nome");
            titleGrid.Children.Add(nameLabel);

            Image flagImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 25
            };
            Grid.SetColumn(flagImage, 1);
            flagImage.SetBinding(Image.SourceProperty, "country");
            titleGrid.Children.Add(flagImage);

            ActivityIndicator updatingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 25,
                HeightRequest = 25
            };
            Grid.SetColumn(updatingIndicator, 1);
            updatingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "LightTextColor");
            updatingIndicator.SetDynamicResource(VisualElement.BackgroundColorProperty, "BGCircleColor");
            updatingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Updating");
            updatingIndicator.SetBinding(VisualElement.IsVisibleProperty, "Updating");
            titleGrid.Children.Add(updatingIndicator);

            cardGrid.Children.Add(titleGrid);

            Frame topLine = new Frame
            {
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                Padding = new Thickness(0)
            };
            Grid.SetRow(topLine, 1);
            topLine.SetBinding(VisualElement.BackgroundColorProperty, "statuscolor");
            cardGrid.Children.Add(topLine);

            Grid statusGrid = new Grid
            {
                Margin = new Thickness(5, 0),
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(statusGrid, 2);

            Label firstDateLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                MaxLines = 2,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
            };
            firstDateLabel.SetBinding(Label.TextProperty, "DETAILSDTFIRST");
            firstDateLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
            statusGrid.Children.Add(firstDateLabel);

            Label statusLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(6, 4),
                TextColor = Color.White,
                FontSize = 12
            };
            statusLabel.SetBinding(VisualElement.BackgroundColorProperty, "statuscolor");
            Grid.SetColumn(statusLabel, 1);
            statusLabel.SetBinding(Label.TextProperty, "DETAILSDTUPDATE");
            statusGrid.Children.Add(statusLabel);

            cardGrid.Children.Add(statusGrid);

            Frame bottomLine = new Frame
            {
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                Padding = new Thickness(0)
            };
            Grid.SetRow(bottomLine, 3);
            bottomLine.SetBinding(VisualElement.BackgroundColorProperty, "statuscolor");
            cardGrid.Children.Add(bottomLine);

            Grid infoGrid = new Grid
            {
                Margin = new Thickness(5, 3),
                ColumnSpacing = 6,
                RowSpacing = 2,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(68, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(55, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(infoGrid, 4);

            Label codeLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            codeLabel.SetBinding(Label.TextProperty, new Binding(".",
                converter: (IValueConverter)Application.Current.Resources["TimeConversor"],
                converterParameter: "CODIGOS"));
            codeLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
            infoGrid.Children.Add(codeLabel);

            Label typeLabel = new Label
            {
                MaxLines = 3,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            Grid.SetColumn(typeLabel, 1);
            typeLabel.SetBinding(Label.TextProperty, "type_name");
            typeLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
            infoGrid.Children.Add(typeLabel);

            Label descriptionLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
            };
            Grid.SetRow(descriptionLabel, 1);
            descriptionLabel.SetBinding(Label.TextProperty, "Descricao");
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowDescricao");
            descriptionLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
            Grid.SetColumnSpan(descriptionLabel, 2);
            infoGrid.Children.Add(descriptionLabel);

            Label infoLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 4,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
            };
            Grid.SetRow(infoLabel, 2);
            infoLabel.SetBinding(Label.TextProperty, "Info");
            infoLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowInfo");
            infoLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
            Grid.SetColumnSpan(infoLabel, 2);
            infoGrid.Children.Add(infoLabel);

            cardGrid.Children.Add(infoGrid);

            headerFrame.Content = cardGrid;
            headerGrid.Children.Add(headerFrame);
            contentGrid.Children.Add(headerGrid);

            ItemsListView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems
            };
            Grid.SetRow(ItemsListView, 1);
            ItemsListView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("BindingContext.objetos", source: DetailsPage));
            ItemsListView.SetDynamicResource(VisualElement.BackgroundColorProperty, "pageBackgroundColor");
            ItemsListView.SelectionChanged += Handle_ItemSelected;

            ObjetoTemplateLoader templateLoader = null;
            DataTemplate itemTemplate = new DataTemplate(() => templateLoader.LoadDataTemplate());
            templateLoader = new ObjetoTemplateLoader
            {
                parentValues = new object[] { itemTemplate, ItemsListView, contentGrid, MainScroll, refreshView, rootGrid, this },
                root = this
            };
            ItemsListView.ItemTemplate = itemTemplate;

            contentGrid.Children.Add(ItemsListView);

            MainScroll.Content = contentGrid;
            refreshView.Content = MainScroll;
            rootGrid.Children.Add(refreshView);

            Label lastUpdateLabel = new Label
            {
                FontSize = 8.5,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 0, 50, 6)
            };
            Grid.SetRow(lastUpdateLabel, 2);
            lastUpdateLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
            lastUpdateLabel.SetBinding(Label.TextProperty, "LASTUPDHOUR");
            rootGrid.Children.Add(lastUpdateLabel);

            adMob = new Grid();
            Grid.SetRow(adMob, 1);
            rootGrid.Children.Add(adMob);

            Content = rootGrid;
        }

        private void Handle_RenameClicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PushAsync(new RenameDialogPage());
        }

        private void Handle_FinalizarClicked(object sender, EventArgs e)
        {
            Encomenda enc = (Encomenda)BindingContext;
            // The flow fields are cleared before archiving, so the archived item keeps no flow
            // data.
            enc.flow = null;
            enc.flowcode = null;
            default_controller.btnArquivar_Clicked(sender, e);
            Navigation.PopAsync();
        }

        private void Handle_DeleteClicked(object sender, EventArgs e)
        {
            Encomenda enc = (Encomenda)BindingContext;
            // The item is removed from the list only when an entry with the same _id is present.
            if (default_controller.ItemsList.Where(x => x._id == enc._id).ToList().Count() > 0)
            {
                default_controller.ItemsList.Remove(enc);
            }
            default_controller.btnExcluir_Clicked(sender, e);
            Navigation.PopAsync();
        }

        private void Handle_ShareClicked(object sender, EventArgs e)
        {
            string msg = getFormatedShareText();
            try
            {
                CrossShare.Current.CommonOptions.ClipboardLabel = "Texto compartilhado";

                var options = new Plugin.Share.Abstractions.ShareOptions
                {
                    ChooserTitle = "Compatilhar..",
                };

                CrossShare.Current.Share(new ShareMessage
                {
                    Title = "Compartilhar Informação",
                    Text = msg,
                }, options);
            }
            catch (Exception ex)
            {

                // The alert is shown through the main thread because the share call may fail off
                // the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DisplayAlert("Erro", "Não foi possível copiar as informações para compartilhamento: " + ex.Message, "OK");
                });
            }
        }

        public string getFormatedShareText()
        {
            try
            {
                Encomenda enc = (Encomenda)BindingContext;

                string s = "";

                // Brazilian codes are shared as "de rastreio" followed by the bare code. Any other
                // country is shared as "Universal" with the country prefix, the code and a
                // trailing "BR".
                s += "*Código " + (enc.country == "BR" ? "de rastreio (" + enc.transp_prov + ")*: " + enc.objeto : "Universal (" + enc.transp_prov + ")*: " + enc.country + " " + enc.objeto + " BR");
                s += "\n*Status Atual*: " + enc.DETAILSDTUPDATE;
                s += "\n*Última Atualização:* " + enc.DETAILSDTFIRST;


                if (!string.IsNullOrEmpty(enc.type_name))
                    s += "\n*Tipo de Encomenda*: " + enc.type_name;

                if (!string.IsNullOrEmpty(enc.Info))
                    s += "\n*Informação*: " + enc.Info;

                if (!string.IsNullOrEmpty(enc.Descricao))
                    s += "\n*Descrição:* " + enc.Descricao;

                // Only the three fixed lines above are always appended. The type, info and
                // description lines are added only when their values are non-empty.
                if (s != "")
                    return s;
                else
                {
                    return "Código de Rastreio " + (enc.country == "BR" ? enc.transp_prov + ": " + enc.objeto : "Universal (" + enc.transp_prov + ") : " + enc.country + " " + enc.objeto + " BR");
                }

            }
            catch
            {
                // Any exception while building the text gives a fixed error message instead, so
                // the share action still receives a string.
                return "Erro compartilhando informações";
            }
        }

        async void Handle_TraduzirClicked(object sender, EventArgs e)
        {
            Encomenda enc = (Encomenda)BindingContext;

            // The wait popup stays open until the translation finishes and is then popped.
            await PopupNavigation.Instance.PushAsync(new WaitPopup("Traduzindo", "Aguarde enquanto o rastreio é traduzido", null, false));
            await TranslateHelper.Translate(enc);
            PopupNavigation.Instance.PopAsync();

            // The selection is re-evaluated after translating.
            Handle_ItemSelected(null, null);
        }

        private void Handle_WebClicked(object sender, EventArgs e)
        {
            Encomenda enc = (Encomenda)BindingContext;

            default_controller.OpenWeb(enc, true);
        }

        async private void Handle_RangeClicked(object sender, TappedEventArgs e)
        {
            try
            {
                // The tag travels in Editor.TextProperty on a Label. Handle_ItemSelected builds a
                // throwaway Label carrying the tag this way, so both sides must use the same
                // property.
                string tag = (string)((Label)sender).GetValue(Editor.TextProperty);
                Encomenda enc = (Encomenda)BindingContext;
                List<Encomenda> limit = new List<Encomenda>();
                // Each tracked object whose tag matches becomes its own Encomenda, so the popup
                // lists only that tag's events.
                foreach (ObjetoRastreado obj in enc.objetos)
                {
                    if (obj.tag == tag)
                        limit.Add(new Encomenda(enc, obj));
                }
                await PopupNavigation.Instance.PushAsync(new EncomendaDetailsTimelinePopUpPage(limit, tag));

                Handle_ItemSelected(null, null);
            }
            catch { }
        }

        async private void Handle_Refreshing(object sender, EventArgs e)
        {
            try
            {
                Encomenda enc = (Encomenda)BindingContext;
                // The "LINKTHEOREM" app type queries the "EcommerceCorreios" source. Every other
                // type queries "web".
                string resp = await RastreadorCorreios.RastreadorCorreios.RastrearStatic(enc.objeto, enc.appType == "LINKTHEOREM" ? "EcommerceCorreios" : "web", "pt", checkNovasEncomendasHelper.default_controller.isMaua);

                Encomenda encom = await APIHelper.GetEncomenda(Preferences.Get(LSPushAPIService.USERDATA, ""), enc.objeto);
                if (encom != null)
                {
                    // The local item takes the server's _id so later calls and removal by _id
                    // match the server record.
                    enc._id = encom._id;
                }


                // Only "CN" goes to "chinapost". All other countries, listed or not, fall through
                // to "Correios".
                switch (enc.country)
                {
                    case "CN":
                        await APIHelper.SearchWithRefresh(enc.objeto, "chinapost");
                        break;
                    case "EU":
                    case "CH":
                    case "GB":
                    case "US":
                    case "BR":
                    default:
                        // A failed Correios refresh is swallowed here, so the selection re-check
                        // below still runs.
                        try
                        {
                            await APIHelper.SearchWithRefresh(enc.objeto, "Correios");
                        }
                        catch { }

                        break;
                }

                Handle_ItemSelected(null, null);
            }
            catch { }
        }

        void OnLabelClikedHandle_Translate(System.Object sender, Xamarin.Forms.TappedEventArgs e)
        {
            Encomenda enc = (Encomenda)BindingContext;


            // The toggle happens only when a translation text exists. The layout refresh below
            // runs in both cases.
            if (enc.translation != null && enc.translation != "")
            {
                // A null showTranslation counts as false, so the first tap turns the translation
                // on.
                if (enc.showTranslation == null)
                    enc.showTranslation = false;

                enc.showTranslation = !enc.showTranslation;

            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Removing the last child and adding then removing an empty StackLayout forces
                    // the layout to be measured again, so the toggled text is redrawn.
                    main.Children.RemoveAt(main.Children.Count - 1);
                }
                finally
                {
                    main.Children.Add(new StackLayout { });
                    main.Children.RemoveAt(main.Children.Count - 1);

                }
            });
        }

        void Handle_ItemSelected(object sender, Xamarin.Forms.SelectionChangedEventArgs args)
        {
            try
            {

                // When this flag is set, exactly one selection event is skipped and the flag is
                // cleared again.
                if (handleSelection == true)
                {
                    handleSelection = false;
                    return;
                }

                // Calls made with null arguments still act on the list's current selection.
                // Passing nulls is how the other handlers re-run the tag lookup.
                if (ItemsListView.SelectedItem != null && ItemsListView.SelectedItem is ObjetoRastreado)
                {
                    ObjetoRastreado obj = (ObjetoRastreado)ItemsListView.SelectedItem;

                    Label tagLabel = new Label();
                    tagLabel.SetValue(Editor.TextProperty, obj.tag);
                    Handle_RangeClicked(tagLabel, new TappedEventArgs(null));
                }
            }
            catch
            {
            }
        }

        String oldtag;
        void Handle_Refreshing2(object sender, System.EventArgs e)
        {
            try
            {
                // Handle_Refreshing is async void. Only exceptions thrown before its first await
                // can reach this catch.
                Handle_Refreshing(sender, e);
            }
            catch
            {
                // The spinner is cleared explicitly because the pull gesture leaves IsRefreshing
                // set.
                refreshView.IsRefreshing = false;
                try
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Navigation.PopAsync();
                    });
                }
                catch { }
            }
        }
    }
}
