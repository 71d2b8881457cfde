/*
 * A Xamarin.Forms view that shows a captured image with optional caption texts and draws
 * annotation overlays from a markup string onto a SkiaSharp canvas named MarkupCanvas. Bindable
 * properties hold the caption texts, image geometry, commands and border style. Change handlers
 * for Subtitle, Sequence, Info and IconSource derive each matching visibility flag from
 * CaptioningIsVisible and from whether the value is present, and the CaptioningIsVisible setter
 * recomputes or clears those flags. Painting runs from the canvas PaintSurface event through
 * MarkupCanvasOnPaintSurface into RenderMarkup, which parses each by/date record's overlay into
 * label and highlight blocks and draws them with RenderOverlayLabel and RenderOverlayHighlight,
 * scaling fractional coordinates by the canvas pixel size. The paint and binding-context handlers
 * are attached by OnAppearing and removed by OnDisappearing, so a host must call these as a pair
 * for markup to draw.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Globalization;
using Dravoto.SelteNor.Lib;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Controls {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CaptureImageView : ContentView {

		/// <summary>
		/// Only Arrow draws a head and only Circle a circle. Box draws just the shaft line.
		/// </summary>
		public enum HighlightStyle { Default, Circle, Arrow, Box };

		/// <summary>
		/// Title and TitleIsVisible have no change handlers, so TitleIsVisible changes only when
		/// set directly or through the CaptioningIsVisible setter; it starts true, while the
		/// subtitle, sequence, info and icon flags start false.
		/// </summary>
		public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(CaptureImageView), string.Empty, BindingMode.OneWay, null, null);
		public static readonly BindableProperty TitleIsVisibleProperty = BindableProperty.Create("TitleIsVisible", typeof(bool), typeof(CaptureImageView), true, BindingMode.OneWay, null, null);
		public static readonly BindableProperty SubtitleProperty = BindableProperty.Create("Subtitle", typeof(string), typeof(CaptureImageView), string.Empty, BindingMode.OneWay, null, HandleSubtitlePropertyChanged);
		public static readonly BindableProperty SubtitleIsVisibleProperty = BindableProperty.Create("SubtitleIsVisible", typeof(bool), typeof(CaptureImageView), false, BindingMode.OneWay, null, null);
		public static readonly BindableProperty SequenceProperty = BindableProperty.Create("Sequence", typeof(string), typeof(CaptureImageView), string.Empty, BindingMode.OneWay, null, HandleSequencePropertyChanged);
		public static readonly BindableProperty SequenceIsVisibleProperty = BindableProperty.Create("SequenceIsVisible", typeof(bool), typeof(CaptureImageView), false, BindingMode.OneWay, null, null);
		public static readonly BindableProperty InfoProperty = BindableProperty.Create("Info", typeof(string), typeof(CaptureImageView), string.Empty, BindingMode.OneWay, null, HandleInfoPropertyChanged);
		public static readonly BindableProperty InfoIsVisibleProperty = BindableProperty.Create("InfoIsVisible", typeof(bool), typeof(CaptureImageView), false, BindingMode.OneWay, null, null);
		/// <summary>
		/// A change to MarkupData only invalidates the canvas; the string is parsed again by
		/// RenderMarkup on every paint.
		/// </summary>
		public static readonly BindableProperty MarkupDataProperty = BindableProperty.Create("MarkupData", typeof(string), typeof(CaptureImageView), string.Empty, BindingMode.OneWay, null, HandleMarkupDataPropertyChanged);
		public static readonly BindableProperty MarkupIsVisibleProperty = BindableProperty.Create("MarkupIsVisible", typeof(bool), typeof(CaptureImageView), true, BindingMode.OneWay, null, HandleMarkupIsVisiblePropertyChanged);
		public static readonly BindableProperty CaptioningIsVisibleProperty = BindableProperty.Create("CaptioningIsVisible", typeof(bool), typeof(CaptureImageView), true, BindingMode.OneWay, null, null);

		public static BindableProperty IconSourceProperty = BindableProperty.Create("IconSource", typeof(ImageSource), typeof(CaptureImageView), default(ImageSource), BindingMode.OneWay, null, HandleIconSourcePropertyChanged);
		public static readonly BindableProperty IconIsVisibleProperty = BindableProperty.Create("IconIsVisible", typeof(bool), typeof(CaptureImageView), false, BindingMode.OneWay, null, null);
		/// <summary>
		/// The image source, size, rotation and scale properties have no change handlers; this
		/// class only stores their values.
		/// </summary>
		public static BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof(ImageSource), typeof(CaptureImageView), default(ImageSource), BindingMode.OneWay, null, null);
		public static BindableProperty ImageRotationProperty = BindableProperty.Create("ImageRotation", typeof(double), typeof(CaptureImageView), (double)0, BindingMode.OneWay, null, null);
		public static BindableProperty ImageHeightProperty = BindableProperty.Create("ImageHeight", typeof(double), typeof(CaptureImageView), 1.0, BindingMode.OneWay, null, null);
		public static BindableProperty ImageWidthProperty = BindableProperty.Create("ImageWidth", typeof(double), typeof(CaptureImageView), 1.0, BindingMode.OneWay, null, null);
		public static BindableProperty ImageScaleXProperty = BindableProperty.Create("ImageScaleX", typeof(double), typeof(CaptureImageView), 1.0, BindingMode.OneWay, null, null);
		public static BindableProperty ImageScaleYProperty = BindableProperty.Create("ImageScaleY", typeof(double), typeof(CaptureImageView), 1.0, BindingMode.OneWay, null, null);

		/// <summary>
		/// The tap commands and their parameters are only stored here; nothing in this class
		/// executes them.
		/// </summary>
		public static BindableProperty TapCommandProperty = BindableProperty.Create("TapCommand", typeof(ICommand), typeof(CaptureImageView), null, BindingMode.OneWay, null, null, null, null);
		public static BindableProperty TapCommandParameterProperty = BindableProperty.Create("TapCommandParameter", typeof(object), typeof(CaptureImageView), null, BindingMode.OneWay, null, null, null, null);
		public static BindableProperty DoubleTapCommandProperty = BindableProperty.Create("DoubleTapCommand", typeof(ICommand), typeof(CaptureImageView), null, BindingMode.OneWay, null, null, null, null);
		public static BindableProperty DoubleTapCommandParameterProperty = BindableProperty.Create("DoubleTapCommandParameter", typeof(object), typeof(CaptureImageView), null, BindingMode.OneWay, null, null, null, null);

		/// <summary>
		/// Border defaults are magenta and 5 wide; the markup drawing does not read them and uses
		/// its own fixed stroke widths.
		/// </summary>
		public static BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(CaptureImageView), Color.Magenta, BindingMode.OneWay, null, null);
		public static BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(double), typeof(CaptureImageView), 5.0, BindingMode.OneWay, null, null);

		public CaptureImageView() {
			InitializeComponent();
		}

		public string Title {
			get { return (string)GetValue(TitleProperty); }
			set {
				// Each wrapper setter compares first, so SetValue, and with it any change handler,
				// runs only when the value actually differs.
				if (Title != value) {
					SetValue(TitleProperty, value);
				}
			}
		}

		public bool TitleIsVisible {
			get { return (bool)GetValue(TitleIsVisibleProperty); }
			set {
				if (TitleIsVisible != value) {
					SetValue(TitleIsVisibleProperty, value);
				}
			}
		}

		public string Subtitle {
			get { return (string)GetValue(SubtitleProperty); }
			set {
				if (Subtitle != value) {
					SetValue(SubtitleProperty, value);
				}
			}
		}

		/// <summary>
		/// Runs inside SetValue for Subtitle and shows the subtitle only when captioning is on and
		/// the text is non-empty; an empty Subtitle or CaptioningIsVisible false both give false.
		/// </summary>
		static void HandleSubtitlePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			var captionedImageView = bindable as CaptureImageView;
			if (captionedImageView != null) {
				captionedImageView.SubtitleIsVisible = captionedImageView.CaptioningIsVisible && (!string.IsNullOrEmpty(captionedImageView.Subtitle));
			}
		}

		public bool SubtitleIsVisible {
			get { return (bool)GetValue(SubtitleIsVisibleProperty); }
			set {
				if (SubtitleIsVisible != value) {
					SetValue(SubtitleIsVisibleProperty, value);
				}
			}
		}

		public string Sequence {
			get { return (string)GetValue(SequenceProperty); }
			set {
				if (Sequence != value) {
					SetValue(SequenceProperty, value);
					// SetValue has already run HandleSequencePropertyChanged by this point, so
					// when Sequence is set through this property its visibility ends up depending
					// on the text alone, not on CaptioningIsVisible.
					SequenceIsVisible = !string.IsNullOrEmpty(value);
				}
			}
		}

		static void HandleSequencePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			var captionedImageView = bindable as CaptureImageView;
			if (captionedImageView != null) {
				// Updates applied through a binding or SetValue reach only this handler, which
				// also requires CaptioningIsVisible.
				captionedImageView.SequenceIsVisible = captionedImageView.CaptioningIsVisible && (!string.IsNullOrEmpty(captionedImageView.Sequence));
			}
		}

		public bool SequenceIsVisible {
			get { return (bool)GetValue(SequenceIsVisibleProperty); }
			set {
				if (SequenceIsVisible != value) {
					SetValue(SequenceIsVisibleProperty, value);
				}
			}
		}

		public string Info {
			get { return (string)GetValue(InfoProperty); }
			set {
				if (Info != value) {
					SetValue(InfoProperty, value);
					// Same order as Sequence: the handler runs inside SetValue, and this line then
					// sets InfoIsVisible from the text alone.
					InfoIsVisible = !string.IsNullOrEmpty(Info);
				}
			}
		}

		static void HandleInfoPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			var captionedImageView = bindable as CaptureImageView;
			if (captionedImageView != null) {
				captionedImageView.InfoIsVisible = (captionedImageView.CaptioningIsVisible && (!string.IsNullOrEmpty(captionedImageView.Info)));
			}
		}

		public bool InfoIsVisible {
			get { return (bool)GetValue(InfoIsVisibleProperty); }
			set {
				if (InfoIsVisible != value) {
					SetValue(InfoIsVisibleProperty, value);
				}
			}
		}
		public string MarkupData {
			get { return (string)GetValue(MarkupDataProperty); }
			set {
				if (MarkupData != value) {
					SetValue(MarkupDataProperty, value);
				}
			}
		}

		static void HandleMarkupDataPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			var captionedImageView = bindable as CaptureImageView;
			if (captionedImageView != null) {
				captionedImageView.MarkupCanvas.InvalidateSurface();
			}
		}

		public ImageSource IconSource {
			get { return (ImageSource)GetValue(IconSourceProperty); }
			set {
				if (IconSource != value) {
					SetValue(IconSourceProperty, value);
				}
			}
		}

		/// <summary>
		/// Uses newValue rather than reading IconSource back; a null source hides the icon, as does
		/// captioning being off.
		/// </summary>
		static void HandleIconSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			var captionedImageView = bindable as CaptureImageView;
			if (captionedImageView != null) {
				captionedImageView.IconIsVisible = captionedImageView.CaptioningIsVisible && (newValue != null);
			}
		}

		public bool IconIsVisible {
			get { return (bool)GetValue(IconIsVisibleProperty); }
			set {
				if (IconIsVisible != value) {
					SetValue(IconIsVisibleProperty, value);
				}
			}
		}

		public ImageSource ImageSource {
			get { return (ImageSource)GetValue(ImageSourceProperty); }
			set {
				if (ImageSource != value) {
					SetValue(ImageSourceProperty, value);
				}
			}
		}

		public double ImageWidth {
			get { return (double)GetValue(ImageWidthProperty); }
			set {
				if (ImageWidth != value) {
					SetValue(ImageWidthProperty, value);
				}
			}
		}

		public double ImageHeight {
			get { return (double)GetValue(ImageHeightProperty); }
			set {
				if (ImageHeight != value) {
					SetValue(ImageHeightProperty, value);
				}
			}
		}

		public double ImageRotation {
			get { return (double)GetValue(ImageRotationProperty); }
			set {
				if (ImageRotation != value) {
					SetValue(ImageRotationProperty, value);
				}
			}
		}

		public double ImageScaleX {
			get { return (double)GetValue(ImageScaleXProperty); }
			set {
				if (ImageScaleX != value) {
					SetValue(ImageScaleXProperty, value);
				}
			}
		}

		public double ImageScaleY {
			get { return (double)GetValue(ImageScaleYProperty); }
			set {
				if (ImageScaleY != value) {
					SetValue(ImageScaleYProperty, value);
				}
			}
		}

		/// <summary>
		/// Only this setter propagates captioning: turning it on recomputes each flag from whether
		/// its content exists, and turning it off clears all five. The bindable property has no
		/// change handler, so a value applied through a binding or SetValue leaves the flags as
		/// they were.
		/// </summary>
		public bool CaptioningIsVisible {
			get { return (bool)GetValue(CaptioningIsVisibleProperty); }
			set {
				if (CaptioningIsVisible != value) {
					SetValue(CaptioningIsVisibleProperty, value);
					if (value) {
						// Turning captioning on is the one path that sets TitleIsVisible from
						// Title.
						TitleIsVisible = !string.IsNullOrEmpty(Title);
						SubtitleIsVisible = !string.IsNullOrEmpty(Subtitle);
						SequenceIsVisible = !string.IsNullOrEmpty(Sequence);
						InfoIsVisible = !string.IsNullOrEmpty(Info);
						IconIsVisible = (IconSource != null);
					} else {
						TitleIsVisible = false;
						SubtitleIsVisible = false;
						SequenceIsVisible = false;
						InfoIsVisible = false;
						IconIsVisible = false;
					}
				}
			}
		}

		public bool MarkupIsVisible {
			get { return (bool)GetValue(MarkupIsVisibleProperty); }
			set {
				if (MarkupIsVisible != value) {
					SetValue(MarkupIsVisibleProperty, value);
				}
			}
		}

		/// <summary>
		/// Shows or hides the canvas itself and requests a repaint only when it becomes visible, so
		/// the overlay then reflects the current MarkupData.
		/// </summary>
		static void HandleMarkupIsVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			var captionedImageView = bindable as CaptureImageView;
			if (captionedImageView != null) {
				bool isVisible = (bool)newValue;
				captionedImageView.MarkupCanvas.IsVisible = isVisible;
				if (isVisible) {
					captionedImageView.MarkupCanvas.InvalidateSurface();
				}
			}
		}

		public ICommand TapCommand {
			get { return (ICommand)GetValue(TapCommandProperty); }
			set {
				if (TapCommand != value) {
					SetValue(TapCommandProperty, value);
				}
			}
		}

		public object TapCommandParameter {
			get { return GetValue(TapCommandParameterProperty); }
			set {
				if (TapCommandParameter != value) {
					SetValue(TapCommandParameterProperty, value);
				}
			}
		}

		public ICommand DoubleTapCommand {
			get { return (ICommand)GetValue(DoubleTapCommandProperty); }
			set {
				if (DoubleTapCommand != value) {
					SetValue(DoubleTapCommandProperty, value);
				}
			}
		}

		public object DoubleTapCommandParameter {
			get { return GetValue(DoubleTapCommandParameterProperty); }
			set {
				if (DoubleTapCommandParameter != value) {
					SetValue(DoubleTapCommandParameterProperty, value);
				}
			}
		}

		public Color BorderColor {
			get { return (Color)GetValue(BorderColorProperty); }
			set {
				if (BorderColor != value) {
					SetValue(BorderColorProperty, value);
				}
			}
		}

		public double BorderWidth {
			get { return (double)GetValue(BorderWidthProperty); }
			set {
				if (BorderWidth != value) {
					SetValue(BorderWidthProperty, value);
				}
			}
		}

		/// <summary>
		/// Event target attached in AddEventHandlers; it forwards to the virtual method so a
		/// subclass can replace the drawing.
		/// </summary>
		void MarkupCanvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e) {
			MarkupCanvasOnPaintSurface(sender, e);
		}

		/// <summary>
		/// Clears the surface to transparent on every paint, so emptying MarkupData leaves a blank
		/// overlay; e.Info gives the pixel size that RenderMarkup uses to scale fractional
		/// coordinates.
		/// </summary>
		protected virtual void MarkupCanvasOnPaintSurface(object sender, SKPaintSurfaceEventArgs e) {
			var info = e.Info;
			var surface = e.Surface;
			var canvas = surface.Canvas;

			canvas.Clear();
			if (!string.IsNullOrEmpty(MarkupData)) {
				RenderMarkup(canvas, MarkupData, containerWidth: info.Width, containerHeight: info.Height);
			}
		}

		/// <summary>
		/// Public way for a caller to force the overlay to repaint.
		/// </summary>
		public virtual void Invalidate() {
			MarkupCanvas.InvalidateSurface();
		}

		/// <summary>
		/// Until this runs, no PaintSurface handler is attached and markup is never drawn; calling
		/// it twice without OnDisappearing in between attaches each handler twice.
		/// </summary>
		public virtual void OnAppearing() {
			AddEventHandlers();
		}

		public virtual void OnDisappearing() {
			RemoveEventHandlers();
		}

		protected virtual void AddEventHandlers() {
			MarkupCanvas.PaintSurface += MarkupCanvas_PaintSurface;
			BindingContextChanged += CaptionedImage_BindingContextChanged;
		}

		protected virtual void RemoveEventHandlers() {
			MarkupCanvas.PaintSurface -= MarkupCanvas_PaintSurface;
			BindingContextChanged -= CaptionedImage_BindingContextChanged;
		}

		void CaptionedImage_BindingContextChanged(object sender, EventArgs e) {
			MarkupCanvas.InvalidateSurface();
		}

		/// <summary>
		/// Draws one highlight in pixels: (normX, normY) is the highlight point, normR its size and
		/// (normX2, normY2) the end point a line runs to, which RenderMarkup sets to the label
		/// position. The stroke string becomes a color through ColorHelper.ToColor and is drawn 5
		/// pixels wide.
		/// </summary>
		void RenderOverlayHighlight(SKCanvas canvas, HighlightStyle style, double normX, double normY, double normR, double normX2, double normY2, string stroke, int containerWidth, int containerHeight) {

			// Fractions become pixels by multiplying by the canvas size; Convert.ToInt32 rounds to
			// nearest, with ties going to even.
			int centerX = System.Convert.ToInt32(normX * containerWidth);
			int centerY = System.Convert.ToInt32(normY * containerHeight);
			// The radius scales by the longer side, so normR 0.1 on a 1000x500 canvas gives 100 in
			// either orientation.
			int radius = System.Convert.ToInt32(normR * Math.Max(containerHeight, containerWidth));

			int x2 = System.Convert.ToInt32(normX2 * containerWidth);
			int y2 = System.Convert.ToInt32(normY2 * containerHeight);

			// dx and dy point from the highlight point to the end point.
			var dx = 1.0 * (x2 - centerX);
			var dy = 1.0 * (y2 - centerY);
			// Atan alone covers only the right half-plane; adding PI when dx is negative gives the
			// full direction. A zero dx gives straight down or up by the sign of dy, or 0 when dy
			// is also 0.
			var angle = dx == 0 ? (Math.Sign(dy) * Math.PI / 2) : (Math.Atan(dy / dx));
			if (dx < 0) angle += Math.PI;

			int headBaseCenterX = System.Convert.ToInt32(centerX + (radius) * Math.Cos(angle));
			int headBaseCenterY = System.Convert.ToInt32(centerY + (radius) * Math.Sin(angle));

			double headAngleOut = (20.0 / 180.0 * Math.PI);
			// Wing tips sit on the radius at 20 degrees either side of the direction to the end
			// point. For example, center (500,250), radius 100 and end (800,250) give angle 0,
			// head1 (594,284) and head2 (594,216).
			int head1X = System.Convert.ToInt32(centerX + (radius) * Math.Cos(angle + headAngleOut));
			int head1Y = System.Convert.ToInt32(centerY + (radius) * Math.Sin(angle + headAngleOut));
			int head2X = System.Convert.ToInt32(centerX + (radius) * Math.Cos(angle - headAngleOut));
			int head2Y = System.Convert.ToInt32(centerY + (radius) * Math.Sin(angle - headAngleOut));

			int headCenterX = centerX;
			int headCenterY = centerY;
			var color = ColorHelper.ToColor(stroke);
			var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = color.ToSKColor(), StrokeWidth = 5 };

			switch (style) {
				case HighlightStyle.Arrow:
					// An arrow needs an end point to aim at; an end point that rounds to (0,0)
					// draws no arrow at all.
					if ((x2 > 0) || (y2 > 0)) {
						// The tip moves a quarter radius toward the end point, (525,250) in the
						// example, with the wings further out at x 594, so the head points back at
						// the highlight point; the shaft below then starts from this tip.
						headCenterX = System.Convert.ToInt32(centerX + (radius) * Math.Cos(angle) * 0.25);
						headCenterY = System.Convert.ToInt32(centerY + (radius) * Math.Sin(angle) * 0.25);

						canvas.DrawLine(headCenterX, headCenterY, head1X, head1Y, paint);
						canvas.DrawLine(headCenterX, headCenterY, head2X, head2Y, paint);
					}
					break;
				case HighlightStyle.Circle:
					// The circle is centered on the highlight point, and its line below starts at
					// that center because headCenter is left unchanged.
					canvas.DrawCircle(centerX, centerY, radius, paint);
					break;
				case HighlightStyle.Box:
					break;
			}
			// For Circle and Box the line runs from the highlight point to the end point.
			if ((x2 > 0) || (y2 > 0)) {
				// In RenderMarkup's calls (x2, y2) is the label center, so when a label is drawn
				// its filled box covers the end of this line.
				canvas.DrawLine(headCenterX, headCenterY, x2, y2, paint);
			}
		}

		/// <summary>
		/// Draws a filled, outlined box with the text centered on the fractional point
		/// (centerNormX, centerNormY), scaled by the canvas size.
		/// </summary>
		void RenderOverlayLabel(SKCanvas canvas, string text, float centerNormX, float centerNormY, string fontFamily, float fontSize, string textColor, string fill, string stroke, int containerWidth, int containerHeight) {
			float centerX = centerNormX * containerWidth;
			float centerY = centerNormY * containerHeight;
			// Applied on top of the minimum that RenderMarkup enforces, so a size of 10 becomes
			// 18.
			fontSize *= 1.8f; // Adjust the font for mobile

			var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = ColorHelper.ToColor(textColor).ToSKColor(), StrokeWidth = 5, TextSize = fontSize };

			SKRect textBounds = default(SKRect);
			// MeasureText fills textBounds with the extent of the text at this TextSize; only its
			// width and height are used to center the box.
			paint.MeasureText(text, ref textBounds);

			float width = textBounds.Width;
			float height = textBounds.Height;

			// For example, center (320,240) with text 100 by 20 gives a box from 270 to 370 across
			// and 230 to 250 down, which the Inflate below widens by 10 on every side to 260..380
			// by 220..260.
			float left = centerX - (width / 2);
			float top = centerY - (height / 2);
			float right = centerX + (width / 2);
			float bottom = centerY + (height / 2);

			float textLeft = left;
			// The baseline sits a fifth of the text height above the box bottom, at 246 in the
			// example.
			float textTop = bottom - (height / 5);

			var rectRegion = new SKRect(left, top, right, bottom);
			rectRegion.Inflate(10, 10);
			var paintFill = new SKPaint { Style = SKPaintStyle.Fill, Color = ColorHelper.ToColor(fill).ToSKColor(), StrokeWidth = 1 };
			var paintStroke = new SKPaint { Style = SKPaintStyle.Stroke, Color = ColorHelper.ToColor(stroke).ToSKColor(), StrokeWidth = 5 };
			// Fill first, then outline, then text, so the outline is not hidden by the fill and
			// the text stays on top of both.
			canvas.DrawRect(rectRegion, paintFill);
			canvas.DrawRect(rectRegion, paintStroke);
			canvas.DrawText(text, textLeft, textTop, paint);
		}
		/// <summary>
		/// Parses the markup string and draws its overlays, returning true if any label or arrow or
		/// circle highlight was drawn; the paint handler ignores the result. Data starting with
		/// &lt;svg or lacking &lt;by: draws nothing. The default sizes apply only when a caller
		/// omits them, and the paint path always passes the canvas size.
		/// </summary>
		bool RenderMarkup(SKCanvas canvas, string markupData, int containerWidth = 640, int containerHeight = 480) {
			bool hasOverlayMarkup = false;
			// match: ^([^<]*)<by:([^;]*);??date:([0-9]{12}>$
			// content: ([^<]*)
			// source: by:([^;]*)
			// timestamp: date:([0-9]{12}
			//          OPTIONAL overlay:(.*) unless ^<by:...> i.e. no content
			if (!string.IsNullOrEmpty(markupData)) {
				if (!markupData.StartsWith("<svg")) {
					if (!string.IsNullOrEmpty(markupData) && markupData.Contains("<by:")) {
						var input = markupData;
						// One record is free text, then <by:source;date: with exactly twelve
						// digits, an optional ;status: of one or two characters from -, 1 and 2,
						// and an optional ;overlay: running up to the closing >. A string holding
						// several records yields one match for each.
						var pattern = "(?<content>[^\\<]*)<by:(?<source>[^;]*);date:(?<timestamp>[0-9]{12})(;status:[\\-12]{1,2})?(;overlay:(?<overlay>[^\\>]*))?>";
						// Splits an overlay into {...} blocks; a block cannot contain }, so blocks
						// never nest.
						var overlayPattern = "{([^}]*)}";
						// A label block is {"text" x y, then up to five optional space-led fields
						// tried in the order fontfamily, fontsize, textfill, labelfill, stroke,
						// then an optional ; and the highlight list. The fields are positional, so
						// in {"Hi" 0.5 0.5 12} the 12 lands in fontfamily, not fontsize.
						var labelPattern = @"{""(?<labeltext>([^""]|"""")*)""\s(?<x>[0-9\\.]+)\s(?<y>[0-9\\.]+)(?<fontfamily>\s[A-Za-z0-9]+)?(?<fontsize>\s[0-9]+)?(?<textfill>\s[\#A-Za-z0-9]+)?(?<labelfill>\s[\#A-Za-z0-9]+)?(?<stroke>\s[\#A-Za-z0-9]+)?;?(?<highlights>(.*))?}";
						// A highlight is an optional type letter and colon, an optional leading
						// comma, then x y r and an optional stroke name. Comma-separated entries
						// such as a:0.2 0.3 0.05,0.6 0.3 0.05 give two matches, the second reusing
						// type a.
						var highlightPattern = @"((?<type>[A-Za-z]):)?(\,)?(?<x>[0-9\.]+)\s(?<y>[0-9\.]+)\s(?<r>[0-9\.]+)\s*(?<stroke>[A-Za-z0-9]+)?";
						if (Regex.IsMatch(input, pattern)) {
							Regex reg = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
							// Each record is handled on its own; content, source and timestamp are
							// read, but only the overlay affects drawing.
							foreach (Match match in reg.Matches(input)) {
								string content = match.Result("${content}").Trim();
								string source = match.Result("${source}").Trim();
								string timestamp = match.Result("${timestamp}").Trim();
								string overlay = match.Result("${overlay}").Trim();

								string labeltext = "";
								string stroke = "";
								string textfill = "";
								string labelfill = "";
								string fontfamily = "";
								string fontsize = "";
								// A record with no overlay, or with an overlay holding no {...}
								// block, draws nothing.
								if (!string.IsNullOrEmpty(overlay) && Regex.IsMatch(overlay, overlayPattern)) {
									Regex oreg = new Regex(overlayPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
									foreach (var omatch in oreg.Matches(overlay)) {
										var s = omatch.ToString();
										// A block that does not fit the label shape is skipped
										// along with any highlights inside it.
										if (Regex.IsMatch(s, labelPattern)) {
											var lreg = new Regex(labelPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
											var lmatch = lreg.Match(s);
											string x = lmatch.Result("${x}").Trim();
											string y = lmatch.Result("${y}").Trim();
											labeltext = lmatch.Result("${labeltext}").Trim();
											fontfamily = lmatch.Result("${fontfamily}").Trim();
											fontsize = lmatch.Result("${fontsize}").Trim();
											textfill = lmatch.Result("${textfill}").Trim();
											labelfill = lmatch.Result("${labelfill}").Trim();
											stroke = lmatch.Result("${stroke}").Trim();

											int centerX = System.Convert.ToInt32(double.Parse(x, CultureInfo.InvariantCulture) * containerWidth);
											int centerY = System.Convert.ToInt32(double.Parse(y, CultureInfo.InvariantCulture) * containerHeight);

											// Highlights are drawn before the label, so the label
											// box paints over any line ending at its center.
											string highlights = lmatch.Result("${highlights}").Trim();
											if (!string.IsNullOrEmpty(highlights) && Regex.IsMatch(highlights, highlightPattern)) {
												var hreg = new Regex(highlightPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
												// The type letter carries forward, so later
												// highlights without a type reuse the last one
												// given. Highlights before the first type letter
												// draw nothing.
												string htype = string.Empty;
												foreach (Match hmatch in hreg.Matches(highlights)) {
													string type = hmatch.Result("${type}").Trim();
													if (!string.IsNullOrEmpty(type)) {
														htype = type;
													}
													string x2 = hmatch.Result("${x}");
													string y2 = hmatch.Result("${y}");
													string r = hmatch.Result("${r}");
													// A highlight with no stroke of its own uses the
													// label's stroke field, which may itself be empty.
													string hstroke = hmatch.Result("${stroke}").Trim();
													if (string.IsNullOrEmpty(hstroke)) {
														hstroke = stroke;
													}

													// Parsing uses the invariant culture, so the dot is
													// the decimal separator in every locale.
													float fX2 = float.Parse(x2, CultureInfo.InvariantCulture);
													float fY2 = float.Parse(y2, CultureInfo.InvariantCulture);
													float fR = float.Parse(r, CultureInfo.InvariantCulture);
													float fX1 = float.Parse(x, CultureInfo.InvariantCulture);
													float fY1 = float.Parse(y, CultureInfo.InvariantCulture);
													// Only a and c, in either case, draw anything; any
													// other letter matches the pattern but draws
													// nothing.
													switch (htype.Length > 0 ? char.ToLower(htype[0]) : ' ') {
														case 'a': // Arrow
															// The highlight's own point is passed as the center
															// and the label's point as the end point, so the
															// line runs from the highlight to the label.
															RenderOverlayHighlight(canvas, HighlightStyle.Arrow, fX2, fY2, fR, fX1, fY1, hstroke, containerWidth, containerHeight);
															hasOverlayMarkup = true;
															break;
														case 'c': // Circle
															RenderOverlayHighlight(canvas, HighlightStyle.Circle, fX2, fY2, fR, fX1, fY1, hstroke, containerWidth, containerHeight);
															hasOverlayMarkup = true;
															break;
													}
												}
											}
											// A label with empty text still draws its highlights
											// above but gets no box.
											if (!string.IsNullOrEmpty(labeltext)) {
												// The font size is raised to at least
												// App.LabelTextSize, which is also the size when none
												// was given.
												float fsize = Math.Max(string.IsNullOrEmpty(fontsize) ? 0 : float.Parse(fontsize, CultureInfo.InvariantCulture), (float)App.LabelTextSize);
												float fx = float.Parse(x, CultureInfo.InvariantCulture);
												float fy = float.Parse(y, CultureInfo.InvariantCulture);
												// Coordinates are passed as fractions, and
												// RenderOverlayLabel scales them by the same
												// container size; the label's stroke color outlines
												// the box.
												RenderOverlayLabel(canvas, labeltext, fx, fy, fontfamily, fsize, textfill, labelfill, stroke, containerWidth, containerHeight);
												hasOverlayMarkup = true;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Stays false for empty or svg data, for data that fits no record, and for overlays
			// with nothing drawable.
			return hasOverlayMarkup;
		}

		/// <summary>
		/// Reports whether MarkupData carries anything to overlay, without drawing. Data starting
		/// with &lt;svg counts as markup here even though RenderMarkup draws nothing for it, and a
		/// record counts once its overlay text is non-empty, whether or not it holds a drawable
		/// block.
		/// </summary>
		public bool HasMarkup {
			get {
				bool hasMarkup = false;
				// match: ^([^<]*)<by:([^;]*);??date:([0-9]{12}>$
				// content: ([^<]*)
				// source: by:([^;]*)
				// timestamp: date:([0-9]{12}
				//          OPTIONAL overlay:(.*) unless ^<by:...> i.e. no content
				if (!string.IsNullOrEmpty(MarkupData)) {
					var input = MarkupData;
					var pattern = "(?<content>[^\\<]*)<by:(?<source>[^;]*);date:(?<timestamp>[0-9]{12})(;status:[\\-12]{1,2})?(;overlay:(?<overlay>[^\\>]*))?>";
					if (input.StartsWith("<svg")) {
						// SVG markup
						hasMarkup = true;
					} else if (Regex.IsMatch(input, pattern)) {
						Regex reg = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
						foreach (Match match in reg.Matches(input)) {
							string overlay = match.Result("${overlay}").Trim();
							// The first record with a non-empty overlay decides the result, and
							// the loop stops there.
							if (!string.IsNullOrEmpty(overlay)) {
								hasMarkup = true;
								break;
							}
						}
					}
				}
				return hasMarkup;
			}
		}
	}
}
