using Dravoto.SelteNor.Lib.MarkupExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Styles
{
	public partial class ControlsResourceDictionary : ResourceDictionary
	{
		private sealed partial class br
		{
			internal object[] parentValues;

			internal object LoadDataTemplate()
			{
				var grid = new Grid();
				// Star column lets the swipe area take the remaining width after the button's
				// auto-sized column.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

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
				// Colours are resolved once when the template loads, so later changes to these
				// resources do not reach existing rows.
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
				// The command receives the entry's Code, not the whole entry.
				openButton.SetBinding(Button.CommandParameterProperty, "Code");
				// Unlike the colours, the style stays dynamic and follows runtime replacement of
				// the resource.
				openButton.SetDynamicResource(VisualElement.StyleProperty, "PrimaryTextButton");
				openButton.Text = (string)((IMarkupExtension)new StringResourceExtension { Resource = "OpenText" }).ProvideValue(null);
				openButton.VerticalOptions = LayoutOptions.Center;
				grid.Children.Add(openButton);

				return grid;
			}

			private object FindStaticResource(string key)
			{
				if (parentValues != null)
				{
					// Parents are searched in array order, so an earlier entry's value wins over a
					// later one with the same key.
					foreach (var parent in parentValues)
					{
						if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
							return value;
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
							return value;
					}
				}
				// Fallback when no parent holds the key; the indexer throws KeyNotFoundException
				// if the application dictionary lacks it too.
				return Application.Current.Resources[key];
			}
		}
	}
}
