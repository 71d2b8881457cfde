/*
 * Xamarin.Forms content view whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShellHeaderView : ContentView
    {
        public AppShellHeaderView()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
