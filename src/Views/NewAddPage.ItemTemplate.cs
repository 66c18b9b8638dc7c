/*
 * Builds the NewAddPage list row in code: each call to LoadDataTemplate creates a new ViewCell
 * holding a card with the bound name, status, location, an icon, an hour and a colored side bar.
 * Colors come from dynamic resources. Padding and the converter come from FindResource, which
 * searches the parentValues elements in order and then falls back to the application resources. If
 * parentValues is unset when LoadDataTemplate runs, only application-level resources are found.
 */
using Xamarin.Forms;

namespace RennoTo.Views
{
	public partial class NewAddPage : BasePage
	{
		private sealed partial class ItemTemplateLoader
		{
			internal object root;
			/// <summary>
			/// FindResource searches these first to last, and the first VisualElement whose
			/// Resources holds the key wins. Earlier entries therefore shadow later ones and the
			/// application resources.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Returns a new ViewCell on every call, so rows never share view objects. Every
			/// Binding path below is resolved against the row's binding context, not against the
			/// page.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();

				var cardFrame = new Frame
				{
					CornerRadius = 6f,
					Padding = new Thickness(2.0),
					Margin = new Thickness(10.0, 0.0, 10.0, 6.0)
				};
				cardFrame.SetDynamicResource(Frame.OutlineColorProperty, "BGCircleColor");
				cardFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BGCircleColor");
				cardFrame.BorderColor = new Color(0.5333333611488342, 0.5333333611488342, 0.5333333611488342, 0.27450981736183167);
				cardFrame.HasShadow = false;

				var outerGrid = new Grid
				{
					BackgroundColor = Color.Transparent
				};

				var innerGrid = new Grid();

