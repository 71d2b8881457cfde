/*
 * Defines a tile control whose bindable properties carry caption text, a numeric count with its
 * style and colors, an icon, background and text colors, a command with its parameter, and a code
 * string, for the compiled XAML layout to read. Each wrapper property stores its value in the
 * matching static BindableProperty, so bindings and plain assignments share one store. TextStyle
 * and CountStyle are linked so the count follows the caption style unless it is given its own.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoLogElementTileView : ContentView
    {
        /// <summary>
        /// Raised with a Lib.ButtonClickedEventArgs payload through NotifyFilterClicked, not with
        /// the usual sender and EventArgs pair.
        /// </summary>
        public event Lib.ButtonClickedEventHandler Clicked;

        /// <summary>
        /// Forwards the given args to Clicked subscribers, and the null-conditional call makes it a
        /// no-op when nobody has subscribed.
        /// </summary>
        void NotifyFilterClicked(Lib.ButtonClickedEventArgs e)
        {
            Clicked?.Invoke(e);
        }

        #region Property Definitions

        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(PhotoLogElementTileView), string.Empty, BindingMode.OneWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            // Like every setter in this class, it compares with the current value first and skips
            // SetValue when they are equal.
            set { if (Text != value) SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Changing TextStyle raises a change notification for CountStyle too, because CountStyle's
        /// getter falls back to TextStyle; without it, a binding to CountStyle would keep the old
        /// style.
        /// </summary>
        public static BindableProperty TextStyleProperty = BindableProperty.Create("TextStyle", typeof(Style), typeof(PhotoLogElementTileView), null, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((PhotoLogElementTileView)bindable).OnPropertyChanged(nameof(CountStyle)));

        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set { if (TextStyle != value) SetValue(TextStyleProperty, value); }
        }

        /// <summary>
        /// The default of -1 is the count shown before any value is bound or set.
        /// </summary>
        public static readonly BindableProperty CountProperty = BindableProperty.Create("Count", typeof(int), typeof(PhotoLogElementTileView), -1, BindingMode.OneWay);

        public int Count
        {
            get { return (int)GetValue(CountProperty); }
            set { if (Count != value) SetValue(CountProperty, value); }
        }

        public static BindableProperty CountStyleProperty = BindableProperty.Create("CountStyle", typeof(Style), typeof(PhotoLogElementTileView), null, BindingMode.OneWay);

        public Style CountStyle
        {
            // When CountStyle is unset (null), the getter returns TextStyle, so the count badge
            // shares the caption style, also when TextStyle is set later.
            get { return GetValue(CountStyleProperty) != null ? (Style)GetValue(CountStyleProperty) : (Style)GetValue(TextStyleProperty); }
            // The comparison goes through the getter, so while CountStyle is unset, assigning the
            // same Style instance as TextStyle skips SetValue; CountStyle then stays null and
            // keeps following later TextStyle changes.
            set { if (CountStyle != value) SetValue(CountStyleProperty, value); }
        }

        public static BindableProperty CountBackgroundColorProperty = BindableProperty.Create("CountBackgroundColor", typeof(Color), typeof(PhotoLogElementTileView), Color.Transparent, BindingMode.OneWay);

        public Color CountBackgroundColor
        {
            get { return (Color)GetValue(CountBackgroundColorProperty); }
            set { if (CountBackgroundColor != value) SetValue(CountBackgroundColorProperty, value); }
        }

        public static BindableProperty CountTextColorProperty = BindableProperty.Create("CountTextColor", typeof(Color), typeof(PhotoLogElementTileView), Color.Default, BindingMode.OneWay);

        public Color CountTextColor
        {
            get { return (Color)GetValue(CountTextColorProperty); }
            set { if (CountTextColor != value) SetValue(CountTextColorProperty, value); }
        }

        public static BindableProperty IconSourceProperty = BindableProperty.Create("IconSource", typeof(ImageSource), typeof(PhotoLogElementTileView), null, BindingMode.OneWay);

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { if (IconSource != value) SetValue(IconSourceProperty, value); }
        }

        public static BindableProperty IconStyleProperty = BindableProperty.Create("IconStyle", typeof(Style), typeof(PhotoLogElementTileView), null, BindingMode.OneWay);

        public Style IconStyle
        {
            get { return (Style)GetValue(IconStyleProperty); }
            set { if (IconStyle != value) SetValue(IconStyleProperty, value); }
        }

        public static BindableProperty IconBackgroundColorProperty = BindableProperty.Create("IconBackgroundColor", typeof(Color), typeof(PhotoLogElementTileView), Color.Transparent, BindingMode.OneWay);

        public Color IconBackgroundColor
        {
            get { return (Color)GetValue(IconBackgroundColorProperty); }
            set { if (IconBackgroundColor != value) SetValue(IconBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Declared on this type under the same name as the inherited
        /// VisualElement.BackgroundColor, so assignments through a reference typed as this class
        /// reach this property, while code typed as VisualElement reaches the inherited one.
        /// </summary>
        public static BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(PhotoLogElementTileView), Color.Transparent, BindingMode.OneWay);

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { if (BackgroundColor != value) SetValue(BackgroundColorProperty, value); }
        }

        /// <summary>
        /// Color.Default leaves the caption at the platform's default text color until a color is
        /// set.
        /// </summary>
        public static BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(PhotoLogElementTileView), Color.Default, BindingMode.OneWay);

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { if (TextColor != value) SetValue(TextColorProperty, value); }
        }

		/// <summary>
		/// No binding mode is given, so the BindableProperty default mode applies, as for
		/// CommandParameter below.
		/// </summary>
		public static BindableProperty CommandProperty =
			BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(PhotoLogElementTileView), null);

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { if (Command != value) SetValue(CommandProperty, value); }
		}

        public static BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(PhotoLogElementTileView), null);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
                set { if (CommandParameter != value) SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// With OneTime, a binding copies the source value once when the context is applied; later
        /// source changes don't reach Code, though direct assignments still do.
        /// </summary>
        public static readonly BindableProperty CodeProperty = BindableProperty.Create("Code", typeof(string), typeof(PhotoLogElementTileView), string.Empty, BindingMode.OneTime);
        public string Code
        {
            get { return (string)GetValue(CodeProperty); }
            set { if (Code != value) SetValue(CodeProperty, value); }
        }

        #endregion

        /// <summary>
        /// InitializeComponent loads the compiled XAML layout and must run before any named child
        /// elements of the layout are used.
        /// </summary>
        public PhotoLogElementTileView()
		{
			InitializeComponent();
        }
    }
}
