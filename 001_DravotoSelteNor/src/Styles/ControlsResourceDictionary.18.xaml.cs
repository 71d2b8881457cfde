using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Dravoto.SelteNor.Lib.MarkupExtensions;
using Dravoto.SelteNor.ViewModels.Constants;
using Dravoto.SelteNor.Controls;

namespace Dravoto.SelteNor.Styles
{
    public partial class ControlsResourceDictionary : ResourceDictionary
    {
        private sealed partial class bn
        {
            /// <summary>
            /// Builds one picker row: count badge in an Auto column, text in a Star column that
            /// takes the remaining width, and the photo status icon in an Auto column.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // A transparent background lets the list's own selection and background colours
                // show through.
                var grid = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    ColumnSpacing = 0d,
                    RowSpacing = 0d
                };
                grid.SetDynamicResource(Layout.PaddingProperty, "listPickerItemPadding");
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // The badge has no column set, so it sits in column 0 by default; the column set
                // on countLabel has no effect because the label is the frame's content, not a grid
                // child.
                var countFrame = new Frame
                {
                    Style = GetStaticResource("ListPickerCountFrame") as Style
                };

                var countLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = GetStaticResource("ListPickerCount") as Style
                };
                Grid.SetColumn(countLabel, 0);
                // Both count colours come from the same converter and differ only by parameter, so
                // the badge background and text always follow the same Status value.
                countLabel.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Status", converter: GetStaticResource("itemStatusToColor") as IValueConverter, converterParameter: "CountBackColor"));
                // "##0" prints at least one digit, so a count of 0 shows "0" and not an empty
                // badge; a count of 1234 is still shown in full.
                countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0:##0}"));
                countLabel.SetBinding(Label.TextColorProperty,
                    new Binding("Status", converter: GetStaticResource("itemStatusToColor") as IValueConverter, converterParameter: "CountForeColor"));

                countFrame.Content = countLabel;
                grid.Children.Add(countFrame);

                var textLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = GetStaticResource("ListPickerText") as Style
                };
                Grid.SetColumn(textLabel, 1);
                textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
                grid.Children.Add(textLabel);

                var statusFrame = new Frame
                {
                    Style = GetStaticResource("ListPickerStatusFrame") as Style
                };
                Grid.SetColumn(statusFrame, 2);
                // When the converter hides this frame, the Auto column collapses and the text
                // label takes its width.
                statusFrame.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("PhotoStatus", converter: GetStaticResource("photoStatusToVisible") as IValueConverter));

                var statusIcon = new Image
                {
                    Style = GetStaticResource("ListPickerIcon") as Style
                };
                statusIcon.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("PhotoStatus", converter: GetStaticResource("photoStatusToColor") as IValueConverter, converterParameter: "PickerIconBackColor"));
                statusIcon.SetBinding(Image.SourceProperty,
                    new Binding("PhotoStatus", converter: GetStaticResource("photoStatusToIcon") as IValueConverter));

                statusFrame.Content = statusIcon;
                grid.Children.Add(statusFrame);

                return new ViewCell { View = grid };
            }

            /// <summary>
            /// Looks a key up in each dictionary of parentValues in order, then in the application
            /// resources; the first match wins, so a nearer dictionary shadows the app-wide one.
            /// Returns null when no one defines the key.
            /// </summary>
            private object GetStaticResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
                            return value;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                return null;
            }
        }
    }
}
