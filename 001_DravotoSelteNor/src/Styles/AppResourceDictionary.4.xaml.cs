using Xamarin.Forms.Xaml;


using Xamarin.Forms;

using Newtonsoft.Json;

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
            InitializeComponent();
        }

        private static DataTemplate CreateCodeItemTemplate()
        {
            // The factory runs once per realized row, so each cell gets its own label, frame and
            // wrapper and none are shared between rows.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // SetDynamicResource keeps the style bound to the "ItemTemplateLabel" key, so
                // swapping that resource at runtime restyles rows already shown, unlike a one-time
                // StaticResource lookup.
                label.SetDynamicResource(VisualElement.StyleProperty, "ItemTemplateLabel");
                // Binds to each item's "Code" property through the row's BindingContext.
                label.SetBinding(Label.TextProperty, "Code");

                var frame = new Frame
                {
                    Content = label
                };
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
