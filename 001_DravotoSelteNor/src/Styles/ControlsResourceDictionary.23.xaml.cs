using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlsResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Code-behind constructor for the XAML dictionary; XAML-compiled, so markup errors fail at
        /// build time.
        /// </summary>
        public ControlsResourceDictionary()
        {
            // Must run first, or the dictionary holds none of its styles.
            InitializeComponent();
        }
    }
}
