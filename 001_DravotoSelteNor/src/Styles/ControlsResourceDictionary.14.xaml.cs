using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Styles {
	public partial class ControlsResourceDictionary : ResourceDictionary {
		/// <summary>
		/// Builds the filter button: the count in row 0, the icon in row 1.
		/// </summary>
		internal object LoadFilterButtonTemplate () {
            Frame FilterButtonFrame;
            FilterButtonFrame = new Frame { Style = (Style)this["FilterButtonFrame"] };

            Grid FilterButtonLayoutGrid;
            FilterButtonLayoutGrid = new Grid { Style = (Style)this["FilterButtonLayoutGrid"] };
            FilterButtonLayoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            FilterButtonLayoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            FilterButtonLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            // Spans both rows behind the label and icon, so the whole button face shows the
            // selected colour.
            BoxView IsSelectedMarkerBoxView;
            IsSelectedMarkerBoxView = new BoxView();
            Grid.SetRowSpan(IsSelectedMarkerBoxView, 2);
            // The converter's parameter picks which colour pair to use: "FilterBackColor" for
            // backgrounds, "FilterTextColor" for text.
            IsSelectedMarkerBoxView.SetBinding(BoxView.ColorProperty, new Binding("IsSelected", BindingMode.Default, (IValueConverter)this["ItemStatusToColor"], "FilterBackColor"));
            FilterButtonLayoutGrid.Children.Add(IsSelectedMarkerBoxView);

            // County lable
            Label FilterButtonCountLable;
            FilterButtonCountLable = new Label { Style = (Style)this["FilterButtonCountLabel"] };
            // Given the same background as the marker, so the label's own fill does not break the
            // selected colour.
            FilterButtonCountLable.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", BindingMode.Default, (IValueConverter)this["ItemStatusToColor"], "FilterBackColor"));
            FilterButtonCountLable.SetBinding(Label.TextProperty, new Binding("Count", BindingMode.OneWay));
            FilterButtonCountLable.SetBinding(Label.TextColorProperty, new Binding("IsSelected", BindingMode.Default, (IValueConverter)this["ItemStatusToColor"], "FilterTextColor"));
            FilterButtonLayoutGrid.Children.Add(FilterButtonCountLable);

            Image FilterIconImage;
            FilterIconImage = new Image {  Style = (Style)this["FilterButtonIcon"] };
            FilterIconImage.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", BindingMode.Default, (IValueConverter)this["ItemStatusToColor"], "FilterBackColor"));
            FilterIconImage.SetBinding(Image.SourceProperty, new Binding("DisplayFilter", BindingMode.OneWay, (IValueConverter)this["DisplayFilterToIcon"]));
            Grid.SetRow(FilterIconImage, 1);
            FilterButtonLayoutGrid.Children.Add(FilterIconImage);

            // Added last, so in the grid it sits on top across both rows and takes the taps for
            // the whole button; the transparent background leaves the count and icon showing
            // through.
            Button FilterSelectButton;
            FilterSelectButton = new Button
            {
                BackgroundColor = Color.Transparent
            };
            Grid.SetRowSpan(FilterSelectButton, 2);
            // Bound to the item's Command, with its Code as the parameter, so a tap hands the
            // command this filter's code.
            FilterSelectButton.SetBinding(Button.CommandProperty, new Binding("Command"));
            FilterSelectButton.SetBinding(Button.CommandParameterProperty, new Binding("Code"));
            FilterButtonLayoutGrid.Children.Add(FilterSelectButton);

            FilterButtonFrame.Content = FilterButtonLayoutGrid;
            return FilterButtonFrame;
        }
	}
}
