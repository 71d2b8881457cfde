using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Dravoto.SelteNor.Styles
{
    public partial class ControlsResourceDictionary : ResourceDictionary
    {
        private sealed partial class bh
        {
            /// <summary>
            /// Builds a new ViewCell on every call, so each list row gets its own element tree and
            /// bindings.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();
                var nameScope = new NameScope();
                // Registers the name scope on the cell so the value target provider can resolve
                // references against it.
                NameScope.SetNameScope(viewCell, nameScope);

                var converterProperty = typeof(Binding).GetRuntimeProperty(nameof(Binding.Converter));

                XmlNamespaceResolver CreateNamespaceResolver()
                {
                    var resolver = new XmlNamespaceResolver();
                    resolver.Add("", "http://xamarin.com/schemas/2014/forms");
                    resolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                    resolver.Add("controls", "clr-namespace:Dravoto.SelteNor.Controls");
                    resolver.Add("lib", "clr-namespace:Dravoto.SelteNor.Lib");
                    resolver.Add("local", "clr-namespace:Dravoto.SelteNor.Lib.MarkupExtensions");
                    resolver.Add("skia", "clr-namespace:SkiaSharp.Views.Forms;assembly=SkiaSharp.Views.Forms");
                    resolver.Add("theme", "clr-namespace:Dravoto.SelteNor.Styles");
                    resolver.Add("const", "clr-namespace:Dravoto.SelteNor.ViewModels.Constants");
                    resolver.Add("vm", "clr-namespace:Dravoto.SelteNor.ViewModels.PhotoLogViewModels");
                    resolver.Add("xam", "clr-namespace:Xamarin.Forms;assembly=Xamarin.Forms.Core");
                    return resolver;
                }

                // Resolves a StaticResource the way XAML markup would. The line and column values
                // only feed the line-info service, which locates lookup errors in the markup.
                object ProvideStaticResource(string key, object targetProperty, int line, int column, object[] ancestors)
                {
                    // Ancestors come first, innermost element outward, and the shared parentValues
                    // follow, so the static resource lookup walks from the row's own elements up
                    // to the enclosing dictionary.
                    var parents = new object[ancestors.Length + parentValues.Length];
                    Array.Copy(ancestors, 0, parents, 0, ancestors.Length);
                    Array.Copy(parentValues, 0, parents, ancestors.Length, parentValues.Length);
                    var valueTarget = new SimpleValueTargetProvider(parents, targetProperty, nameScope);
                    var serviceProvider = new XamlServiceProvider();
                    serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
                    serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
                    // The type resolver maps the prefixes declared in CreateNamespaceResolver onto
                    // this assembly's types. A new resolver is built for each lookup.
                    serviceProvider.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(CreateNamespaceResolver(), typeof(bh).GetTypeInfo().Assembly));
                    serviceProvider.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(line, column)));
                    return ((IMarkupExtension)new StaticResourceExtension { Key = key }).ProvideValue(serviceProvider);
                }

                var grid = new Grid();
                // Uses a dynamic resource, not a static one, so the padding follows any later
                // replacement of "listPickerItemPadding".
                grid.SetDynamicResource(Layout.PaddingProperty, "listPickerItemPadding");
                grid.BackgroundColor = Color.Transparent;
                grid.ColumnSpacing = 0.0;
                grid.RowSpacing = 0.0;
                // There is one auto-height row. The two auto columns size to the badge and the
                // icon, and the star column gives the text all the remaining width.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var countFrame = new Frame();
                var countLabel = new Label();
                countFrame.Style = (Style)ProvideStaticResource("ListPickerCountFrame", VisualElement.StyleProperty, 640, 24,
                    new object[] { countFrame, grid, viewCell });
                Grid.SetColumn(countLabel, 0);
                // The same "itemStatusToColor" converter is looked up again for the foreground
                // binding. The converterParameter ("CountBackColor" or "CountForeColor") selects
                // which colour it returns for a given Status.
                var countBackConverter = (IValueConverter)ProvideStaticResource("itemStatusToColor", converterProperty, 643, 25,
                    new object[] { countLabel, countFrame, grid, viewCell });
                countLabel.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Status", converter: countBackConverter, converterParameter: "CountBackColor"));
                countLabel.HorizontalTextAlignment = TextAlignment.Center;
                // The style is applied after the explicit HorizontalTextAlignment. Values set
                // directly on the label still take precedence over any setters in the style.
                countLabel.Style = (Style)ProvideStaticResource("ListPickerCount", VisualElement.StyleProperty, 645, 25,
                    new object[] { countLabel, countFrame, grid, viewCell });
                // The "##0" format always shows at least one digit: 0 gives "0", 7 gives "7" and
                // 1234 gives "1234".
                countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0:##0}"));
                var countForeConverter = (IValueConverter)ProvideStaticResource("itemStatusToColor", converterProperty, 647, 25,
                    new object[] { countLabel, countFrame, grid, viewCell });
                countLabel.SetBinding(Label.TextColorProperty,
                    new Binding("Status", converter: countForeConverter, converterParameter: "CountForeColor"));
                countLabel.VerticalTextAlignment = TextAlignment.Center;
                countFrame.Content = countLabel;
                grid.Children.Add(countFrame);

                var textLabel = new Label();
                Grid.SetColumn(textLabel, 1);
                textLabel.HorizontalTextAlignment = TextAlignment.Start;
                textLabel.Style = (Style)ProvideStaticResource("ListPickerText", VisualElement.StyleProperty, 653, 21,
                    new object[] { textLabel, grid, viewCell });
                textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
                textLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(textLabel);

                var statusFrame = new Frame();
                var statusIcon = new Image();
                Grid.SetColumn(statusFrame, 2);
                var visibleConverter = (IValueConverter)ProvideStaticResource("photoStatusToVisible", converterProperty, 658, 21,
                    new object[] { statusFrame, grid, viewCell });
                // Visibility is bound on the frame rather than the image, so the whole status cell
                // in column 2 appears or disappears together.
                statusFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("PhotoStatus", converter: visibleConverter));
                statusFrame.Style = (Style)ProvideStaticResource("ListPickerStatusFrame", VisualElement.StyleProperty, 659, 21,
                    new object[] { statusFrame, grid, viewCell });
                var iconBackConverter = (IValueConverter)ProvideStaticResource("photoStatusToColor", converterProperty, 661, 25,
                    new object[] { statusIcon, statusFrame, grid, viewCell });
                // The background colour, the image source and the visibility all derive from the
                // single PhotoStatus value, so the three stay consistent when it changes.
                statusIcon.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("PhotoStatus", converter: iconBackConverter, converterParameter: "PickerIconBackColor"));
                var iconConverter = (IValueConverter)ProvideStaticResource("photoStatusToIcon", converterProperty, 662, 25,
                    new object[] { statusIcon, statusFrame, grid, viewCell });
                statusIcon.SetBinding(Image.SourceProperty, new Binding("PhotoStatus", converter: iconConverter));
                statusIcon.Style = (Style)ProvideStaticResource("ListPickerIcon", VisualElement.StyleProperty, 663, 25,
                    new object[] { statusIcon, statusFrame, grid, viewCell });
                statusFrame.Content = statusIcon;
                grid.Children.Add(statusFrame);

                // The grid becomes the cell's view only after all its children are built and
                // bound.
                viewCell.View = grid;
                return viewCell;
            }
        }
    }
}
