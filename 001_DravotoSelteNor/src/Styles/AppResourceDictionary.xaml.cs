using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Code-behind for the XAML file; compiled at build time per attribute.
        /// </summary>
        public AppResourceDictionary()
		{
			// Loads the XAML-defined styles into this dictionary; required before use.
			InitializeComponent();
		}
    }
}
