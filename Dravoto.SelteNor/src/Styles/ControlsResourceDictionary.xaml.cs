/*
 * Extends a XAML-loaded resource dictionary with item templates, cell builders and font setters
 * made in code. The constructor first loads the XAML part. It then registers seven DataTemplates:
 * three build their views through instance methods, and four create a nested builder whose
 * parentValues array holds only this dictionary, so that builder looks up styles and converters
 * here before falling back to the application's resources. Next it appends a font family setter to
 * four keyed styles and, on iOS or Android, font size setters derived from application-level
 * sizes. Each builder creates a new view tree on every call, and controls added later to a grid
 * draw above earlier ones, which is why each tap button comes last.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XE = Xamarin.Essentials;
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Lib.MarkupExtensions;
using System;
using System.Reflection;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;
using System.Collections.Generic;
using Dravoto.Models;
using Dravoto.SelteNor.ViewModels.Constants;
using Xamarin.Forms.Xaml.Diagnostics;
using Xamarin.Essentials;
using Color = Xamarin.Forms.Color;
using System.CodeDom.Compiler;
using System.Dynamic;

namespace Dravoto.SelteNor.Styles {
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ControlsResourceDictionary : global::Xamarin.Forms.ResourceDictionary {
        // The four styles the constructor adds setters to, by their keys in the XAML.
        private Style BorderlessEntryStyle => (Style)this["BorderlessEntryStyle"];
        /// <summary>
        /// Each access reads the dictionary again, so these only work once InitializeComponent has
        /// added the keys. A missing key throws from the indexer, and a value that is not a Style
        /// fails the cast.
        /// </summary>
        private Style EntryStyle => (Style)this["EntryStyle"];
        private Style PickerStyle => (Style)this["PickerStyle"];
        private Style EditorStyle => (Style)this["EditorStyle"];

        /// <summary>
        /// Order matters: InitializeComponent must run before the Add calls and the style
        /// properties, because the styles and converters read by key come from the XAML part.
        /// Application.Current must already exist and its resources must already hold
        /// OpenSansRegular, FontSizeSmall and FontSizeMicro, or the lookups below throw. So this
        /// dictionary can only be built after those application resources are in place.
        /// </summary>
        public ControlsResourceDictionary()
        {
            InitializeComponent();
            // The lambda runs each time the template creates content, giving every item its own
            // builder whose parentValues holds only this dictionary, so its resource lookups
            // search here first. Add throws if the XAML part already defines the same key.
            Add("PhotoTileTemplate", new DataTemplate(() => new PhotoTileTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));
            // Method-group templates: LoadCaptureTileTemplate and LoadFilterButtonTemplate read
            // resources through this dictionary's indexer, while CreateCaptureCarouselItem uses
            // FindResource with its application fallback.
            Add("CaptureTileTemplate", new DataTemplate(LoadCaptureTileTemplate));
            Add("FilterButtonTemplate", new DataTemplate(LoadFilterButtonTemplate));
            Add("CaptureCarouselItemTemplate", new DataTemplate(CreateCaptureCarouselItem));
            // PickerItemTemplate and InversePickerItemTemplate both yield a bare Grid rather than
            // a ViewCell.
            Add("PickerItemTemplate", new DataTemplate(() => new PickerItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));
            Add("InversePickerItemTemplate", new DataTemplate(() => new InversePickerItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));
            // PickerTileTemplate also yields a Grid. Its lookups throw when a key is missing,
            // whereas InversePickerItemTemplate's lookups return null instead.
            Add("PickerTileTemplate", new DataTemplate(() => new PickerTileTemplate { parentValues = new object[] { this } }.LoadDataTemplate()));

            // The same font family, read from the application resources for each setter, is added
            // to all four styles on every platform.
            BorderlessEntryStyle.Setters.Add(new Setter()
            {
                Property = Entry.FontFamilyProperty,
                Value = Application.Current.Resources["OpenSansRegular"]
            });

            EntryStyle.Setters.Add(new Setter()
            {
                Property = Entry.FontFamilyProperty,
                Value = Application.Current.Resources["OpenSansRegular"]
            });

            PickerStyle.Setters.Add(new Setter()
            {
                Property = Picker.FontFamilyProperty,
                Value = Application.Current.Resources["OpenSansRegular"]
            });

            EditorStyle.Setters.Add(new Setter()
            {
                Property = Editor.FontFamilyProperty,
                Value = Application.Current.Resources["OpenSansRegular"]
            });

            // Font sizes are derived per platform from the application's FontSizeSmall and
            // FontSizeMicro values, which must be boxed doubles or the casts throw. On iOS every
            // size gets 4.0 added: with FontSizeSmall 12 the Entry, Picker and Editor sizes become
            // 16, and with FontSizeMicro 10 the Label font size setters become 14. Platforms other
            // than iOS and Android get no size setters, so the styles keep whatever sizes the XAML
            // gave them.
            if (XE.DeviceInfo.Platform == XE.DevicePlatform.iOS) {
                BorderlessEntryStyle.Setters.Add(new Setter()
                {
                    Property = Entry.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                EntryStyle.Setters.Add(new Setter()
                {
                    Property = Entry.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                PickerStyle.Setters.Add(new Setter()
                {
                    Property = Picker.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                EditorStyle.Setters.Add(new Setter()
                {
                    Property = Editor.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                // These setters target Label.FontSizeProperty on the three input styles, with the
                // micro size plus 4.0. EditorStyle gets no such setter in either branch.
                BorderlessEntryStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeMicro"]) + 4.0
                });

                EntryStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeMicro"]) + 4.0
                });

                PickerStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeMicro"]) + 4.0
                });
            }
            else if (XE.DeviceInfo.Platform == XE.DevicePlatform.Android)
            {
                // On Android the Entry and Editor sizes still get 4.0 added (FontSizeSmall 12
                // gives 16), but the picker size and every Label size setter use the raw resource
                // value.
                BorderlessEntryStyle.Setters.Add(new Setter()
                {
                    Property = Entry.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                EntryStyle.Setters.Add(new Setter()
                {
                    Property = Entry.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                // Unlike on iOS, the picker keeps FontSizeSmall unchanged: 12 stays 12 while the
                // entry beside it shows 16.
                PickerStyle.Setters.Add(new Setter()
                {
                    Property = Picker.FontSizeProperty,
                    Value = (double)Application.Current.Resources["FontSizeSmall"]
                });

                EditorStyle.Setters.Add(new Setter()
                {
                    Property = Editor.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                // The micro size is used as is here, so FontSizeMicro 10 gives 10 where iOS gives
                // 14.
                BorderlessEntryStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = (double)Application.Current.Resources["FontSizeMicro"]
                });

                EntryStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = (double)Application.Current.Resources["FontSizeMicro"]
                });

                PickerStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = (double)Application.Current.Resources["FontSizeMicro"]
                });
            }
        }

        /// <summary>
        /// Builds one capture tile: a framed four-row, three-column grid with a full-size photo
        /// underneath, header and footer bands over it, a status icon in the bottom-right cell and
        /// a transparent button on top. Resources come from this dictionary's indexer, so a missing
        /// key throws while the tile is built rather than when the dictionary loads.
        /// </summary>
        internal object LoadCaptureTileTemplate()
        {
            var tileFrame = new Frame
            {
                Style = (Style)this["TileInnerFrame"]
            };
            // Size comes from the nearest SectionBrowserView ancestor, not from the item, so every
            // tile inside that view shares its TileWidth and TileHeight. Without such an ancestor
            // these two bindings have no source to read.
            tileFrame.SetBinding(VisualElement.WidthRequestProperty,
                new Binding("TileWidth", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SectionBrowserView))));
            tileFrame.SetBinding(VisualElement.HeightRequestProperty,
                new Binding("TileHeight", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SectionBrowserView))));

            var layoutGrid = new Grid
            {
                Style = (Style)this["TileLayoutGrid"]
            };
            // Rows are Auto, Auto, Star, Auto: row 0 carries the header, row 3 the footer, and the
            // Star row takes whatever height remains between them. Columns are Auto, Star, Auto,
            // so column 2 can hold the status icon at the right edge.
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Photo
            var tileImage = new Image();
            // The image spans every row and column and is added first, so it sits beneath all
            // later children.
            Grid.SetRow(tileImage, 0);
            Grid.SetRowSpan(tileImage, 4);
            Grid.SetColumn(tileImage, 0);
            Grid.SetColumnSpan(tileImage, 3);
            // OneTime bindings read Code and ExportRotate once, when the context is set, so later
            // changes to either value on the item do not refresh the image or its rotation. The
            // parameters tell the shared converters which output to produce.
            tileImage.SetBinding(Image.SourceProperty,
                new Binding("Code", BindingMode.OneTime, (IValueConverter)this["CodeToTileImage"], "CaptureTile"));
            tileImage.SetBinding(VisualElement.RotationProperty,
                new Binding("ExportRotate", BindingMode.OneTime, (IValueConverter)this["RotationToLocalTransform"], "Rotation"));
            tileImage.Style = (Style)this["TileImage"];
            layoutGrid.Children.Add(tileImage);

            // Header band with title and sequence
            var headerFrame = new Frame
            {
                Margin = new Thickness(0),
                CornerRadius = 0f,
                Padding = new Thickness(4)
            };
            // The header frame covers row 0 across all three columns. Its colour is a dynamic
            // resource, so a change to photoTileOverlayBackgroundColor in the resources repaints
            // tiles already built.
            Grid.SetRow(headerFrame, 0);
            Grid.SetColumn(headerFrame, 0);
            Grid.SetColumnSpan(headerFrame, 3);
            headerFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "photoTileOverlayBackgroundColor");

            var headerGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(2),
                BackgroundColor = Color.Transparent
            };

            // Both labels go into headerGrid without a row or column, so they share its single
            // cell. The title keeps the default alignment while the sequence label is
            // right-aligned, which places them at opposite ends of the band.
            var titleLabel = new Label
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Style = (Style)this["PhotoTileTextLabel"]
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title", BindingMode.OneTime));
            headerGrid.Children.Add(titleLabel);

            var sequenceLabel = new Label
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)this["PhotoTileTextLabel"]
            };
            sequenceLabel.SetBinding(Label.TextProperty, new Binding("Sequence", BindingMode.OneTime));
            headerGrid.Children.Add(sequenceLabel);

            headerFrame.Content = headerGrid;
            layoutGrid.Children.Add(headerFrame);

            // Footer band
            var footerBackground = new BoxView();
            // The footer background and the footer label both fill row 3 across the full width.
            // The BoxView is added first so the label draws over it.
            Grid.SetRow(footerBackground, 3);
            Grid.SetColumn(footerBackground, 0);
            Grid.SetColumnSpan(footerBackground, 3);
            footerBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "photoTileOverlayBackgroundColor");
            layoutGrid.Children.Add(footerBackground);

            var footerLabel = new Label
            {
                Style = (Style)this["TileFooterLabel"],
                VerticalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(footerLabel, 3);
            Grid.SetColumn(footerLabel, 0);
            Grid.SetColumnSpan(footerLabel, 3);
            // The format string is fetched each time a tile is built and used as the binding's
            // StringFormat, so the footer shows CapturedDateTime in that format, read once.
            var dateTimeFormat = (string)new StringResourceExtension { Resource = "TileDateTimeFormat" }.ProvideValue(null);
            footerLabel.SetBinding(Label.TextProperty,
                new Binding("CapturedDateTime", BindingMode.OneTime, stringFormat: dateTimeFormat));
            layoutGrid.Children.Add(footerLabel);

            // Added after the footer label, the icon in column 2 draws above the label's right
            // end. Unlike the other bindings here, its OneWay binding updates the icon whenever
            // ReviewStatus raises a change.
            var statusIcon = new Image();
            Grid.SetRow(statusIcon, 3);
            Grid.SetColumn(statusIcon, 2);
            statusIcon.SetBinding(Image.SourceProperty,
                new Binding("ReviewStatus", BindingMode.OneWay, (IValueConverter)this["PhotoStatusToIcon"]));
            statusIcon.Style = (Style)this["PhotoTileIcon"];
            layoutGrid.Children.Add(statusIcon);

            // Tap area over the whole tile
            var tapButton = new Button
            {
                BackgroundColor = Color.Transparent
            };
            // With row and column left at 0 and spans of 4 and 3, the transparent button covers
            // the entire tile. Because it is the last child, it receives taps ahead of the
            // controls under it and runs the item's TileTapCommand with the item's Code.
            Grid.SetRowSpan(tapButton, 4);
            Grid.SetColumnSpan(tapButton, 3);
            tapButton.SetBinding(Button.CommandProperty, new Binding("TileTapCommand"));
            tapButton.SetBinding(Button.CommandParameterProperty, new Binding("Code"));
            layoutGrid.Children.Add(tapButton);

            tileFrame.Content = layoutGrid;
            return tileFrame;
        }

        private sealed partial class StaticResourceListPickerItemCell
        {
            /// <summary>
            /// Objects searched after each element's own ancestors when a static resource is
            /// resolved. The array must be non-null before LoadDataTemplate runs, because
            /// ProvideStaticResource reads its Length.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Builds a ViewCell holding a one-row, three-column grid: a count badge, the item text
            /// and an optional status icon. Every style and converter is resolved through
            /// StaticResourceExtension with a hand-built service provider, so lookups walk a parent
            /// chain and fall back the way a XAML static resource does.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();
                // The cell gets its own name scope, which is handed to each value target created
                // below.
                var nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);

                // PropertyInfo for Binding.Converter. It is passed as the target property when the
                // resolved value is to become a binding's converter rather than a bindable
                // property value.
                var converterProperty = typeof(Binding).GetRuntimeProperty(nameof(Binding.Converter));

                // Maps the XAML prefixes to schema or CLR namespaces for the type resolver. A new
                // resolver is built on every lookup.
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

                // Resolves one key as a XAML StaticResource would. The ancestors array lists the
                // target element first and then its containers up to the cell. parentValues is
                // appended after them, so the search runs from the element outward and reaches
                // this dictionary before the application resources. line and column only feed the
                // IXmlLineInfoProvider service. When the key is found nowhere,
                // StaticResourceExtension throws rather than returning null.
                object ProvideStaticResource(string key, object targetProperty, int line, int column, object[] ancestors)
                {
                    // Example: for the count frame, ancestors holds countFrame, grid and viewCell
                    // and parentValues holds one dictionary, so parents has four entries in that
                    // order.
                    var parents = new object[ancestors.Length + parentValues.Length];
                    Array.Copy(ancestors, 0, parents, 0, ancestors.Length);
                    Array.Copy(parentValues, 0, parents, ancestors.Length, parentValues.Length);
                    // One value target answers both IProvideValueTarget and IReferenceProvider,
                    // giving the extension the parent chain, the target property and the cell's
                    // name scope.
                    var valueTarget = new SimpleValueTargetProvider(parents, targetProperty, nameScope);
                    var serviceProvider = new XamlServiceProvider();
                    serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
                    serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
                    // Type names in the markup are resolved against this assembly, using the
                    // prefix map above.
                    serviceProvider.Add(typeof(IXamlTypeResolver), new XamlTypeResolver(CreateNamespaceResolver(), typeof(StaticResourceListPickerItemCell).GetTypeInfo().Assembly));
                    serviceProvider.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(line, column)));
                    return new StaticResourceExtension { Key = key }.ProvideValue(serviceProvider);
                }

                // The padding comes from a dynamic resource, so a later change to
                // listPickerItemPadding reaches cells already built.
                var grid = new Grid();
                grid.SetDynamicResource(Layout.PaddingProperty, "listPickerItemPadding");
                grid.BackgroundColor = Color.Transparent;
                grid.ColumnSpacing = 0.0;
                grid.RowSpacing = 0.0;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var countFrame = new Frame();
                var countLabel = new Label();
                // Each element appears in its own ancestor array before it is placed in the tree,
                // so these arrays give the parent chain the elements will have once the cell is
                // assembled.
                countFrame.Style = (Style)ProvideStaticResource("ListPickerCountFrame", VisualElement.StyleProperty, 640, 24,
                    new object[] { countFrame, grid, viewCell });
                Grid.SetColumn(countLabel, 0);
                // The count colours follow the item's Status through itemStatusToColor, with
                // CountBackColor and CountForeColor choosing the background and text output.
                var countBackConverter = (IValueConverter)ProvideStaticResource("itemStatusToColor", converterProperty, 643, 25,
                    new object[] { countLabel, countFrame, grid, viewCell });
                countLabel.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Status", converter: countBackConverter, converterParameter: "CountBackColor"));
                countLabel.HorizontalTextAlignment = TextAlignment.Center;
                countLabel.Style = (Style)ProvideStaticResource("ListPickerCount", VisualElement.StyleProperty, 645, 25,
                    new object[] { countLabel, countFrame, grid, viewCell });
                // The custom format ##0 prints at least one digit, with no grouping or leading
                // zeros: 0 shows as 0, 7 as 7 and 1234 as 1234. A fractional count such as 2.6
                // would be rounded to 3.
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
                // The status frame is visible only while photoStatusToVisible maps PhotoStatus to
                // true.
                var visibleConverter = (IValueConverter)ProvideStaticResource("photoStatusToVisible", converterProperty, 658, 21,
                    new object[] { statusFrame, grid, viewCell });
                statusFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("PhotoStatus", converter: visibleConverter));
                statusFrame.Style = (Style)ProvideStaticResource("ListPickerStatusFrame", VisualElement.StyleProperty, 659, 21,
                    new object[] { statusFrame, grid, viewCell });
                // The icon's background and image both come from PhotoStatus, with
                // PickerIconBackColor selecting the colour output of photoStatusToColor.
                var iconBackConverter = (IValueConverter)ProvideStaticResource("photoStatusToColor", converterProperty, 661, 25,
                    new object[] { statusIcon, statusFrame, grid, viewCell });
                statusIcon.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("PhotoStatus", converter: iconBackConverter, converterParameter: "PickerIconBackColor"));
                var iconConverter = (IValueConverter)ProvideStaticResource("photoStatusToIcon", converterProperty, 662, 25,
                    new object[] { statusIcon, statusFrame, grid, viewCell });
                statusIcon.SetBinding(Image.SourceProperty, new Binding("PhotoStatus", converter: iconConverter));
                statusIcon.Style = (Style)ProvideStaticResource("ListPickerIcon", VisualElement.StyleProperty, 663, 25,
                    new object[] { statusIcon, statusFrame, grid, viewCell });
                statusFrame.Content = statusIcon;
                grid.Children.Add(statusFrame);

                viewCell.View = grid;
                return viewCell;
            }
        }

		private sealed partial class SelectedListPickerItemCell
		{
			/// <summary>
			/// Searched in order by FindResource. It must be non-null, because FindResource
			/// iterates it without a check.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Builds the same badge, text and status layout as the static-resource cell, but with
			/// a fixed padding of 2, square frame corners and the SelectedPickerText style for the
			/// text. Each key is resolved through FindResource instead of StaticResourceExtension.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					Padding = new Thickness(2),
					BackgroundColor = Color.Transparent,
					ColumnSpacing = 0,
					RowSpacing = 0
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				// CornerRadius is set locally, and a local value takes precedence over any corner
				// radius the ListPickerCountFrame style sets.
				var countFrame = new Frame
				{
					CornerRadius = 0,
					Style = (Style)FindResource("ListPickerCountFrame")
				};
				var countLabel = new Label();
				Grid.SetColumn(countLabel, 0);
				countLabel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Status",
					converter: (IValueConverter)FindResource("itemStatusToColor"),
					converterParameter: "CountBackColor"));
				countLabel.HorizontalTextAlignment = TextAlignment.Center;
				countLabel.Style = (Style)FindResource("ListPickerCount");
				countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0:##0}"));
				countLabel.SetBinding(Label.TextColorProperty, new Binding("Status",
					converter: (IValueConverter)FindResource("itemStatusToColor"),
					converterParameter: "CountForeColor"));
				countLabel.VerticalTextAlignment = TextAlignment.Center;
				countFrame.Content = countLabel;
				grid.Children.Add(countFrame);

				var textLabel = new Label
				{
					HorizontalTextAlignment = TextAlignment.Start,
					Style = (Style)FindResource("SelectedPickerText"),
					VerticalTextAlignment = TextAlignment.Center
				};
				Grid.SetColumn(textLabel, 1);
				textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
				grid.Children.Add(textLabel);

				var statusFrame = new Frame
				{
					CornerRadius = 0
				};
				Grid.SetColumn(statusFrame, 2);
				statusFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("PhotoStatus",
					converter: (IValueConverter)FindResource("photoStatusToVisible")));
				statusFrame.Style = (Style)FindResource("ListPickerStatusFrame");

				var statusIcon = new Image();
				statusIcon.SetBinding(VisualElement.BackgroundColorProperty, new Binding("PhotoStatus",
					converter: (IValueConverter)FindResource("photoStatusToColor"),
					converterParameter: "PickerIconBackColor"));
				statusIcon.SetBinding(Image.SourceProperty, new Binding("PhotoStatus",
					converter: (IValueConverter)FindResource("photoStatusToIcon")));
				statusIcon.Style = (Style)FindResource("ListPickerIcon");
				statusFrame.Content = statusIcon;
				grid.Children.Add(statusFrame);

				var viewCell = new ViewCell
				{
					View = grid
				};
				return viewCell;
			}

			/// <summary>
			/// Checks each parent in order, using a ResourceDictionary parent directly or a
			/// VisualElement parent's Resources, and returns the first hit; other kinds of entries
			/// are skipped. It then tries the application resources. A key found nowhere, or a null
			/// Application.Current, ends in KeyNotFoundException.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (var parent in parentValues)
				{
					var resources = parent as ResourceDictionary ?? (parent as VisualElement)?.Resources;
					if (resources != null && resources.TryGetValue(key, out var value))
						return value;
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}

        private sealed partial class PickerItemTemplate
        {
            /// <summary>
            /// May be null; FindStaticResource then goes straight to the application resources.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns a Grid, not a ViewCell. The row hides itself through IsFilteredIn. Unlike
            /// the list picker cells, its count colours follow PhotoStatus through
            /// photoStatusToColor rather than Status through itemStatusToColor.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                // Padding and IsVisible are set before the style is assigned. Local and dynamic
                // values win over the PhotoLogElementPickerGrid style's setters for the same
                // properties, so the order of these lines does not change the result.
                grid.SetDynamicResource(Layout.PaddingProperty, "listPickerItemPadding");
                grid.ColumnSpacing = 0;
                // IsVisible follows IsFilteredIn on the item, so a filtered-out item keeps its
                // place in the collection but its row is hidden.
                grid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFilteredIn"));
                grid.RowSpacing = 0;
                grid.Style = (Style)FindStaticResource("PhotoLogElementPickerGrid");
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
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
            /// Searches parentValues in order, using a ResourceDictionary parent itself or a
            /// VisualElement parent's Resources, then the application resources. It throws
            /// KeyNotFoundException when nothing matches, including when there is no current
            /// application.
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

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }

        private sealed partial class InversePickerItemTemplate
        {
            /// <summary>
            /// May be null. FindResource searches only the entries in it that are
            /// ResourceDictionary instances.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Same layout and bindings as PickerItemTemplate, swapping in the
            /// InversePhotoLogElementPickerGrid and InverseListPickerText styles.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                grid.SetDynamicResource(Layout.PaddingProperty, "listPickerItemPadding");
                grid.ColumnSpacing = 0;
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
                Grid.SetColumn(countLabel, 0);
                countLabel.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("PhotoStatus",
                        converter: (IValueConverter)FindResource("photoStatusToColor"),
                        converterParameter: "CountBackColor"));
                countLabel.HorizontalTextAlignment = TextAlignment.Center;
                countLabel.Style = (Style)FindResource("ListPickerCount");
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
            /// Checks each ResourceDictionary in parentValues, then the application resources, and
            /// returns null instead of throwing when the key is absent. A null style cast leaves
            /// the control unstyled, and a null converter passes PhotoStatus through unconverted,
            /// so an absent key shows up only as wrong colours or missing icons.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // VisualElement parents are not consulted here, unlike in
                        // PickerItemTemplate.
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

		/// <summary>
		/// Builds one filter button: a framed two-row grid with a selection marker behind a count
		/// label in row 0, an icon in row 1, and a transparent button on top. Resources come from
		/// this dictionary's indexer, so a missing key throws during the build.
		/// </summary>
		internal object LoadFilterButtonTemplate () {
            var filterButtonFrame = new Frame { Style = (Style)this["FilterButtonFrame"] };

            var filterButtonLayoutGrid = new Grid { Style = (Style)this["FilterButtonLayoutGrid"] };
            filterButtonLayoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            filterButtonLayoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            filterButtonLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            var selectedMarkerBoxView = new BoxView();
            Grid.SetRowSpan(selectedMarkerBoxView, 2);
            // The marker and the backgrounds of the count and the icon all map IsSelected through
            // ItemStatusToColor with FilterBackColor, so selection recolours all three together.
            // ItemStatusToColor differs in case from the itemStatusToColor key used by the list
            // cells, and lookups are case-sensitive.
            selectedMarkerBoxView.SetBinding(BoxView.ColorProperty, new Binding("IsSelected", BindingMode.Default, (IValueConverter)this["ItemStatusToColor"], "FilterBackColor"));
            filterButtonLayoutGrid.Children.Add(selectedMarkerBoxView);

            // Count label
            var filterButtonCountLabel = new Label { Style = (Style)this["FilterButtonCountLabel"] };
            filterButtonCountLabel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", BindingMode.Default, (IValueConverter)this["ItemStatusToColor"], "FilterBackColor"));
            filterButtonCountLabel.SetBinding(Label.TextProperty, new Binding("Count", BindingMode.OneWay));
            // Text colour uses the FilterTextColor output of the same converter, so text and
            // background switch together on selection.
            filterButtonCountLabel.SetBinding(Label.TextColorProperty, new Binding("IsSelected", BindingMode.Default, (IValueConverter)this["ItemStatusToColor"], "FilterTextColor"));
            filterButtonLayoutGrid.Children.Add(filterButtonCountLabel);

            var filterIconImage = new Image {  Style = (Style)this["FilterButtonIcon"] };
            filterIconImage.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", BindingMode.Default, (IValueConverter)this["ItemStatusToColor"], "FilterBackColor"));
            // The icon follows DisplayFilter through DisplayFilterToIcon and sits in row 1, below
            // the count.
            filterIconImage.SetBinding(Image.SourceProperty, new Binding("DisplayFilter", BindingMode.OneWay, (IValueConverter)this["DisplayFilterToIcon"]));
            Grid.SetRow(filterIconImage, 1);
            filterButtonLayoutGrid.Children.Add(filterIconImage);

            var filterSelectButton = new Button
            {
                BackgroundColor = Color.Transparent
            };
            // Spanning both rows, the last-added button overlays the whole grid and runs the
            // item's Command with its Code.
            Grid.SetRowSpan(filterSelectButton, 2);
            filterSelectButton.SetBinding(Button.CommandProperty, new Binding("Command"));
            filterSelectButton.SetBinding(Button.CommandParameterProperty, new Binding("Code"));
            filterButtonLayoutGrid.Children.Add(filterSelectButton);

            filterButtonFrame.Content = filterButtonLayoutGrid;
            return filterButtonFrame;
        }

        /// <summary>
        /// Returns a DataTemplate whose factory builds a frame around a PhotoLogElementTileView
        /// each time content is created. Resources are resolved inside the factory, so a missing
        /// key throws when the template creates content, not when this method runs.
        /// </summary>
        private DataTemplate CreatePhotoFilterButtonTemplate()
        {
            return new DataTemplate(() =>
            {
                Frame buttonFrame = new Frame
                {
                    Style = (Style)FindPhotoFilterButtonResource("PhotoFilterButtonFrame"),
                };

                PhotoLogElementTileView photoLogElementButton = new PhotoLogElementTileView()
                {
                    Padding = new Thickness(0),

                    CountStyle = (Style)FindPhotoFilterButtonResource("PhotoFilterButtonCountStyle"),
                    IconStyle = (Style)FindPhotoFilterButtonResource("PhotoFilterButtonIconStyle"),
                    TextStyle = (Style)FindPhotoFilterButtonResource("PhotoFilterButtonTextStyle")
                };

                photoLogElementButton.SetDynamicResource(PhotoLogElementTileView.BackgroundColorProperty, "BrandMidColor");
                // The command receives DisplayFilter, not Code, so the handler gets the filter
                // this button stands for.
                photoLogElementButton.SetBinding(PhotoLogElementTileView.CommandProperty, new Binding("Command"));
                photoLogElementButton.SetBinding(PhotoLogElementTileView.CommandParameterProperty, new Binding("DisplayFilter"));
                // PhotoLogElementTileView's count is computed by PhotoListToCount from the item's
                // Photos, with ApprovedFilter as the parameter for every button whatever its
                // DisplayFilter.
                photoLogElementButton.SetBinding(PhotoLogElementTileView.CountProperty,
                    new Binding("Photos", converter: (IValueConverter)FindPhotoFilterButtonResource("PhotoListToCount"),
                        converterParameter: PhotoFilters.ApprovedFilter, mode: BindingMode.OneWay));
                // Colours use dynamic resources, so a change to WhiteColor or BrandMidColor
                // reaches buttons already built.
                photoLogElementButton.SetDynamicResource(PhotoLogElementTileView.CountTextColorProperty, "WhiteColor");
                photoLogElementButton.SetBinding(PhotoLogElementTileView.IconSourceProperty,
                    new Binding("DisplayFilter", converter: (IValueConverter)FindPhotoFilterButtonResource("DisplayFilterToIcon"), mode: BindingMode.OneWay));
                photoLogElementButton.SetBinding(PhotoLogElementTileView.TextProperty,
                    new Binding("DisplayFilter", converter: (IValueConverter)FindPhotoFilterButtonResource("DisplayFilterToText"), mode: BindingMode.OneWay));
                photoLogElementButton.SetDynamicResource(PhotoLogElementTileView.TextColorProperty, "WhiteColor");

                buttonFrame.Content = photoLogElementButton;
                return buttonFrame;
            });
        }

        /// <summary>
        /// Searches this dictionary, then the application resources. It throws KeyNotFoundException
        /// if neither holds the key or there is no current application.
        /// </summary>
        private object FindPhotoFilterButtonResource(string key)
        {
            if (TryGetValue(key, out object value))
                return value;

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        private sealed partial class ListPickerItemCell
        {
            /// <summary>
            /// May be null. GetStaticResource checks only the ResourceDictionary entries in it.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Builds the ViewCell form of the list picker row: a count badge coloured by Status,
            /// the item text, and a PhotoStatus icon in a frame shown only when
            /// photoStatusToVisible allows it. Resources are read with as-casts, so a missing key
            /// or a value of the wrong type yields null instead of an exception.
            /// </summary>
            internal object LoadDataTemplate()
            {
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
                // Status and itemStatusToColor colour the count here, as in the other ViewCell
                // rows, whereas the Grid-based picker templates use PhotoStatus.
                countLabel.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Status", converter: GetStaticResource("itemStatusToColor") as IValueConverter, converterParameter: "CountBackColor"));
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
            /// Same search as InversePickerItemTemplate.FindResource: ResourceDictionary parents
            /// first, then the application resources, and null when neither has the key.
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

        /// <summary>
        /// Builds a selected-item cell like SelectedListPickerItemCell, but as a method of this
        /// dictionary. FindResource therefore searches this dictionary and then the application
        /// resources instead of a parentValues chain.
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
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var countFrame = new Frame {
                CornerRadius = 0f,
                Style = (Style)FindResource("ListPickerCountFrame")
            };

            var countLabel = new Label();
            Grid.SetColumn(countLabel, 0);
            countLabel.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("Status",
                    converter: (IValueConverter)FindResource("itemStatusToColor"),
                    converterParameter: "CountBackColor"));
            countLabel.HorizontalTextAlignment = TextAlignment.Center;
            countLabel.Style = (Style)FindResource("ListPickerCount");
            countLabel.SetBinding(Label.TextProperty, new Binding("Count", stringFormat: "{0:##0}"));
            countLabel.SetBinding(Label.TextColorProperty,
                new Binding("Status",
                    converter: (IValueConverter)FindResource("itemStatusToColor"),
                    converterParameter: "CountForeColor"));
            countLabel.VerticalTextAlignment = TextAlignment.Center;
            countFrame.Content = countLabel;
            grid.Children.Add(countFrame);

            var textLabel = new Label();
            Grid.SetColumn(textLabel, 1);
            textLabel.HorizontalTextAlignment = TextAlignment.Start;
            textLabel.Style = (Style)FindResource("SelectedPickerText");
            textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
            textLabel.VerticalTextAlignment = TextAlignment.Center;
            grid.Children.Add(textLabel);

            var statusFrame = new Frame();
            Grid.SetColumn(statusFrame, 2);
            statusFrame.CornerRadius = 0f;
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

            return new ViewCell { View = grid };
        }

		private sealed partial class PickerTileTemplate {
			/// <summary>
			/// Must be non-null; FindResource iterates it without a check.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Builds a tile on a three-by-three grid of Auto rows and columns. It holds a
			/// white-bordered background filling all cells, a count badge top-left, a status icon
			/// top-right, the text across row 1, and a transparent select button covering
			/// everything.
			/// </summary>
			internal object LoadDataTemplate () {
				var grid = new Grid {
					Style = (Style)FindResource ("PickerTileLayoutGrid")
				};
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

				var backgroundFrame = new Frame {
					Padding = new Thickness (2),
					BorderColor = Color.White
				};
				Grid.SetRow (backgroundFrame, 0);
				Grid.SetRowSpan (backgroundFrame, 3);
				Grid.SetColumn (backgroundFrame, 0);
				Grid.SetColumnSpan (backgroundFrame, 3);
				// The background box colour maps IsSelected through ItemStatusToColor with
				// PickerBackColor, so selection repaints the tile.
				var backgroundBox = new BoxView ();
				Grid.SetRow (backgroundBox, 0);
				Grid.SetRowSpan (backgroundBox, 3);
				Grid.SetColumn (backgroundBox, 0);
				Grid.SetColumnSpan (backgroundBox, 3);
				backgroundBox.SetBinding (BoxView.ColorProperty, new Binding ("IsSelected",
					converter: (IValueConverter)FindResource ("ItemStatusToColor"),
					converterParameter: "PickerBackColor"));
				backgroundFrame.Content = backgroundBox;
				grid.Children.Add (backgroundFrame);

				// A margin of 2 on the left and top only insets the badge from the tile's top-left
				// corner.
				var countFrame = new Frame {
					Margin = new Thickness (2, 2, 0, 0),
					Padding = new Thickness (2),
					BackgroundColor = Color.Black
				};
				Grid.SetRow (countFrame, 0);
				Grid.SetColumn (countFrame, 0);
				var countLabel = new Label ();
				// These use PhotoStatusToColor and PhotoStatusToIcon with a capital P, which are
				// separate keys from the photoStatusToColor used by the list rows.
				countLabel.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("PhotoStatus",
					converter: (IValueConverter)FindResource ("PhotoStatusToColor"),
					converterParameter: "CountBackColor"));
				countLabel.Style = (Style)FindResource ("PickerTileCountLabel");
				countLabel.SetBinding (Label.TextProperty, new Binding ("Count", BindingMode.OneWay));
				countLabel.SetBinding (Label.TextColorProperty, new Binding ("PhotoStatus",
					converter: (IValueConverter)FindResource ("PhotoStatusToColor"),
					converterParameter: "CountForeColor"));
				countFrame.Content = countLabel;
				grid.Children.Add (countFrame);

				var statusIcon = new Image ();
				Grid.SetRow (statusIcon, 0);
				Grid.SetColumn (statusIcon, 2);
				statusIcon.SetBinding (Image.SourceProperty, new Binding ("PhotoStatus", BindingMode.OneWay,
					(IValueConverter)FindResource ("PhotoStatusToIcon")));
				statusIcon.Style = (Style)FindResource ("PickerTileIcon");
				grid.Children.Add (statusIcon);

				var textLabel = new Label ();
				Grid.SetRow (textLabel, 1);
				Grid.SetRowSpan (textLabel, 1);
				Grid.SetColumn (textLabel, 0);
				Grid.SetColumnSpan (textLabel, 3);
				textLabel.Style = (Style)FindResource ("PickerTileTextLabel");
				// The text is read once, while its colour follows IsSelected through
				// PickerTextColor and updates with selection.
				textLabel.SetBinding (Label.TextProperty, new Binding ("Text", BindingMode.OneTime));
				textLabel.SetBinding (Label.TextColorProperty, new Binding ("IsSelected",
					converter: (IValueConverter)FindResource ("ItemStatusToColor"),
					converterParameter: "PickerTextColor"));
				grid.Children.Add (textLabel);

				var selectButton = new Button {
					BackgroundColor = Color.Transparent
				};
				// Covering all nine cells and added last, the button takes every tap and runs
				// SelectCommand with the item's Code.
				Grid.SetRowSpan (selectButton, 3);
				Grid.SetColumnSpan (selectButton, 3);
				selectButton.SetBinding (Button.CommandProperty, new Binding ("SelectCommand"));
				selectButton.SetBinding (Button.CommandParameterProperty, new Binding ("Code"));
				grid.Children.Add (selectButton);

				return grid;
			}

			/// <summary>
			/// For each parent it checks a ResourceDictionary directly and a VisualElement's
			/// Resources, then the application resources. It throws KeyNotFoundException if none
			/// has the key or there is no current application.
			/// </summary>
			object FindResource (string key) {
				foreach (var parent in parentValues) {
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue (key, out var dictionaryValue))
						return dictionaryValue;
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var elementValue))
						return elementValue;
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out var applicationValue))
					return applicationValue;
				throw new KeyNotFoundException ($"StaticResource not found for key {key}");
			}
		}

		// Content of the capture carousel item template.
		internal View CreateCaptureCarouselItem () {
			// Layering from bottom to top: a fixed-size blank placeholder, a centred running
			// spinner, the bound photo, the caption and info labels, the status icon and the tap
			// button. The photo is added after the spinner, so once its source loads it is drawn
			// above both the placeholder and the spinner.
			var frame = new Frame {
				Style = (Style)FindResource ("CaptureCarouselFrame")
			};

			var layoutGrid = new Grid {
				Margin = new Thickness (0),
				Padding = new Thickness (0),
				Style = (Style)FindResource ("CaptureCarouselItemLayoutGrid")
			};
			// Rows Auto, Auto, Star, Auto put the caption in row 0, the capture time in row 1, and
			// the notes and status icon in row 3, with the Star row between them.
			layoutGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			layoutGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			layoutGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
			layoutGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			layoutGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			layoutGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			layoutGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

			// A request of 520 by 390 gives the placeholder a 4:3 shape.
			var placeholderImage = new Image {
				HeightRequest = 390d,
				WidthRequest = 520d
			};
			Grid.SetRowSpan (placeholderImage, 4);
			Grid.SetColumnSpan (placeholderImage, 3);
			// The placeholder source is produced for each item from an embedded resource through
			// ImageResourceExtension, called without a service provider.
			var placeholderSource = new ImageResourceExtension {
				Source = "Dravoto.SelteNor.Images.Blank_1440x1080.jpg"
			};
			placeholderImage.Source = (ImageSource)placeholderSource.ProvideValue (null);
			layoutGrid.Children.Add (placeholderImage);

			var loadingGrid = new Grid ();
			Grid.SetRowSpan (loadingGrid, 4);
			Grid.SetColumnSpan (loadingGrid, 3);
			// Star, Auto, Star rows and columns centre the spinner in the middle cell.
			loadingGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
			loadingGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			loadingGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
			loadingGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			loadingGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			loadingGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			var loadingIndicator = new ActivityIndicator {
				IsRunning = true,
				Color = Color.CornflowerBlue
			};
			Grid.SetRow (loadingIndicator, 1);
			Grid.SetColumn (loadingIndicator, 1);
			loadingGrid.Children.Add (loadingIndicator);
			layoutGrid.Children.Add (loadingGrid);

			// ExportRotate drives the rotation and both scale factors through the same converter,
			// with ImageRotation, ImageScaleX and ImageScaleY selecting each output. All three
			// bindings are OneWay, so a change to ExportRotate re-transforms the photo.
			var rotationConverter = (IValueConverter)FindResource ("RotationToLocalTransform");
			var captureImage = new Image ();
			Grid.SetRowSpan (captureImage, 4);
			Grid.SetColumnSpan (captureImage, 3);
			captureImage.SetBinding (VisualElement.RotationProperty,
				new Binding ("ExportRotate", BindingMode.OneWay, rotationConverter, "ImageRotation"));
			captureImage.SetBinding (VisualElement.ScaleXProperty,
				new Binding ("ExportRotate", BindingMode.OneWay, (IValueConverter)FindResource ("RotationToLocalTransform"), "ImageScaleX"));
			captureImage.SetBinding (VisualElement.ScaleYProperty,
				new Binding ("ExportRotate", BindingMode.OneWay, (IValueConverter)FindResource ("RotationToLocalTransform"), "ImageScaleY"));
			// The photo source comes from Code through CodeToCaptureImage, with the default
			// binding mode.
			captureImage.SetBinding (Image.SourceProperty,
				new Binding ("Code", converter: (IValueConverter)FindResource ("CodeToCaptureImage")));
			captureImage.Style = (Style)FindResource ("CaptureCarouselItemImage");
			layoutGrid.Children.Add (captureImage);

			var captionLabel = new Label ();
			Grid.SetColumn (captionLabel, 0);
			Grid.SetColumnSpan (captionLabel, 3);
			captionLabel.Style = (Style)FindResource ("CaptureCarouselItemCaption");
			captionLabel.SetBinding (Label.TextProperty, new Binding ("Caption"));
			layoutGrid.Children.Add (captionLabel);

			var capturedLabel = new Label ();
			Grid.SetRow (capturedLabel, 1);
			Grid.SetColumn (capturedLabel, 0);
			Grid.SetColumnSpan (capturedLabel, 3);
			capturedLabel.Style = (Style)FindResource ("CaptureCarouselItemInfo");
			// The g format gives the current culture's short date followed by its short time, read
			// once.
			capturedLabel.SetBinding (Label.TextProperty,
				new Binding ("CapturedDateTime", BindingMode.OneTime, stringFormat: "{0:g}"));
			layoutGrid.Children.Add (capturedLabel);

			var notesLabel = new Label ();
			Grid.SetRow (notesLabel, 3);
			Grid.SetColumn (notesLabel, 0);
			Grid.SetColumnSpan (notesLabel, 3);
			notesLabel.Style = (Style)FindResource ("CaptureCarouselItemInfo");
			notesLabel.SetBinding (Label.TextProperty, new Binding ("FormattedNotes"));
			layoutGrid.Children.Add (notesLabel);

			var statusIcon = new Image {
				HorizontalOptions = LayoutOptions.End
			};
			Grid.SetRow (statusIcon, 3);
			Grid.SetColumn (statusIcon, 2);
			// The icon sits in the bottom-right cell, aligned to the end of that cell both
			// horizontally and vertically.
			statusIcon.SetBinding (Image.SourceProperty,
				new Binding ("ReviewStatus", BindingMode.OneWay, (IValueConverter)FindResource ("PhotoStatusToIcon")));
			statusIcon.Style = (Style)FindResource ("CaptureCarouselItemIcon");
			statusIcon.VerticalOptions = LayoutOptions.End;
			layoutGrid.Children.Add (statusIcon);

			var tapButton = new Button {
				BackgroundColor = Color.Transparent
			};
			Grid.SetRowSpan (tapButton, 4);
			Grid.SetColumnSpan (tapButton, 3);
			// The path reaches through the item's PhotoLogSection to its ImageTapCommand. If
			// PhotoLogSection is null, the binding yields no command and the button does nothing.
			tapButton.SetBinding (Button.CommandProperty, new Binding ("PhotoLogSection.ImageTapCommand"));
			tapButton.SetBinding (Button.CommandParameterProperty, new Binding ("Code"));
			layoutGrid.Children.Add (tapButton);

			frame.Content = layoutGrid;
			return frame;
		}

		/// <summary>
		/// Looks in this dictionary first, then indexes the application resources. With no current
		/// application it returns null, which the callers' casts pass on as a null style or
		/// converter. With an application but no such key, the indexer throws KeyNotFoundException.
		/// </summary>
		object FindResource (string key) {
			if (TryGetValue (key, out var value))
				return value;
			return Application.Current?.Resources[key];
		}

		private sealed partial class SwipeRecordRowTemplate
		{
			/// <summary>
			/// May be null; FindStaticResource then goes straight to the application resources.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Builds a two-column row: a SwipeView holding the record name and locator, whose left
			/// swipe reveals Favorite and Delete items, and an Open button in the Auto-width right
			/// column.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var grid = new Grid();
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				// The swipe item texts and icon file names are fixed strings, not looked up from
				// resources.
				var favoriteItem = new SwipeItem
				{
					Text = "Favorite",
					IconImageSource = "favorite.png",
					BackgroundColor = Color.LightGreen
				};
				var deleteItem = new SwipeItem
				{
					Text = "Delete",
					IconImageSource = "delete.png",
					BackgroundColor = Color.LightPink
				};

				var swipeView = new SwipeView
				{
					LeftItems = new SwipeItems { favoriteItem, deleteItem }
				};
				Grid.SetColumn(swipeView, 0);

				var stack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

				var nameLabel = new Label { FontSize = 20 };
				nameLabel.SetBinding(Label.TextProperty, "Name");
				// Colours are read once at build time rather than through SetDynamicResource, so a
				// later change to BrandDarkColor or BrandMidColor does not reach rows already
				// built. The stored values must be Color, or the unboxing cast throws.
				nameLabel.TextColor = (Color)FindStaticResource("BrandDarkColor");
				stack.Children.Add(nameLabel);

				var locatorLabel = new Label { FontSize = 16 };
				locatorLabel.SetBinding(Label.TextProperty, "RecordLocator");
				locatorLabel.TextColor = (Color)FindStaticResource("BrandMidColor");
				stack.Children.Add(locatorLabel);

				swipeView.Content = stack;
				grid.Children.Add(swipeView);

				var openButton = new Button();
				Grid.SetColumn(openButton, 1);
				openButton.SetBinding(Button.CommandProperty, "OpenCommand");
				openButton.SetBinding(Button.CommandParameterProperty, "Code");
				// The style is a dynamic resource and follows later changes to PrimaryTextButton,
				// whereas the button text is fetched once from OpenText.
				openButton.SetDynamicResource(VisualElement.StyleProperty, "PrimaryTextButton");
				openButton.Text = (string)new StringResourceExtension { Resource = "OpenText" }.ProvideValue(null);
				openButton.VerticalOptions = LayoutOptions.Center;
				grid.Children.Add(openButton);

				return grid;
			}

			/// <summary>
			/// Checks each parent as a ResourceDictionary and through a VisualElement's Resources,
			/// then indexes the application resources. That last step needs Application.Current to
			/// be set and throws KeyNotFoundException when the key is missing.
			/// </summary>
			private object FindStaticResource(string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
							return value;
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
							return value;
					}
				}
				return Application.Current.Resources[key];
			}
		}
    }
}
