using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Lib.MarkupExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Styles
{
    public partial class ControlsResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Builds a new tile element tree on each call. Every binding without an explicit source
        /// resolves against the photo item set as the tile's BindingContext.
        /// </summary>
        internal object LoadPhotoTileTemplate()
        {
            var tileFrame = new Frame
            {
                Style = (Style)this["TileInnerFrame"]
            };
            // Size comes from the nearest SectionBrowserView ancestor. It resolves only once the
            // tile sits inside that view, so all tiles share that view's dimensions.
            tileFrame.SetBinding(VisualElement.WidthRequestProperty,
                new Binding("TileWidth", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SectionBrowserView))));
            tileFrame.SetBinding(VisualElement.HeightRequestProperty,
                new Binding("TileHeight", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SectionBrowserView))));

            var layoutGrid = new Grid
            {
                Style = (Style)this["TileLayoutGrid"]
            };
            // Rows 0 and 3 hold the header and footer bands. The star row 2 takes whatever height
            // remains, and row 1 carries no element here.
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Photo
            var tileImage = new Image();
            // The photo spans every row and column, so the header and footer draw over it rather
            // than shrinking it.
            Grid.SetRow(tileImage, 0);
            Grid.SetRowSpan(tileImage, 4);
            Grid.SetColumn(tileImage, 0);
            Grid.SetColumnSpan(tileImage, 3);
            // OneTime bindings are read once when the tile binds. Later changes to Code,
            // ExportRotate, Title, Sequence or CapturedDateTime do not refresh the tile.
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

            var titleLabel = new Label
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Style = (Style)this["PhotoTileTextLabel"]
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title", BindingMode.OneTime));
            // Both labels occupy the header grid's single cell and overlap. The title keeps the
            // default start alignment while the sequence is pushed to the end.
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
            // The format string is read once per call and stays fixed for this tile tree.
            var dateTimeFormat = (string)new StringResourceExtension { Resource = "TileDateTimeFormat" }.ProvideValue(null);
            footerLabel.SetBinding(Label.TextProperty,
                new Binding("CapturedDateTime", BindingMode.OneTime, stringFormat: dateTimeFormat));
            layoutGrid.Children.Add(footerLabel);

            var statusIcon = new Image();
            Grid.SetRow(statusIcon, 3);
            Grid.SetColumn(statusIcon, 2);
            // OneWay, unlike the other item bindings, so the icon follows later review-status
            // changes.
            statusIcon.SetBinding(Image.SourceProperty,
                new Binding("ReviewStatus", BindingMode.OneWay, (IValueConverter)this["PhotoStatusToIcon"]));
            statusIcon.Style = (Style)this["PhotoTileIcon"];
            layoutGrid.Children.Add(statusIcon);

            // Tap area over the whole tile
            var tapButton = new Button
            {
                BackgroundColor = Color.Transparent
            };
            Grid.SetRowSpan(tapButton, 4);
            Grid.SetColumnSpan(tapButton, 3);
            tapButton.SetBinding(Button.CommandProperty, new Binding("TileTapCommand"));
            // The tap command receives the photo's Code as its parameter.
            tapButton.SetBinding(Button.CommandParameterProperty, new Binding("Code"));
            layoutGrid.Children.Add(tapButton);

            tileFrame.Content = layoutGrid;
            return tileFrame;
        }
    }
}
