/*
 * Defines a reusable content view whose XAML part is compiled at build time and whose
 * configuration arrives entirely through bindable properties: two commands, a popup visibility
 * flag and sizing values for a grid of tiles. A parent page binds or sets these values. The
 * constructor only loads the XAML, so the view keeps no state of its own beyond the property
 * values.
 */
using Telerik.XamarinForms.Primitives;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Controls
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SectionBrowserView : ContentView
    {
        #region PROPERTIES
        /// <summary>
        /// Starts as null and flows one way from the binding source, so the bound object supplies
        /// the command and the view never writes it back.
        /// </summary>
        public static BindableProperty SelectFilterCommandProperty = BindableProperty.Create("SelectFilterCommand", typeof(System.Windows.Input.ICommand), typeof(SectionBrowserView), null, BindingMode.OneWay);

        public System.Windows.Input.ICommand SelectFilterCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(SelectFilterCommandProperty); }
            set
            {
                // Skips SetValue when the same command reference is assigned again. Bindings and
                // XAML write through SetValue directly, so this check applies only to code that
                // assigns the property.
                if (SelectFilterCommand != value)
                    SetValue(SelectFilterCommandProperty, value);
            }

        }

        public static BindableProperty ToggleSectionCommandProperty = BindableProperty.Create("ToggleSectionCommand", typeof(System.Windows.Input.ICommand), typeof(SectionBrowserView), null, BindingMode.OneWay);

        public System.Windows.Input.ICommand ToggleSectionCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ToggleSectionCommandProperty); }
            set
            {
                if (ToggleSectionCommand != value)
                    SetValue(ToggleSectionCommandProperty, value);
            }

        }

        /// <summary>
        /// Two-way, so when the view itself changes the flag, for example by hiding the popup, the
        /// new value also reaches the bound source.
        /// </summary>
        public static readonly BindableProperty PopupIsVisibleProperty = BindableProperty.Create("PopupIsVisible", typeof(bool), typeof(SectionBrowserView), false, BindingMode.TwoWay);

        public bool PopupIsVisible
        {
            get { return (bool)GetValue(PopupIsVisibleProperty); }
            set
            {
                if (PopupIsVisible != value)
                    SetValue(PopupIsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Number of columns in the grid for the tiles
        /// </summary>
        public static readonly BindableProperty TilesSpanProperty = BindableProperty.Create("TilesSpan", typeof(int), typeof(SectionBrowserView), 1, BindingMode.OneWay);

        /// <summary>
        /// Defaults to 1, giving a single column of tiles until a caller sets a larger span.
        /// </summary>
        public int TilesSpan
        {
            get { return (int)GetValue(TilesSpanProperty); }
            set
            {
                if (TilesSpan != value)
                    SetValue(TilesSpanProperty, value);
            }
        }

        /// <summary>
        /// Width and height both default to 120.0, so tiles are square unless one of them is
        /// overridden.
        /// </summary>
        public static readonly BindableProperty TileWidthProperty = BindableProperty.Create("TileWidth", typeof(double), typeof(SectionBrowserView), 120.0, BindingMode.OneWay);

        public double TileWidth
        {
            get { return (double)GetValue(TileWidthProperty); }
            set
            {
                // Exact double comparison: any different value is stored, however small the
                // difference.
                if (TileWidth != value)
                    SetValue(TileWidthProperty, value);
            }
        }

        public static readonly BindableProperty TileHeightProperty = BindableProperty.Create("TileHeight", typeof(double), typeof(SectionBrowserView), 120.0, BindingMode.OneWay);

        public double TileHeight
        {
            get { return (double)GetValue(TileHeightProperty); }
            set
            {
                if (TileHeight != value)
                    SetValue(TileHeightProperty, value);
            }
        }

        /// <summary>
        /// HeightRequest for the collection of tiles
        /// </summary>
        public static readonly BindableProperty TilesCollectionHeightRequestProperty = BindableProperty.Create("TilesCollectionHeightRequest", typeof(double), typeof(SectionBrowserView), 150.0, BindingMode.OneWay);

        /// <summary>
        /// Defaults to 150.0, which is 30 units more than the default tile height of 120.0.
        /// </summary>
        public double TilesCollectionHeightRequest
        {
            get { return (double)GetValue(TilesCollectionHeightRequestProperty); }
            set
            {
                if (TilesCollectionHeightRequest != value)
                    SetValue(TilesCollectionHeightRequestProperty, value);
            }
        }


        #endregion

        #region CONSTRUCTORS
        public SectionBrowserView()
        {
            // Builds the elements declared in the XAML, so it must run before any code touches
            // them.
            InitializeComponent();
        }
        #endregion
    }
}
