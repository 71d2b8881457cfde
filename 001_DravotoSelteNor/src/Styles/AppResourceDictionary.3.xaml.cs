using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MagicGradients;
using SkiaSharp;

using Dravoto.SelteNor.Helpers;
using Dravoto.SelteNor.Lib.MarkupExtensions;

namespace Dravoto.SelteNor.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppResourceDictionary : ResourceDictionary
    {
        private DataTemplate CreateRecordCellTemplate()
        {
            // The factory runs once per realized cell, so each row gets its own controls; the
            // colours are read from this dictionary when the cell is built and a later change to
            // those keys does not reach existing rows.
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

                // StartAndExpand lets the text take the spare width, keeping the button at the
                // right edge.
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
                // Both bindings resolve against the row's BindingContext, so the command receives
                // that same record's Code as its parameter.
                openButton.SetBinding(Button.CommandProperty, "OpenCommand");
                openButton.SetBinding(Button.CommandParameterProperty, "Code");
                // A dynamic resource keeps the button following later replacements of the
                // PrimaryTextButton style, unlike the colours above.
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
    }
}
