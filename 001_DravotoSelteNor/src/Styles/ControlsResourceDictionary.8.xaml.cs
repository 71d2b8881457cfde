using System.Collections.Generic;
using Xamarin.Forms;
namespace Dravoto.SelteNor.Styles
{
	public partial class ControlsResourceDictionary : ResourceDictionary
	{
		private sealed partial class bi
		{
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
				// The text column takes the remaining width between the two Auto columns.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var countFrame = new Frame
				{
					CornerRadius = 0,
					Style = (Style)FindResource("ListPickerCountFrame")
				};
				var countLabel = new Label();
				// The column is set on the label, but the frame is what gets added to the grid, so
				// the frame sits in column 0 only because that is the default.
				Grid.SetColumn(countLabel, 0);
				countLabel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Status",
					converter: (IValueConverter)FindResource("itemStatusToColor"),
					converterParameter: "CountBackColor"));
				countLabel.HorizontalTextAlignment = TextAlignment.Center;
				countLabel.Style = (Style)FindResource("ListPickerCount");
				// The format drops leading zeros, so a count of 0 shows as "0" and 7 as "7".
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
				// Hiding the frame lets the Auto column collapse, so the text column takes the
				// width when there is no photo status.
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
			/// Resolves a resource key the way a StaticResource lookup would: each entry in
			/// parentValues is checked in order, so the first match wins, then the application
			/// resources; an unknown key throws instead of returning null.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (var parent in parentValues)
				{
					// An entry may be a dictionary itself or an element carrying one; any other
					// entry is skipped.
					var resources = parent as ResourceDictionary ?? (parent as VisualElement)?.Resources;
					if (resources != null && resources.TryGetValue(key, out var value))
						return value;
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
