using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XE = Xamarin.Essentials;

namespace Dravoto.SelteNor.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlsResourceDictionary : ResourceDictionary
    {
        public ControlsResourceDictionary()
        {
            // InitializeComponent must run first, because it creates the four style fields that
            // the setters below are added to.
            InitializeComponent();

            // Application.Current.Resources must already hold OpenSansRegular, FontSizeSmall and
            // FontSizeMicro, so this dictionary has to be built after those are loaded. A missing
            // key throws KeyNotFoundException.
            BorderlessEntryStyle.Setters.Add(new Setter()
            {
                Property = Entry.FontFamilyProperty,
                Value = Application.Current.Resources["OpenSansRegular"]
            });

            EntryStyle.Setters.Add(new Setter()
            {
                Property = Entry.FontFamilyProperty,
                Value = Application.Current.Resources["OpenSansRegular"]
            });

            PickerStyle.Setters.Add(new Setter()
            {
                Property = Picker.FontFamilyProperty,
                Value = Application.Current.Resources["OpenSansRegular"]
            });

            EditorStyle.Setters.Add(new Setter()
            {
                Property = Editor.FontFamilyProperty,
                Value = Application.Current.Resources["OpenSansRegular"]
            });

            // Platforms other than iOS and Android get only the font family, with no size setters.
            if (XE.DeviceInfo.Platform == XE.DevicePlatform.iOS) {
                // The size resources are unboxed with a (double) cast, so they must be stored as
                // doubles; an int or a string throws InvalidCastException. For example, if
                // FontSizeSmall is 14, the text here becomes 18.
                BorderlessEntryStyle.Setters.Add(new Setter()
                {
                    Property = Entry.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                EntryStyle.Setters.Add(new Setter()
                {
                    Property = Entry.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                PickerStyle.Setters.Add(new Setter()
                {
                    Property = Picker.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                EditorStyle.Setters.Add(new Setter()
                {
                    Property = Editor.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                // EditorStyle gets no label size on either platform.
                BorderlessEntryStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeMicro"]) + 4.0
                });

                EntryStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeMicro"]) + 4.0
                });

                PickerStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeMicro"]) + 4.0
                });
            }
            else if (XE.DeviceInfo.Platform == XE.DevicePlatform.Android)
            {
                BorderlessEntryStyle.Setters.Add(new Setter()
                {
                    Property = Entry.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                EntryStyle.Setters.Add(new Setter()
                {
                    Property = Entry.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                // On Android the picker keeps FontSizeSmall unchanged, while the other controls
                // get +4.
                PickerStyle.Setters.Add(new Setter()
                {
                    Property = Picker.FontSizeProperty,
                    Value = (double)Application.Current.Resources["FontSizeSmall"]
                });

                EditorStyle.Setters.Add(new Setter()
                {
                    Property = Editor.FontSizeProperty,
                    Value = ((double)Application.Current.Resources["FontSizeSmall"]) + 4.0
                });

                // On Android the label sizes use FontSizeMicro as it is; only iOS adds 4.
                BorderlessEntryStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = (double)Application.Current.Resources["FontSizeMicro"]
                });

                EntryStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = (double)Application.Current.Resources["FontSizeMicro"]
                });

                PickerStyle.Setters.Add(new Setter()
                {
                    Property = Label.FontSizeProperty,
                    Value = (double)Application.Current.Resources["FontSizeMicro"]
                });
            }
        }
    }
}
