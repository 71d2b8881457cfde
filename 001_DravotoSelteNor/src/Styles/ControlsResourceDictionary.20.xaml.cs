using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace Dravoto.SelteNor.Styles {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Styles\\ControlsResourceDictionary.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ControlsResourceDictionary : global::Xamarin.Forms.ResourceDictionary {
        
        public ControlsResourceDictionary() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Every resource used by the cell must resolve through this lookup, either here or in the
        /// application resources, before the cell is built.
        /// </summary>
        private object FindStaticResource(string key) {
            if (this.TryGetValue(key, out var value))
                return value;
            // Falls back to the application-wide resources when this dictionary lacks the key;
            // returns null only when there is no current Application, and the indexer throws if
            // the application dictionary also lacks the key.
            return Application.Current?.Resources[key];
        }

        /// <summary>
        /// Builds one list-picker row of three columns: a framed count, the item text, and a framed
        /// photo-status icon.
        /// </summary>
        private ViewCell CreateListPickerItemCell() {
            var grid = new Grid {
                Padding = new Thickness(2d),
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 0d,
                RowSpacing = 0d
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The Auto columns size to the count and icon frames, and the Star middle column gives
            // the text whatever width remains.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var countFrame = new Frame {
                CornerRadius = 0f,
                Style = (Style)FindStaticResource("ListPickerCountFrame")
            };

            var countLabel = new Label();
            Grid.SetColumn(countLabel, 0);
            // Background and text colour share one converter, told apart only by the parameter, so
            // both converter parameters must stay in step with the converter.
            countLabel.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("Status",
                    converter: (IValueConverter)FindStaticResource("itemStatusToColor"),
                    converterParameter: "CountBackColor"));
            countLabel.HorizontalTextAlignment = TextAlignment.Center;
            countLabel.Style = (Style)FindStaticResource("ListPickerCount");
            // The format prints at least one digit, so a count of 0 shows as "0" rather than
            // blank, and 5 shows as "5".
            countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0:##0}"));
            countLabel.SetBinding(Label.TextColorProperty,
                new Binding("Status",
                    converter: (IValueConverter)FindStaticResource("itemStatusToColor"),
                    converterParameter: "CountForeColor"));
            countLabel.VerticalTextAlignment = TextAlignment.Center;
            countFrame.Content = countLabel;
            grid.Children.Add(countFrame);

            var textLabel = new Label();
            Grid.SetColumn(textLabel, 1);
            textLabel.HorizontalTextAlignment = TextAlignment.Start;
            textLabel.Style = (Style)FindStaticResource("SelectedPickerText");
            textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
            textLabel.VerticalTextAlignment = TextAlignment.Center;
            grid.Children.Add(textLabel);

            var statusFrame = new Frame();
            Grid.SetColumn(statusFrame, 2);
            statusFrame.CornerRadius = 0f;
            // Hiding the frame hides its icon too, so the icon bindings need no visibility rule of
            // their own.
            statusFrame.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("PhotoStatus",
                    converter: (IValueConverter)FindStaticResource("photoStatusToVisible")));
            statusFrame.Style = (Style)FindStaticResource("ListPickerStatusFrame");

            var statusIcon = new Image();
            statusIcon.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("PhotoStatus",
                    converter: (IValueConverter)FindStaticResource("photoStatusToColor"),
                    converterParameter: "PickerIconBackColor"));
            statusIcon.SetBinding(Image.SourceProperty,
                new Binding("PhotoStatus",
                    converter: (IValueConverter)FindStaticResource("photoStatusToIcon")));
            statusIcon.Style = (Style)FindStaticResource("ListPickerIcon");
            statusFrame.Content = statusIcon;
            grid.Children.Add(statusFrame);

            return new ViewCell { View = grid };
        }
    }
}
