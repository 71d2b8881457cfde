using Dravoto.SelteNor.Lib.MarkupExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Styles {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ControlsResourceDictionary : ResourceDictionary {
		public ControlsResourceDictionary () {
			InitializeComponent ();
		}

		// Content of the capture carousel item template.
		internal View CreateCaptureCarouselItem () {
			var frame = new Frame {
				Style = (Style)FindResource ("CaptureCarouselFrame")
			};

			// Rows from top to bottom hold the caption, capture time, stretching space, then notes
			// and icon. Layers that span all four rows cover the whole card.
			var layoutGrid = new Grid {
				Margin = new Thickness (0),
				Padding = new Thickness (0),
				Style = (Style)FindResource ("CaptureCarouselItemLayoutGrid")
			};
			layoutGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			layoutGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			layoutGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
			layoutGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			layoutGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			layoutGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			layoutGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

			// The fixed 390x520 blank keeps the 3:4 shape of the 1440x1080 placeholder. It gives
			// the card a stable size before the real photo loads.
			var placeholderImage = new Image {
				HeightRequest = 390d,
				WidthRequest = 520d
			};
			Grid.SetRowSpan (placeholderImage, 4);
			Grid.SetColumnSpan (placeholderImage, 3);
			var placeholderSource = new ImageResourceExtension {
				Source = "Dravoto.SelteNor.Images.Blank_1440x1080.jpg"
			};
			placeholderImage.Source = (ImageSource)((IMarkupExtension)placeholderSource).ProvideValue (null);
			layoutGrid.Children.Add (placeholderImage);

			// The spinner is centred by Star rows and columns around an Auto cell. Because the
			// photo is added after it, the loaded photo is drawn over the spinner and hides it.
			var loadingGrid = new Grid ();
			Grid.SetRowSpan (loadingGrid, 4);
			Grid.SetColumnSpan (loadingGrid, 3);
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

			var rotationConverter = (IValueConverter)FindResource ("RotationToLocalTransform");
			var captureImage = new Image ();
			Grid.SetRowSpan (captureImage, 4);
			Grid.SetColumnSpan (captureImage, 3);
			// All three transforms bind to ExportRotate through one converter, with the parameter
			// choosing the part. Keep the same converter for all three so rotation and mirroring
			// stay consistent.
			captureImage.SetBinding (VisualElement.RotationProperty,
				new Binding ("ExportRotate", BindingMode.OneWay, rotationConverter, "ImageRotation"));
			captureImage.SetBinding (VisualElement.ScaleXProperty,
				new Binding ("ExportRotate", BindingMode.OneWay, (IValueConverter)FindResource ("RotationToLocalTransform"), "ImageScaleX"));
			captureImage.SetBinding (VisualElement.ScaleYProperty,
				new Binding ("ExportRotate", BindingMode.OneWay, (IValueConverter)FindResource ("RotationToLocalTransform"), "ImageScaleY"));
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
			statusIcon.SetBinding (Image.SourceProperty,
				new Binding ("ReviewStatus", BindingMode.OneWay, (IValueConverter)FindResource ("PhotoStatusToIcon")));
			statusIcon.Style = (Style)FindResource ("CaptureCarouselItemIcon");
			// Together with End horizontal placement, this pins the icon to the bottom-right
			// corner.
			statusIcon.VerticalOptions = LayoutOptions.End;
			layoutGrid.Children.Add (statusIcon);

			// The button is added last, so it sits above every other child and takes all taps on
			// the card. A transparent background keeps the photo and labels visible through it.
			var tapButton = new Button {
				BackgroundColor = Color.Transparent
			};
			Grid.SetRowSpan (tapButton, 4);
			Grid.SetColumnSpan (tapButton, 3);
			tapButton.SetBinding (Button.CommandProperty, new Binding ("PhotoLogSection.ImageTapCommand"));
			// The tap command gets the same Code value that selects the photo, so it can open that
			// photo.
			tapButton.SetBinding (Button.CommandParameterProperty, new Binding ("Code"));
			layoutGrid.Children.Add (tapButton);

			frame.Content = layoutGrid;
			return frame;
		}

		/// <summary>
		/// Looks the key up in this dictionary first, then in the application resources. If neither
		/// has it, the application lookup is left to fail, or null comes back when there is no
		/// current application. The caller's cast then gets null or throws.
		/// </summary>
		object FindResource (string key) {
			if (TryGetValue (key, out var value))
				return value;
			return Application.Current?.Resources[key];
		}
	}
}
