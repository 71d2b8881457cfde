/*
 * A carousel control that turns single taps into its own Tapped event and exposes the most
 * recently constructed carousel through the static Instance property. The constructor loads the
 * XAML, attaches a one-tap gesture recognizer whose handler forwards the tap's arguments to Tapped
 * subscribers, and then records itself as Instance. Tap and double-tap commands, each with a
 * parameter, are declared as one-way bindable properties whose change callbacks do nothing.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CaptureCarouselView : CarouselView
    {
		/// <summary>
		/// Subscribers receive only the tap arguments, with no sender.
		/// </summary>
		public delegate void TappedHandler(TappedEventArgs e);

		/// <summary>
		/// Shared by all carousels; each constructor call overwrites it, so with two carousels
		/// alive it refers to the later one.
		/// </summary>
		private static CaptureCarouselView _instance = null;
		public static CaptureCarouselView Instance
		{
			get
			{
				return _instance;
			}
			private set
			{
				if (_instance != value)
					_instance = value;
			}
		}

		#region Construction
		public CaptureCarouselView()
        {
            InitializeComponent();

            // add tap handler
			var tap = new TapGestureRecognizer()
			{
				NumberOfTapsRequired = 1
			};
			tap.Tapped += Tap_Tapped;
			GestureRecognizers.Add(tap);

			// Instance is assigned last, after the tap recognizer is attached.
			Instance = this;
		}
		#endregion

		#region Notifications
		public event TappedHandler Tapped;
		void NotifyTapped(TappedEventArgs e)
		{
			// With no subscribers the null-conditional invoke makes the tap a no-op.
			Tapped?.Invoke(e);
		}
		void Tap_Tapped(object sender, EventArgs e)
		{
			// The cast relies on the recognizer passing TappedEventArgs; any other EventArgs type
			// would throw InvalidCastException here.
			NotifyTapped((TappedEventArgs)e);
		}
        #endregion

        #region Commands
        #region Tap
        /// <summary>
        /// Default is null and the binding mode is OneWay, so changes flow from the binding source
        /// into the control, not back.
        /// </summary>
        public static BindableProperty TapCommandProperty =
			BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(CaptureCarouselView), null, BindingMode.OneWay, null, HandleTapCommandPropertyChanged);
		public ICommand TapCommand
		{
			get { return (ICommand)GetValue(TapCommandProperty); }
			set
			{
				// Reference comparison skips SetValue when the same command object is assigned
				// again.
				if (TapCommand != value)
				{
					SetValue(TapCommandProperty, value);
				}
			}
		}
		static void HandleTapCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
		}

		public static BindableProperty TapCommandParameterProperty =
			BindableProperty.Create(nameof(TapCommandParameter), typeof(object), typeof(CaptureCarouselView), null, BindingMode.OneWay, null, HandleTapCommandParameterPropertyChanged);
		public object TapCommandParameter
		{
			get { return GetValue(TapCommandParameterProperty); }
			set
			{
				if (TapCommandParameter != value)
				{
					SetValue(TapCommandParameterProperty, value);
				}
			}
		}
		static void HandleTapCommandParameterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
		}
        #endregion

        #region DoubleTap
        /// <summary>
        /// Declared the same way as TapCommandProperty, with its own parameter property below.
        /// </summary>
        public static BindableProperty DoubleTapCommandProperty =
			BindableProperty.Create(nameof(DoubleTapCommand), typeof(ICommand), typeof(CaptureCarouselView), null, BindingMode.OneWay, null, HandleDoubleTapCommandPropertyChanged);
		public ICommand DoubleTapCommand
		{
			get { return (ICommand)GetValue(DoubleTapCommandProperty); }
			set
			{
				if (DoubleTapCommand != value)
				{
					SetValue(DoubleTapCommandProperty, value);
				}
			}
		}
		static void HandleDoubleTapCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
		}

		public static BindableProperty DoubleTapCommandParameterProperty =
			BindableProperty.Create(nameof(DoubleTapCommandParameter), typeof(object), typeof(CaptureCarouselView), null, BindingMode.OneWay, null, HandleDoubleTapCommandParameterPropertyChanged);
		public object DoubleTapCommandParameter
		{
			get { return GetValue(DoubleTapCommandParameterProperty); }
			set
			{
				if (DoubleTapCommandParameter != value)
				{
					SetValue(DoubleTapCommandParameterProperty, value);
				}
			}
		}
		static void HandleDoubleTapCommandParameterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
		}
		#endregion
		#endregion
	}
}
