using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Telerik.XamarinForms.DataVisualization;

namespace Dravoto.SelteNor.Styles {
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePath("Styles\\ControlsResourceDictionary.xaml")]
    public partial class ControlsResourceDictionary : global::Xamarin.Forms.ResourceDictionary {
        /// <summary>
        /// Loads the compiled XAML styles; the dictionary stays empty until InitializeComponent
        /// runs, so keep this call first.
        /// </summary>
        public ControlsResourceDictionary() {
            InitializeComponent ();
        }
    }
}
