/*
 * Base content page that registers itself as the app's current page on each appearance and offers
 * empty sleep and resume hooks for subclasses.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasePage : ContentPage
    {
        public BasePage()
        {
            InitializeComponent();
        }

        internal virtual void OnAppSleep()
        {
        }

        internal virtual void OnAppResume()
        {
        }

        protected override void OnAppearing()
        {
            // Set on every appearance, so the most recently shown page replaces the previous one.
            App.CurrentPage = this;
            base.OnAppearing();
        }
    }
}
