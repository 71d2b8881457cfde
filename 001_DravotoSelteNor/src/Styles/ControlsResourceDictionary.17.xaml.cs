using Xamarin.Forms;
using System.CodeDom.Compiler;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Styles {
    [XamlFilePathAttribute("Styles\\ControlsResourceDictionary.xaml")]
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class ControlsResourceDictionary : ResourceDictionary {
    }
}
