/*
 * Builds one row of a parcel's event timeline in code. The row has a date column 52 wide, a
 * 38-wide column where a coloured icon box sits over a thin vertical line, and a text column for
 * status, origin and destination. Every binding resolves against the event item that the list
 * assigns as context. The padding and the icon converter come from the application resources that
 * App registers, looked up through FindResource.
 */
using RennoTo.Models;
using RennoTo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoTo.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class EncomendaDetailsPage : BasePage {
        private sealed partial class ObjetoTemplateLoader {
            internal object[] parentValues;
            internal object root;

            internal object LoadDataTemplate () {
                // FindResource returns null when the key is missing, and unboxing null to
                // Thickness throws, so ListDetailMargin must already be registered.
                var row = new Grid {
                    Padding = (Thickness)FindResource ("ListDetailMargin"),
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = new GridLength (52) },
                        new ColumnDefinition { Width = new GridLength (38) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var dateLabel = new Label {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                dateLabel.SetBinding (Label.TextProperty, "DATAHORALINE");
                dateLabel.SetDynamicResource (Label.TextColorProperty, "LightTextColor");
                row.Children.Add (dateLabel);

                // The line starts 25 below the row top, behind the lower part of the 30-high icon.
                // Its negative bottom margin runs it 10 past its cell so that consecutive rows'
                // lines join.
                var timeLine = new Frame {
                    WidthRequest = 0.5,
                    Margin = new Thickness (0, 25, 0, -10),
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness (0),
                    HasShadow = false
                };
                Grid.SetColumn (timeLine, 1);
                Grid.SetRowSpan (timeLine, 1);
                timeLine.SetBinding (VisualElement.BackgroundColorProperty, "statuscolor");
                // ShowTimeLine lets an item hide its line, while the icon box stays visible.
                timeLine.SetBinding (VisualElement.IsVisibleProperty, "ShowTimeLine");
                row.Children.Add (timeLine);

                // Added after the line in the same column, so the box is drawn on top of it.
                var iconFrame = new Frame {
                    Padding = new Thickness (0),
                    CornerRadius = 4f,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 30,
                    WidthRequest = 30
                };
                Grid.SetColumn (iconFrame, 1);
                iconFrame.SetBinding (VisualElement.BackgroundColorProperty, "statuscolor");

                var icon = new Image {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    HeightRequest = 18,
                    WidthRequest = 18
                };
                // The icon source comes from the TimeConversor converter with parameter
                // "IMGSOURCE" rather than from the item directly.
                icon.SetBinding (Image.SourceProperty, new Binding ("icon", converter: (IValueConverter)FindResource ("TimeConversor"), converterParameter: "IMGSOURCE"));
                iconFrame.Content = icon;
                row.Children.Add (iconFrame);

                // The bottom padding of 25 spaces the events apart. The two Auto rows shrink to
                // nothing when origin or destination is hidden.
                var textGrid = new Grid {
                    RowSpacing = 5,
                    Padding = new Thickness (0, -1, 0, 25),
                    RowDefinitions = new RowDefinitionCollection {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                Grid.SetColumn (textGrid, 2);

                var statusLabel = new Label {
                    Margin = new Thickness (0, 0, 0, 5),
                    FontSize = Device.GetNamedSize (NamedSize.Caption, typeof (Label)),
                    FontAttributes = FontAttributes.Bold
                };
                statusLabel.SetBinding (Label.TextProperty, "Situacao");
                statusLabel.SetDynamicResource (Label.TextColorProperty, "BoldTextColor");
                textGrid.Children.Add (statusLabel);

                var originLabel = new Label {
                    FontSize = Device.GetNamedSize (NamedSize.Caption, typeof (Label))
                };
                Grid.SetRow (originLabel, 1);
                originLabel.SetBinding (Label.TextProperty, "origem");
                originLabel.SetDynamicResource (Label.TextColorProperty, "LightTextColor");
                originLabel.SetBinding (VisualElement.IsVisibleProperty, "ShowOrigem");
                textGrid.Children.Add (originLabel);

                var destinationLabel = new Label {
                    FontSize = Device.GetNamedSize (NamedSize.Caption, typeof (Label))
                };
                Grid.SetRow (destinationLabel, 2);
                destinationLabel.SetBinding (Label.TextProperty, "destino");
                destinationLabel.SetDynamicResource (Label.TextColorProperty, "LightTextColor");
                destinationLabel.SetBinding (VisualElement.IsVisibleProperty, "ShowDestino");
                textGrid.Children.Add (destinationLabel);

                row.Children.Add (textGrid);
                return row;
            }

            /// <summary>
            /// Returns null when there is no current application, no resources, or no entry for the
            /// key.
            /// </summary>
            private static object FindResource (string key) {
                object value = null;
                Application.Current?.Resources?.TryGetValue (key, out value);
                return value;
            }
        }
    }
}
