using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace Dravoto.SelteNor.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlsResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Loads the XAML-defined styles; must run before the dictionary is merged or looked up.
        /// </summary>
        public ControlsResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
