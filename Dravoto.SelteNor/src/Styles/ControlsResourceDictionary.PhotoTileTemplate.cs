/*
 * Builds the visual tree for one photo tile as a data template: an outer styled frame sized from
 * the enclosing SectionBrowserView, holding a three-by-three grid. The grid stacks a full-size
 * image, a title strip on the top row, then a count badge, series marker and status icon on the
 * bottom row, with a transparent full-size button on top that sends the item's Code to
 * TileTapCommand. Styles and converters are fetched by key through FindStaticResource, which
 * searches parentValues in order and then the application resources, so parentValues must be set
 * before LoadDataTemplate runs. Apart from the width and height, every binding resolves against
 * the tile's binding context.
 */
namespace Dravoto.SelteNor.Styles
{
	using global::Xamarin.Forms;
	using global::Xamarin.Forms.Xaml;
	using global::Dravoto.SelteNor.Lib.MarkupExtensions;

	public partial class ControlsResourceDictionary : global::Xamarin.Forms.ResourceDictionary {

		private sealed partial class PhotoTileTemplate {
			/// <summary>
			/// Ordered lookup chain for FindStaticResource; each entry is searched as a
			/// ResourceDictionary or as a VisualElement's Resources, and earlier entries win over
			/// later ones and over the application's resources. A null array makes the lookup loop
			/// throw.
			/// </summary>
			internal object[] parentValues;


			/// <summary>
			/// Creates a new element tree on each call, so no two tiles share controls, and gives
			/// the root frame its own name scope.
			/// </summary>
			internal object LoadDataTemplate () {
				var frame = new global::Xamarin.Forms.Frame();
				global::Xamarin.Forms.Internals.NameScope.SetNameScope(frame, new global::Xamarin.Forms.Internals.NameScope());
				frame.Style = (global::Xamarin.Forms.Style)FindStaticResource ("TileInnerFrame");
				// Width and height come from the nearest SectionBrowserView ancestor, not from the
				// tile's own item, so every tile takes the size set on the browser.
				frame.SetBinding (global::Xamarin.Forms.VisualElement.WidthRequestProperty, new global::Xamarin.Forms.Binding ("TileWidth",
					source: new global::Xamarin.Forms.RelativeBindingSource (global::Xamarin.Forms.RelativeBindingSourceMode.FindAncestor, typeof (global::Dravoto.SelteNor.Controls.SectionBrowserView))));
				frame.SetBinding (global::Xamarin.Forms.VisualElement.HeightRequestProperty, new global::Xamarin.Forms.Binding ("TileHeight",
					source: new global::Xamarin.Forms.RelativeBindingSource (global::Xamarin.Forms.RelativeBindingSourceMode.FindAncestor, typeof (global::Dravoto.SelteNor.Controls.SectionBrowserView))));

				// Rows are Auto, star and 35 units; columns are 40, star and 35, so the bottom row
				// and outer columns hold fixed-size overlays while the middle cell takes the rest:
				// before padding and spacing, a 200-wide grid leaves 200 - 40 - 35 = 125 for the
				// middle column.
				var grid = new global::Xamarin.Forms.Grid();
				grid.Style = (global::Xamarin.Forms.Style)FindStaticResource ("TileLayoutGrid");
				grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition() { Height = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("Auto"), });
				grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition() { Height = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"), });
				grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition() { Height = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("35"), });
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition() { Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("40"), });
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition() { Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"), });
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition() { Width = (global::Xamarin.Forms.GridLength)new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("35"), });

