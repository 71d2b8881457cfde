using System.Collections.Generic;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Styles {
	public partial class ControlsResourceDictionary : ResourceDictionary {
		private sealed partial class bp {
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

				// The frame and box fill all three rows and columns, so the selection colour forms
				// the tile background under the badge, icon and text.
				var backgroundFrame = new Frame {
					Padding = new Thickness (2),
					BorderColor = Color.White
				};
				Grid.SetRow (backgroundFrame, 0);
				Grid.SetRowSpan (backgroundFrame, 3);
				Grid.SetColumn (backgroundFrame, 0);
				Grid.SetColumnSpan (backgroundFrame, 3);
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

				// The count badge sits in the top-left cell and the status icon in the top-right
				// cell, column 2.
				var countFrame = new Frame {
					Margin = new Thickness (2, 2, 0, 0),
					Padding = new Thickness (2),
					BackgroundColor = Color.Black
				};
				Grid.SetRow (countFrame, 0);
				Grid.SetColumn (countFrame, 0);
				var countLabel = new Label ();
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
				// OneTime binding: the text is read once, so a later change to Text does not
				// update the label.
				textLabel.SetBinding (Label.TextProperty, new Binding ("Text", BindingMode.OneTime));
				textLabel.SetBinding (Label.TextColorProperty, new Binding ("IsSelected",
					converter: (IValueConverter)FindResource ("ItemStatusToColor"),
					converterParameter: "PickerTextColor"));
				grid.Children.Add (textLabel);

				// The transparent button is added last so it sits on top of every other child and
				// takes taps anywhere on the tile. Leaving row and column unset keeps it at 0,0,
				// and the spans of 3 make it cover the whole grid.
				var selectButton = new Button {
					BackgroundColor = Color.Transparent
				};
				Grid.SetRowSpan (selectButton, 3);
				Grid.SetColumnSpan (selectButton, 3);
				selectButton.SetBinding (Button.CommandProperty, new Binding ("SelectCommand"));
				// The select command receives the tile's Code, not the bound item itself.
				selectButton.SetBinding (Button.CommandParameterProperty, new Binding ("Code"));
				grid.Children.Add (selectButton);

				return grid;
			}

			/// <summary>
			/// Looks up a resource the way a StaticResource would: each entry of parentValues in
			/// order, then the application's resources. A key found nowhere throws
			/// KeyNotFoundException rather than returning null, because every caller casts the
			/// result straight away.
			/// </summary>
			object FindResource (string key) {
				foreach (var parent in parentValues) {
					// The first match wins, so an entry earlier in parentValues hides the same key
					// further on.
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue (key, out var dictionaryValue))
						return dictionaryValue;
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var elementValue))
						return elementValue;
				}
				// Application.Current is null before the app starts, so the application dictionary
				// is skipped then and a missing key throws.
				if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out var applicationValue))
					return applicationValue;
				throw new KeyNotFoundException ($"StaticResource not found for key {key}");
			}
		}
	}
}
