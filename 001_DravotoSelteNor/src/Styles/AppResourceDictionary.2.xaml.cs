using Newtonsoft.Json.Linq;
using MagicGradients;
using MagicGradients.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppResourceDictionary : ResourceDictionary
    {
        public AppResourceDictionary()
        {
            InitializeComponent();
        }

        private ControlTemplate CreateGradientBackgroundTemplate()
        {
            return new ControlTemplate(() =>
            {
                // -45 degrees runs the gradient diagonally; dark holds until 0.6 of the way along,
                // leaving the light colour a shorter final band.
                var gradient = new LinearGradient { Angle = -45d };
                gradient.Stops.Add(CreateStop("0", "BrandDarkColor"));
                gradient.Stops.Add(CreateStop("0.6", "BrandMidColor"));
                gradient.Stops.Add(CreateStop("1", "BrandLightColor"));

                var gradientView = new GradientView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    GradientSource = gradient
                };

                var grid = new Grid();
                // Grid children stack in the order added, so the gradient goes in first and paints
                // behind the page content that fills the ContentPresenter.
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
                // The colour is read when each cell is built, not bound, so later resource changes
                // do not reach existing cells.
                label.TextColor = GetResourceColor("BrandDarkColor");

                var layout = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand };
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            });
        }

        private GradientStop CreateStop(string offset, string colorKey)
        {
            var stop = new GradientStop();
            // Offset is converted from its invariant-culture string form rather than assigned
            // directly, so "0.6" parses the same under any device culture.
            stop.SetValue(GradientStop.OffsetProperty, new OffsetTypeConverter().ConvertFromInvariantString(offset));
            stop.Color = GetResourceColor(colorKey);
            return stop;
        }

        /// <summary>
        /// Looks in this dictionary first, then in the application's resources; an absent key or a
        /// non-Color value yields Color.Default instead of throwing.
        /// </summary>
        private Color GetResourceColor(string key)
        {
            if (TryGetValue(key, out var value) && value is Color color)
                return color;

            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue(key, out var appValue)
                && appValue is Color appColor)
                return appColor;

            return Color.Default;
        }
    }
}
