/*
 * Builds the page's whole layout in code: a scroll view holding a four-row grid with the input
 * form, the cancel and search buttons, and a list whose footer carries an info label and an empty
 * ad grid. The second, third and extra-info sections start hidden.
 */
namespace RennoTo.Views
{
    using Google.Apis.Drive.v3;
    using Newtonsoft.Json.Linq;
    using RennoTo.Models;
    using RennoTo.ViewModels;
    using Rg.Plugins.Popup.Pages;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using ZXing;
    using ZXing.Net.Mobile.Forms;

	public partial class NewAddPage : BasePage
	{
		/// <summary>
		/// Fields are built in code by InitializeComponent rather than loaded from XAML, so each is
		/// null until the constructor has run.
		/// </summary>
		ScrollView MainScroll;
		Grid gridDefault;
		Label lblAsk1;
		Entry codView;
		ImageButton btnScan;
		StackLayout gridAsk2;
		Label lblAsk2;
		Entry docView;
		StackLayout gridAsk3;
		Label lblAsk3;
		Entry docView3;
		Entry descView;
		StackLayout gridInfo;
		Entry descInfo;
		ListView listViewEncomendas;
		Label infoLabel;
		Grid adMob;

		void InitializeComponent()
		{
			double labelSmall = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			double entrySmall = Device.GetNamedSize(NamedSize.Small, typeof(Entry));
			double buttonSmall = Device.GetNamedSize(NamedSize.Small, typeof(Button));

			Shell.SetTabBarIsVisible(this, false);
			this.SetDynamicResource(VisualElement.BackgroundColorProperty, "pageBackgroundColor");

			MainScroll = new ScrollView();

			gridDefault = new Grid
			{
				Padding = (Thickness)Application.Current.Resources["GridSpace"]
			};
			gridDefault.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: MainScroll));
			gridDefault.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			gridDefault.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			gridDefault.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			gridDefault.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var formStack = new StackLayout
			{
				Spacing = 8,
				Padding = new Thickness(5)
			};

			lblAsk1 = new Label
			{
				Text = "Entre com o código de rastreio ou CPF/CNPJ",
				FontSize = labelSmall
			};
			lblAsk1.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
			formStack.Children.Add(lblAsk1);

			var codeGrid = new Grid();
			codeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			codeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			codView = new Entry
			{
				VerticalOptions = LayoutOptions.Center,
				FontSize = entrySmall,
				IsSpellCheckEnabled = false,
				IsTextPredictionEnabled = false,
				Keyboard = Keyboard.Plain
			};
			codView.SetDynamicResource(Entry.TextColorProperty, "LightTextColor");
			codView.SetDynamicResource(VisualElement.BackgroundColorProperty, "BGCircleColor");
			codeGrid.Children.Add(codView);

			btnScan = new ImageButton
			{
				Padding = new Thickness(0),
				Margin = new Thickness(5, 0),
				WidthRequest = 22,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.Transparent,
				Source = IconFont.Barcode
			};
			Grid.SetColumn(btnScan, 1);
			btnScan.Clicked += Handle_Clicked;
			codeGrid.Children.Add(btnScan);
			formStack.Children.Add(codeGrid);

			gridAsk2 = new StackLayout { IsVisible = false };
			lblAsk2 = new Label { FontSize = labelSmall };
			lblAsk2.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
			gridAsk2.Children.Add(lblAsk2);
			docView = new Entry
			{
				FontSize = entrySmall,
				Keyboard = Keyboard.Plain
			};
			docView.SetDynamicResource(Entry.TextColorProperty, "LightTextColor");
			docView.SetDynamicResource(VisualElement.BackgroundColorProperty, "BGCircleColor");
			gridAsk2.Children.Add(docView);
			formStack.Children.Add(gridAsk2);

