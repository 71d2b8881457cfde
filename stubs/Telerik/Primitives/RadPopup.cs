// Stand-in for Telerik's RadPopup: a popup attached to a view, holding its content and its open state; the content takes the binding context of the view it is attached to (there is no renderer to show it).
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>
    /// Bottom is the only placement in this stub, unlike Telerik's PlacementMode, which has more
    /// values.
    /// </summary>
    public enum PlacementMode
    {
        Bottom
    }

    [ContentProperty(nameof(Content))]
    public class RadPopup : BindableObject
    {
        public static readonly BindableProperty PopupProperty =
            BindableProperty.CreateAttached("Popup", typeof(RadPopup), typeof(RadPopup), null, propertyChanged: OnPopupChanged);

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(RadPopup), false);

        public static readonly BindableProperty IsModalProperty =
            BindableProperty.Create(nameof(IsModal), typeof(bool), typeof(RadPopup), false);

        public static readonly BindableProperty PlacementProperty =
            BindableProperty.Create(nameof(Placement), typeof(PlacementMode), typeof(RadPopup), PlacementMode.Bottom);

        public static readonly BindableProperty OutsideBackgroundColorProperty =
            BindableProperty.Create(nameof(OutsideBackgroundColor), typeof(Color), typeof(RadPopup), Color.Default);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(RadPopup), null,
                propertyChanged: (popup, _, content) => InheritContext((BindableObject)content, popup.BindingContext));

        public static RadPopup GetPopup(BindableObject target) => (RadPopup)target.GetValue(PopupProperty);

        public static void SetPopup(BindableObject target, RadPopup popup) => target.SetValue(PopupProperty, popup);

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool IsModal
        {
            get => (bool)GetValue(IsModalProperty);
            set => SetValue(IsModalProperty, value);
        }

        public PlacementMode Placement
        {
            get => (PlacementMode)GetValue(PlacementProperty);
            set => SetValue(PlacementProperty, value);
        }

        public Color OutsideBackgroundColor
        {
            get => (Color)GetValue(OutsideBackgroundColorProperty);
            set => SetValue(OutsideBackgroundColorProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            InheritContext(Content, BindingContext);
        }

        static void OnPopupChanged(BindableObject target, object oldPopup, object newPopup)
        {
            target.BindingContextChanged -= Target_BindingContextChanged;
            if (newPopup == null)
                return;
            target.BindingContextChanged += Target_BindingContextChanged;
            InheritContext((BindableObject)newPopup, target.BindingContext);
        }

        static void Target_BindingContextChanged(object sender, System.EventArgs e)
        {
            var target = (BindableObject)sender;
            InheritContext(GetPopup(target), target.BindingContext);
        }

        static void InheritContext(BindableObject child, object context)
        {
            if (child != null)
                SetInheritedBindingContext(child, context);
        }
    }
}
