/*
 * Supplies the app's shared resources. It adds code-built list-cell templates on top of the
 * resources loaded from XAML. The templates construct Xamarin.Forms views in code: a record row
 * with an Open button, a plain name row, a framed code row, and a brand-colour gradient
 * background. Colours come from this dictionary first, then from the application resources, and
 * otherwise fall back to Color.Default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MagicGradients;
using MagicGradients.Xaml;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GradientStop = MagicGradients.GradientStop;

using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Helpers;
using Dravoto.SelteNor.Lib.MarkupExtensions;

namespace Dravoto.SelteNor.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppResourceDictionary : ResourceDictionary
    {
        public AppResourceDictionary()
		{
			// XAML resources load first so that the brand colours and styles the templates look up
			// are present when their factory lambdas later run.
			InitializeComponent();
			// Each template's lambda runs once per cell, so its colours are read at that time
			// rather than here.
			Add("RecordCellTemplate", CreateRecordCellTemplate());
			Add("LookupItemTemplate", CreateNameCellTemplate());
		}

        private ControlTemplate CreateGradientBackgroundTemplate()
        {
            // The Grid's children share one cell. The gradient is added first, so it is drawn
            // behind the ContentPresenter that shows the templated page's content.
            return new ControlTemplate(() =>
            {
                var gradient = new LinearGradient { Angle = -45d };
                // Going from dark to mid to light, the mid colour is placed at 60% along the -45
                // degree line.
                gradient.Stops.Add(CreateStop("0", "BrandDarkColor"));
                gradient.Stops.Add(CreateStop("0.6", "BrandMidColor"));
                gradient.Stops.Add(CreateStop("1", "BrandLightColor"));

                var gradientView = new GradientView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    GradientSource = gradient
                };

                var grid = new Grid();
                grid.Children.Add(gradientView);
                grid.Children.Add(new ContentPresenter());
                return grid;
            });
        }

        private DataTemplate CreateNameCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "Name");
                // This lookup goes through GetResourceColor. An unknown key therefore leaves the
                // default colour instead of throwing.
                label.TextColor = GetResourceColor("BrandDarkColor");

                var layout = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand };
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            });
        }

        private GradientStop CreateStop(string offset, string colorKey)
        {
            var stop = new GradientStop();
            // Offsets are parsed with the invariant culture, so "0.6" reads as 0.6 even where the
            // current culture uses a decimal comma.
            stop.SetValue(GradientStop.OffsetProperty, new OffsetTypeConverter().ConvertFromInvariantString(offset));
            stop.Color = GetResourceColor(colorKey);
            return stop;
        }

        private Color GetResourceColor(string key)
        {
            // This dictionary is checked before the application resources. A local Color with the
            // same key therefore wins, and a non-Color value under the key is passed over.
            if (TryGetValue(key, out var value) && value is Color color)
                return color;

            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue(key, out var appValue)
                && appValue is Color appColor)
                return appColor;

            return Color.Default;
        }

        private DataTemplate CreateRecordCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 20,
                    TextColor = (Color)this["BrandDarkColor"]
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var locatorLabel = new Label
                {
                    FontSize = 16,
                    TextColor = (Color)this["BrandMidColor"]
                };
                locatorLabel.SetBinding(Label.TextProperty, "RecordLocator");

                var textStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Children = { nameLabel, locatorLabel }
                };

                var openButton = new Button
                {
                    Margin = new Thickness(0, 0, 20, 0),
                    Text = "Open",
                    VerticalOptions = LayoutOptions.Center
                };
                openButton.SetBinding(Button.CommandProperty, "OpenCommand");
                // Both bindings resolve against the row's item, so tapping runs that item's
                // OpenCommand with its own Code.
                openButton.SetBinding(Button.CommandParameterProperty, "Code");
                // A dynamic resource resolves the style by key and re-applies it if the
                // PrimaryTextButton entry is replaced.
                openButton.SetDynamicResource(VisualElement.StyleProperty, "PrimaryTextButton");

                var rowStack = new StackLayout
                {
                    Padding = new Thickness(2),
                    Orientation = StackOrientation.Horizontal,
                    Children = { textStack, openButton }
                };

                return new ViewCell { View = rowStack };
            });
        }

        private static DataTemplate CreateCodeItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                label.SetDynamicResource(VisualElement.StyleProperty, "ItemTemplateLabel");
                label.SetBinding(Label.TextProperty, "Code");

                var frame = new Frame
                {
                    Content = label
                };
                // Both the label and the frame take their styles from dynamic resource keys, so
                // their look is set by those style entries and not here.
                frame.SetDynamicResource(VisualElement.StyleProperty, "ItemTemplateFrame");

                var contentView = new ContentView
                {
                    Padding = new Thickness(0),
                    Content = frame
                };

                return new ViewCell
                {
                    View = contentView
                };
            });
        }
    }
}
