/*
 * Builds the parcel details page in code. A pull-to-refresh scroll view holds a header card bound
 * to the page's BindingContext and the list of events from BindingContext.objetos. Below it sit an
 * ad slot and a last-update label, and the toolbar offers rename, archive, delete, share,
 * translate and web actions.
 */
using System;
using RennoTo.Models;
using RennoTo.Services;
using Xamarin.Forms;
using RennoTo.ViewModels;
using System.Linq;
using System.Collections.Generic;
using Plugin.Share.Abstractions;
using Plugin.Share;
using Xamarin.Essentials;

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

        /// <summary>
        /// Reads DetailMargin and TimeConversor from the application resources by indexer, so the
        /// page can only be built after App has registered them.
        /// </summary>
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
            refreshView.Refreshing += Handle_Refreshing;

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

        String oldtag;
    }
}
