/*
 * Lets a page hand two commands and a popup visibility flag to a reusable tile whose layout comes
 * from compiled XAML. Each value is stored in a bindable property so the hosting page can bind to
 * it. The CLR properties only wrap GetValue and SetValue with a change check.
 */
using Dravoto.SelteNor.Lib;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SectionTileView : ContentView
    {
        #region - Fields -
        /// <summary>
        /// Binds one way with a null default, so the tile holds no command until a host supplies
        /// one.
        /// </summary>
        public static BindableProperty SelectFilterCommandProperty = BindableProperty.Create(
                                propertyName: nameof(SelectFilterCommand),
                                returnType:   typeof(ICommand),
                                declaringType:typeof(SectionTileView),
                                defaultValue: null,
                                defaultBindingMode: BindingMode.OneWay,
                                propertyChanged: null);

        public static BindableProperty ToggleSectionCommandProperty = BindableProperty.Create(
                                propertyName: nameof(ToggleSectionCommand),
                                returnType:   typeof(ICommand),
                                declaringType:typeof(SectionTileView),
                                defaultValue: null,
                                defaultBindingMode: BindingMode.OneWay,
                                propertyChanged: null);

        /// <summary>
        /// Defaults to TwoWay, so a binding declared without a mode also copies values set on this
        /// view back to its source; it starts false.
        /// </summary>
        public static readonly BindableProperty PopupIsVisibleProperty = BindableProperty.Create(
                                propertyName: nameof(PopupIsVisible),
                                returnType:   typeof(bool),
                                declaringType: typeof(SectionTileView),
                                defaultValue: false,
                                defaultBindingMode: BindingMode.TwoWay);
        #endregion

        #region - Construction -
        public SectionTileView()
        {
            // Builds the child elements declared in the matching XAML; it must run before those
            // elements are touched.
            InitializeComponent();
        }
        #endregion

        #region - Instance Properties -
        public ICommand SelectFilterCommand
        {
            get => (ICommand)GetValue(SelectFilterCommandProperty);
            set
            {
                // Skips SetValue when the reference is unchanged; bindings call SetValue directly,
                // so this check applies only to assignments made in code.
                if (SelectFilterCommand != value)
                {
                    SetValue(SelectFilterCommandProperty, value);
                }
            }
        }

        public ICommand ToggleSectionCommand
        {
            get => (ICommand)GetValue(ToggleSectionCommandProperty);
            set
            {
                if (ToggleSectionCommand != value)
                {
                    SetValue(ToggleSectionCommandProperty, value);
                }
            }
        }

        /// <summary>
        /// Flag to indicate whether the popup is visible
        /// </summary>
        public bool PopupIsVisible
        {
            get => (bool)GetValue(PopupIsVisibleProperty);
            set
            {
                // Uses the same guard as the command setters, so assigning the current flag again
                // does nothing here.
                if (PopupIsVisible != value)
                {
                    SetValue(PopupIsVisibleProperty, value);
                }
            }
        }
        #endregion
    }
}
