/*
 * Provides the About screen, which binds a reset command onto the shared AboutViewModel whenever
 * the page appears. Invoking reset asks the user for confirmation on the main thread and, if
 * confirmed, clears the stored web URL and access token and then saves application state.
 */
using Dravoto.SelteNor.Pages;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the shared singleton, so the command assigned on each appearance replaces any
        /// command set earlier.
        /// </summary>
        public AboutViewModel ViewModel { get { return AboutViewModel.Instance; } }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            dumpDatabaseButton.IsVisible = false;
            InitializeViewModel();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void InitializeViewModel()
        {
            if (ViewModel != null)
            {
                ViewModel.ResetCommand = new Command(DoReset);
            }
        }

        private void DoReset()
        {
            // Nothing is cleared unless the user picks the Yes option.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert(AppResources.ResetDialogTitle, AppResources.ResetDialogMessage, AppResources.YesText, AppResources.CancelText);
                if (answer)
                {
                    ResetApplicationData();
                }
            });
        }

        private void DoDumpDatabase()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert("Dump Database", "Do you want to dump the database?", AppResources.YesText, AppResources.CancelText);
                if (answer)
                {
                    App.DumpDatabase();
                }
            });
        }

        private void ResetApplicationData()
        {
            // Both values are cleared before StoreApplicationState runs, so the saved state
            // includes the reset.
            App.WebRootURL = "";
            App.WebAccessToken = "";
            App.Instance.StoreApplicationState();
        }
    }
}