			gridAsk3 = new StackLayout { IsVisible = false };
			lblAsk3 = new Label { FontSize = labelSmall };
			lblAsk3.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
			gridAsk3.Children.Add(lblAsk3);
			docView3 = new Entry
			{
				FontSize = entrySmall,
				Keyboard = Keyboard.Plain
			};
			docView3.SetDynamicResource(Entry.TextColorProperty, "LightTextColor");
			docView3.SetDynamicResource(VisualElement.BackgroundColorProperty, "BGCircleColor");
			gridAsk3.Children.Add(docView3);
			formStack.Children.Add(gridAsk3);

			var descLabel = new Label
			{
				Text = "Entre com uma descrição",
				FontSize = labelSmall
			};
			descLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
			formStack.Children.Add(descLabel);

			descView = new Entry
			{
				Placeholder = "Ex: Roupas, Peças, etc",
				PlaceholderColor = Color.LightGray,
				VerticalOptions = LayoutOptions.Center,
				FontSize = entrySmall,
				Keyboard = Keyboard.Text
			};
			descView.SetDynamicResource(Entry.TextColorProperty, "LightTextColor");
			descView.SetDynamicResource(VisualElement.BackgroundColorProperty, "BGCircleColor");
			descView.Completed += Handle_SearchClicked;
			formStack.Children.Add(descView);

			gridInfo = new StackLayout { IsVisible = false };
			var infoTitle = new Label
			{
				Text = "Informação adicional",
				FontSize = labelSmall
			};
			infoTitle.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
			gridInfo.Children.Add(infoTitle);
			descInfo = new Entry
			{
				Placeholder = "Opcional",
				PlaceholderColor = Color.LightGray,
				VerticalOptions = LayoutOptions.Center,
				FontSize = entrySmall,
				Keyboard = Keyboard.Text
			};
			descInfo.SetDynamicResource(Entry.TextColorProperty, "LightTextColor");
			descInfo.SetDynamicResource(VisualElement.BackgroundColorProperty, "BGCircleColor");
			gridInfo.Children.Add(descInfo);
			formStack.Children.Add(gridInfo);

			gridDefault.Children.Add(formStack);

			var buttonsGrid = new Grid { Margin = new Thickness(10, 5) };
			Grid.SetRow(buttonsGrid, 1);
			buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var cancelButton = new Button
			{
				Text = "CANCELAR",
				FontSize = buttonSmall,
				HeightRequest = 38,
				Padding = new Thickness(0),
				TextColor = Color.White,
				BorderRadius = 4
			};
			cancelButton.Clicked += Handle_CloseClicked;
			cancelButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "soft_red");
			buttonsGrid.Children.Add(cancelButton);

			var searchButton = new Button
			{
				FontSize = buttonSmall,
				HeightRequest = 38,
				Text = "PESQUISAR",
				Padding = new Thickness(0),
				TextColor = Color.White,
				BorderRadius = 4
			};
			Grid.SetColumn(searchButton, 1);
			searchButton.Clicked += Handle_SearchClicked;
			searchButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "soft_blue");
			buttonsGrid.Children.Add(searchButton);

			gridDefault.Children.Add(buttonsGrid);

			listViewEncomendas = new ListView
			{
				HasUnevenRows = true,
				BackgroundColor = Color.Transparent,
				IsPullToRefreshEnabled = false,
				IsRefreshing = false,
				SeparatorVisibility = SeparatorVisibility.None
			};
			Grid.SetRow(listViewEncomendas, 2);
			listViewEncomendas.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: MainScroll));
			listViewEncomendas.ItemSelected += Handle_ItemSelected;
			listViewEncomendas.ItemTemplate = new DataTemplate(new ItemTemplateLoader { root = this }.LoadDataTemplate);

			var footer = new StackLayout();
			infoLabel = new Label
			{
				MaxLines = 100,
				Text = "",
				LineBreakMode = LineBreakMode.WordWrap,
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				Margin = new Thickness(10, 0, 10, 5)
			};
			infoLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
			footer.Children.Add(infoLabel);

			adMob = new Grid
			{
				Margin = new Thickness(0, 20),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			footer.Children.Add(adMob);

			listViewEncomendas.Footer = footer;
			gridDefault.Children.Add(listViewEncomendas);

			MainScroll.Content = gridDefault;
			Content = MainScroll;
		}
	}
}
