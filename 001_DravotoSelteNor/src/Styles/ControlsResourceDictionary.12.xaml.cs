using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dravoto.Models;

namespace Dravoto.SelteNor.Styles
{
    public partial class ControlsResourceDictionary : ResourceDictionary
    {
        private sealed partial class bk
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                // A dynamic resource, so the padding follows later changes to
                // "listPickerItemPadding".
                grid.SetDynamicResource(Layout.PaddingProperty, "listPickerItemPadding");
                grid.ColumnSpacing = 0;
                // Rows whose item has IsFilteredIn false are hidden rather than removed from the
                // list.
                grid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFilteredIn"));
                grid.RowSpacing = 0;
                grid.Style = (Style)FindResource("InversePhotoLogElementPickerGrid");
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Count badge
                var countFrame = new Frame();
                countFrame.Style = (Style)FindResource("ListPickerCountFrame");

                var countLabel = new Label();
                // The frame, not this label, is the grid child; it lands in column 0 because that
                // is the default column, so this setting does not place it.
                Grid.SetColumn(countLabel, 0);
                // One converter serves every colour; the converter parameter picks which colour of
                // the status is returned.
                countLabel.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("PhotoStatus",
                        converter: (IValueConverter)FindResource("photoStatusToColor"),
                        converterParameter: "CountBackColor"));
                countLabel.HorizontalTextAlignment = TextAlignment.Center;
                countLabel.Style = (Style)FindResource("ListPickerCount");
                // "##0" always prints at least one digit, so a count of zero shows as "0", and
                // 1234 shows as "1234" with no group separator.
                countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0:##0}"));
                countLabel.SetBinding(Label.TextColorProperty,
                    new Binding("PhotoStatus",
                        converter: (IValueConverter)FindResource("photoStatusToColor"),
                        converterParameter: "CountForeColor"));
                countLabel.VerticalTextAlignment = TextAlignment.Center;
                countFrame.Content = countLabel;
                grid.Children.Add(countFrame);

                // Item text
                var textLabel = new Label();
                Grid.SetColumn(textLabel, 1);
                textLabel.HorizontalTextAlignment = TextAlignment.Start;
                textLabel.Style = (Style)FindResource("InverseListPickerText");
                textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
                textLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(textLabel);

                // Status icon
                var statusFrame = new Frame();
                Grid.SetColumn(statusFrame, 2);
                // The icon shows only for the statuses the converter marks visible; when it is
                // hidden, the Auto column should give its width to the text column.
                statusFrame.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("PhotoStatus",
                        converter: (IValueConverter)FindResource("photoStatusToVisible")));
                statusFrame.Style = (Style)FindResource("ListPickerStatusFrame");

                var statusIcon = new Image();
                statusIcon.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("PhotoStatus",
                        converter: (IValueConverter)FindResource("photoStatusToColor"),
                        converterParameter: "PickerIconBackColor"));
                statusIcon.SetBinding(Image.SourceProperty,
                    new Binding("PhotoStatus",
                        converter: (IValueConverter)FindResource("photoStatusToIcon")));
                statusIcon.Style = (Style)FindResource("ListPickerIcon");
                statusFrame.Content = statusIcon;
                grid.Children.Add(statusFrame);

                return grid;
            }

            /// <summary>
            /// Looks in each parent dictionary in order and returns the first match, then falls
            /// back to the application resources. Returns null when the key is found nowhere, so a
            /// missing style or converter reaches the caller as null instead of raising an error.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
                            return value;
                    }
                }

                var appResources = Application.Current?.Resources;
                if (appResources != null && appResources.TryGetValue(key, out var appValue))
                    return appValue;

                return null;
            }
        }
    }
}