				var contentGrid = new Grid();
				// Unboxing the lookup result means a missing "ListMargin" key throws here, because
				// FindResource returns null and null cannot be unboxed to a Thickness.
				contentGrid.Padding = (Thickness)FindResource("ListMargin");
				contentGrid.BackgroundColor = Color.Transparent;
				// Three columns: column 0 is a 3-unit column that no child uses, column 1 holds
				// the flexible text, and column 2 is a fixed 40-unit column for the icon and hour.
				contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.0) });
				contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40.0) });

				var textGrid = new Grid
				{
					Padding = new Thickness(4.0, 4.0, 2.0, 4.0),
					RowSpacing = 2.0
				};
				Grid.SetColumn(textGrid, 1);
				// The name and location rows size to their content, and the status row between
				// them takes the remaining height.
				textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var nameGrid = new Grid
				{
					RowSpacing = 0.0
				};
				// A single star column, so the one name label spans the full width and truncates
				// at its tail after one line.
				nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.0, GridUnitType.Star) });

				var nameLabel = new Label();
				nameLabel.SetDynamicResource(Label.TextColorProperty, "BoldTextColor");
				nameLabel.SetBinding(Label.TextProperty, new Binding("nome"));
				nameLabel.FontAttributes = FontAttributes.Bold;
				nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
				nameLabel.MaxLines = 1;
				nameLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
				nameLabel.VerticalOptions = LayoutOptions.Start;
				nameGrid.Children.Add(nameLabel);
				textGrid.Children.Add(nameGrid);

				var statusLabel = new Label();
				Grid.SetRow(statusLabel, 1);
				statusLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
				statusLabel.SetBinding(Label.TextProperty, new Binding("situacao"));
				statusLabel.VerticalOptions = LayoutOptions.Center;
				statusLabel.LineBreakMode = LineBreakMode.TailTruncation;
				statusLabel.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
				statusLabel.MaxLines = 1;
				textGrid.Children.Add(statusLabel);

				var locationLabel = new Label();
				Grid.SetRow(locationLabel, 2);
				locationLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
				locationLabel.SetBinding(Label.TextProperty, new Binding("LOCAL"));
				locationLabel.LineBreakMode = LineBreakMode.TailTruncation;
				locationLabel.VerticalOptions = LayoutOptions.Start;
				locationLabel.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
				locationLabel.MaxLines = 2;
				// Visibility is bound to the same "LOCAL" value, passed through the
				// "TimeConversor" converter with parameter "SHOW". FindResource fetches that
				// converter again on every cell build.
				locationLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LOCAL", converter: (IValueConverter)FindResource("TimeConversor"), converterParameter: "SHOW"));
				textGrid.Children.Add(locationLabel);
				contentGrid.Children.Add(textGrid);

				var statusGrid = new Grid
				{
					Margin = new Thickness(0.0, 4.0),
					RowSpacing = 4.0
				};
				Grid.SetColumn(statusGrid, 2);
				// The first row is fixed at 28 to fit the 24-square icon frame, and the second row
				// sizes to the hour text.
				statusGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28.0) });
				statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var iconFrame = new Frame
				{
					Padding = new Thickness(2.0),
					CornerRadius = 4f
				};
				// Uses the same "statuscolor" path as the side bar, so the icon background and the
				// bar show one color.
				iconFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("statuscolor"));
				iconFrame.HasShadow = false;
				iconFrame.HorizontalOptions = LayoutOptions.Center;
				iconFrame.VerticalOptions = LayoutOptions.Center;
				iconFrame.HeightRequest = 24.0;
				iconFrame.WidthRequest = 24.0;

				var iconImage = new Image();
				// Uses the same converter as the location visibility, here with parameter
				// "IMGSOURCE", to turn the "icon" value into the image source.
				iconImage.SetBinding(Image.SourceProperty, new Binding("icon", converter: (IValueConverter)FindResource("TimeConversor"), converterParameter: "IMGSOURCE"));
				iconImage.VerticalOptions = LayoutOptions.Center;
				iconImage.HorizontalOptions = LayoutOptions.Center;
				iconImage.Aspect = Aspect.AspectFit;
				iconImage.HeightRequest = 18.0;
				iconImage.WidthRequest = 18.0;
				iconFrame.Content = iconImage;
				statusGrid.Children.Add(iconFrame);

				var hourLabel = new Label();
				Grid.SetRow(hourLabel, 1);
				hourLabel.SetDynamicResource(Label.TextColorProperty, "LightTextColor");
				hourLabel.SetBinding(Label.TextProperty, new Binding("LASTHOUR"));
				hourLabel.FontSize = 9.0;
				hourLabel.HorizontalTextAlignment = TextAlignment.Center;
				statusGrid.Children.Add(hourLabel);
				contentGrid.Children.Add(statusGrid);
				innerGrid.Children.Add(contentGrid);

				var statusBar = new Frame
				{
					Padding = new Thickness(0.0),
					Margin = new Thickness(0.0, 0.5),
					CornerRadius = 3f
				};
				statusBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("statuscolor"));
				statusBar.HorizontalOptions = LayoutOptions.Start;
				statusBar.VerticalOptions = LayoutOptions.FillAndExpand;
				statusBar.WidthRequest = 4.0;
				statusBar.HasShadow = false;
				// innerGrid has no row or column definitions, so the bar shares its single cell
				// with contentGrid and, added later, draws over it. Start alignment with width 4
				// keeps it a strip at the left edge, and FillAndExpand stretches it to the card
				// height.
				innerGrid.Children.Add(statusBar);
				outerGrid.Children.Add(innerGrid);
				cardFrame.Content = outerGrid;
				cell.View = cardFrame;
				return cell;
			}

			private object FindResource(string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						var element = parent as VisualElement;
						// Parents that are not VisualElements, or that have no Resources, are
						// skipped rather than failing.
						if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						{
							return value;
						}
					}
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				{
					return appValue;
				}
				// Returns null when neither a parent nor the application holds the key. Callers
				// cast the result directly, so a missing key fails at their cast.
				return null;
			}
		}
	}
}