				{
					// The photo sits in its own grid spanning all three rows and columns, so it
					// fills the tile behind every child added after it, since later children draw
					// on top.
					var imageGrid = new global::Xamarin.Forms.Grid();
					global::Xamarin.Forms.Grid.SetRow (imageGrid, 0);
					global::Xamarin.Forms.Grid.SetRowSpan (imageGrid, 3);
					global::Xamarin.Forms.Grid.SetColumn (imageGrid, 0);
					global::Xamarin.Forms.Grid.SetColumnSpan (imageGrid, 3);

					var image = new global::Xamarin.Forms.Image();
					// One shared converter serves several properties; the parameter picks which
					// result it returns: "PhotoTile" here and for the source, "CountBackColor",
					// "CountForeColor" and "TileIconBackColor" further down. Rotation from
					// ExportRotate is applied to this image only, not to the overlays.
					image.SetBinding (global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new global::Xamarin.Forms.Binding ("PhotoStatus",
						global::Xamarin.Forms.BindingMode.OneWay, (global::Xamarin.Forms.IValueConverter)FindStaticResource ("PhotoStatusToColor"), "PhotoTile"));
					image.SetBinding (global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.Binding ("Code",
						global::Xamarin.Forms.BindingMode.OneWay, (global::Xamarin.Forms.IValueConverter)FindStaticResource ("CodeToTileImage"), "PhotoTile"));
					image.SetBinding (global::Xamarin.Forms.VisualElement.RotationProperty, new global::Xamarin.Forms.Binding ("ExportRotate",
						global::Xamarin.Forms.BindingMode.OneWay, (global::Xamarin.Forms.IValueConverter)FindStaticResource ("RotationToLocalTransform"), "ImageRotation"));
					image.Style = (global::Xamarin.Forms.Style)FindStaticResource ("TileImage");
					imageGrid.Children.Add (image);
					grid.Children.Add (imageGrid);
				}
				{
					// Title strip across the top row. Title binds OneTime, so a change to Title on
					// the same item is not shown; it is read again only when the binding context
					// changes.
					var titleFrame = new global::Xamarin.Forms.Frame();
					global::Xamarin.Forms.Grid.SetRow (titleFrame, 0);
					global::Xamarin.Forms.Grid.SetColumn (titleFrame, 0);
					global::Xamarin.Forms.Grid.SetColumnSpan (titleFrame, 3);
					titleFrame.Padding = new global::Xamarin.Forms.Thickness (2);
					// A dynamic resource follows later changes to that key at runtime, unlike the
					// FindStaticResource values, which are read once while the tile is built.
					titleFrame.SetDynamicResource (global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "photoTileOverlayBackgroundColor");
					titleFrame.BorderColor = global::Xamarin.Forms.Color.Black;

					var content = new global::Xamarin.Forms.Label();
					content.Style = (global::Xamarin.Forms.Style)FindStaticResource ("PhotoTileTextLabel");
					content.SetBinding (global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding ("Title", global::Xamarin.Forms.BindingMode.OneTime));
					titleFrame.Content = content;
					grid.Children.Add (titleFrame);
				}
				{
					// Count badge in the bottom-left cell, shown only while HasCaptures is true;
					// its label colors track PhotoStatus through the converter parameters
					// "CountBackColor" and "CountForeColor".
					var countFrame = new global::Xamarin.Forms.Frame();
					global::Xamarin.Forms.Grid.SetRow (countFrame, 2);
					global::Xamarin.Forms.Grid.SetColumn (countFrame, 0);
					countFrame.Padding = new global::Xamarin.Forms.Thickness (2);
					countFrame.BorderColor = global::Xamarin.Forms.Color.Black;
					countFrame.SetBinding (global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding ("HasCaptures"));

					var content = new global::Xamarin.Forms.Label();
					content.SetBinding (global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new global::Xamarin.Forms.Binding ("PhotoStatus",
						converter: (global::Xamarin.Forms.IValueConverter)FindStaticResource ("PhotoStatusToColor"), converterParameter: "CountBackColor"));
					content.Style = (global::Xamarin.Forms.Style)FindStaticResource ("PhotoTileCountLabel");
					content.SetBinding (global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding ("Count", global::Xamarin.Forms.BindingMode.OneWay));
					content.SetBinding (global::Xamarin.Forms.Label.TextColorProperty, new global::Xamarin.Forms.Binding ("PhotoStatus",
						converter: (global::Xamarin.Forms.IValueConverter)FindStaticResource ("PhotoStatusToColor"), converterParameter: "CountForeColor"));
					countFrame.Content = content;
					grid.Children.Add (countFrame);
				}
				{
					var image = new global::Xamarin.Forms.Image();
					global::Xamarin.Forms.Grid.SetRow (image, 2);
					global::Xamarin.Forms.Grid.SetColumn (image, 1);
					image.SetBinding (global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding ("HasMultipleCaptures"));
					// The series marker is a fixed embedded image resolved with a null service
					// provider and loaded again for every tile built; it shows only while
					// HasMultipleCaptures is true.
					image.Source = (global::Xamarin.Forms.ImageSource)new global::Dravoto.SelteNor.Lib.MarkupExtensions.ImageResourceExtension() {
						Source = "Dravoto.SelteNor.Images.seriesindicator.png",
					}.ProvideValue (null);
					grid.Children.Add (image);
				}
				{
					var iconFrame = new global::Xamarin.Forms.Frame();
					global::Xamarin.Forms.Grid.SetRow (iconFrame, 2);
					global::Xamarin.Forms.Grid.SetColumn (iconFrame, 2);
					iconFrame.Padding = new global::Xamarin.Forms.Thickness (2);
					// Both the background and the icon of the bottom-right cell come from
					// PhotoStatus, so one status change updates both; the icon converter gets no
					// parameter.
					iconFrame.SetBinding (global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new global::Xamarin.Forms.Binding ("PhotoStatus",
						converter: (global::Xamarin.Forms.IValueConverter)FindStaticResource ("PhotoStatusToColor"), converterParameter: "TileIconBackColor"));
					iconFrame.BorderColor = global::Xamarin.Forms.Color.Black;

					var content = new global::Xamarin.Forms.Image();
					content.SetBinding (global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.Binding ("PhotoStatus",
						global::Xamarin.Forms.BindingMode.OneWay, (global::Xamarin.Forms.IValueConverter)FindStaticResource ("PhotoStatusToIcon")));
					content.Style = (global::Xamarin.Forms.Style)FindStaticResource ("PhotoTileIcon");
					iconFrame.Content = content;
					grid.Children.Add (iconFrame);
				}
				{
					// Added last so it lies above every other child and takes taps anywhere on the
					// tile; its row and column stay at 0, so the spans of 3 cover the whole grid,
					// and the transparent background keeps the content visible. A tap runs
					// TileTapCommand from the binding context with that context's Code as the
					// parameter.
					var button = new global::Xamarin.Forms.Button();
					global::Xamarin.Forms.Grid.SetRowSpan (button, 3);
					global::Xamarin.Forms.Grid.SetColumnSpan (button, 3);
					button.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
					button.SetBinding (global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding ("TileTapCommand"));
					button.SetBinding (global::Xamarin.Forms.Button.CommandParameterProperty, new global::Xamarin.Forms.Binding ("Code"));
					grid.Children.Add (button);
				}

				frame.Content = grid;
				return frame;
			}

			/// <summary>
			/// Returns the first value stored under key, checking parentValues in order and
			/// skipping entries that are neither dictionaries nor visual elements. If no match is
			/// found it returns null, and the callers' casts then yield a null style or converter
			/// instead of failing here.
			/// </summary>
			private object FindStaticResource (string key) {
				foreach (var parent in parentValues) {
					var resources = parent as global::Xamarin.Forms.ResourceDictionary ?? (parent as global::Xamarin.Forms.VisualElement)?.Resources;
					if (resources != null && resources.TryGetValue (key, out var value))
						return value;
				}
				// The application resources are searched only when an application instance exists;
				// otherwise an unmatched key falls through to null.
				if (global::Xamarin.Forms.Application.Current != null && global::Xamarin.Forms.Application.Current.Resources.TryGetValue (key, out var appValue))
					return appValue;
				return null;
			}
		}
	}
}
