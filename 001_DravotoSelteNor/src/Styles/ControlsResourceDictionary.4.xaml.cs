namespace Dravoto.SelteNor.Styles {
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Styles\\ControlsResourceDictionary.xaml")]
    public partial class ControlsResourceDictionary : Xamarin.Forms.ResourceDictionary {
    }
}
