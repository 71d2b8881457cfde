using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlsResourceDictionary : ResourceDictionary
	{
		public ControlsResourceDictionary()
		{
			// Loads the XAML-declared styles; without this call the dictionary stays empty.
			InitializeComponent();
        }
    }
}
