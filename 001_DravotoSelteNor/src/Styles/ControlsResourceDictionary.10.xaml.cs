using System.Collections.Generic;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Styles
{
    public partial class ControlsResourceDictionary : ResourceDictionary
    {
        private sealed partial class bj
        {
            internal object LoadDataTemplate()
            {
                // Builds one row: count badge in column 0, text in column 1, status icon in column
                // 2; every static resource must already exist or construction throws.
                var grid = new Grid();
                grid.SetDynamicResource(Layout.PaddingProperty, "listPickerItemPadding");
                grid.ColumnSpacing = 0;
                // Filtered-out rows stay in the list but are hidden; the row keeps its place in
                // the data.
                grid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFilteredIn"));
                grid.RowSpacing = 0;
                grid.Style = (Style)FindStaticResource("PhotoLogElementPickerGrid");
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Only the text column stretches, so long text is cut or wrapped rather than
                // pushing the badge or icon off the row.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var countFrame = new Frame();
                countFrame.Style = (Style)FindStaticResource("ListPickerCountFrame");

                var countLabel = new Label();
                Grid.SetColumn(countLabel, 0);
                countLabel.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("PhotoStatus", converter: (IValueConverter)FindStaticResource("photoStatusToColor"), converterParameter: "CountBackColor"));
                countLabel.HorizontalTextAlignment = TextAlignment.Center;
                countLabel.Style = (Style)FindStaticResource("ListPickerCount");
                // Format "##0" shows at least one digit, so a count of 0 shows "0" and 7 shows
                // "7".
                countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0:##0}"));
                countLabel.SetBinding(Label.TextColorProperty,
                    new Binding("PhotoStatus", converter: (IValueConverter)FindStaticResource("photoStatusToColor"), converterParameter: "CountForeColor"));
                countLabel.VerticalTextAlignment = TextAlignment.Center;
                countFrame.Content = countLabel;
                grid.Children.Add(countFrame);

                var textLabel = new Label();
                Grid.SetColumn(textLabel, 1);
                textLabel.HorizontalTextAlignment = TextAlignment.Start;
                textLabel.Style = (Style)FindStaticResource("ListPickerText");
                textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
                textLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(textLabel);

                var statusFrame = new Frame();
                Grid.SetColumn(statusFrame, 2);
                // The whole icon frame can be hidden by status, leaving column 2 at zero width
                // since it is Auto.
                statusFrame.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("PhotoStatus", converter: (IValueConverter)FindStaticResource("photoStatusToVisible")));
                statusFrame.Style = (Style)FindStaticResource("ListPickerStatusFrame");

                var statusIcon = new Image();
                statusIcon.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("PhotoStatus", converter: (IValueConverter)FindStaticResource("photoStatusToColor"), converterParameter: "PickerIconBackColor"));
                statusIcon.SetBinding(Image.SourceProperty,
                    new Binding("PhotoStatus", converter: (IValueConverter)FindStaticResource("photoStatusToIcon")));
                statusIcon.Style = (Style)FindStaticResource("ListPickerIcon");
                statusFrame.Content = statusIcon;
                grid.Children.Add(statusFrame);

                return grid;
            }

            /// <summary>
            /// Looks in the parent chain in its given order, then in the application resources; the
            /// first match wins.
            /// </summary>
            private object FindStaticResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        ResourceDictionary resources = parent as ResourceDictionary ?? (parent as VisualElement)?.Resources;
                        if (resources != null && resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                var appResources = Application.Current?.Resources;
                if (appResources != null && appResources.TryGetValue(key, out var appValue))
                    return appValue;

                // Throws rather than returning null, so a missing key stops the template from
                // building instead of applying a null style or converter.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
