using Xamarin.Forms;
namespace Dravoto.SelteNor.Styles {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Styles\\ControlsResourceDictionary.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ControlsResourceDictionary : ResourceDictionary {
    }
}
