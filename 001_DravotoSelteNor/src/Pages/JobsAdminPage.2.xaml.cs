using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Dravoto.Models.JobModels;
using Dravoto.Models.LogModels;

namespace Dravoto.SelteNor.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class JobsAdminPage : ContentPage
    {
        #region Local Fields

        JobsAdminPageViewModel _viewModel;
        Task _tskSyncTasks;

        #endregion

        #region Ctor

        public JobsAdminPage ()
        {
            InitializeComponent ();
        }

        #endregion

        #region View Model

        public JobsAdminPageViewModel ViewModel
        {
            get
            {
                // The view model is taken from BindingContext on first use and cached, so a later
                // change of BindingContext is not picked up.
                if (_viewModel == null)
                {
                    _viewModel = BindingContext as JobsAdminPageViewModel;
                }
                return _viewModel;
            }
        }

        #endregion

        #region Event Handling

        private async void ViewJobButton_Clicked (object sender, EventArgs e)
        {
            ImageButton ViewButton = (Xamarin.Forms.ImageButton)sender;
            if (ViewButton != null)
            {
                // CommandParameter is expected to hold the tapped Job; anything else throws here,
                // and a null parameter leaves the page unchanged.
                var job = (Job)ViewButton.CommandParameter;

                // Load the job
                if (job != null)
                {
                    ViewModel.BusyText = "";
                    ViewModel.IsBusy = true;

                    // Loads the photo log for the selected Job.
                    PhotoLogDashboard.ResetPage();
                    // App.LoadJob runs on a thread-pool thread so the UI thread stays free to show
                    // the busy state; navigation waits until the load has finished.
                    await Task.Run (() => App.LoadJob (job.Id));

                    // Activate the photo log dashboard
                    await Shell.Current.GoToAsync ("//dashboard");
                    
                    // If LoadJob or navigation throws, this line is skipped and the page stays
                    // busy.
                    ViewModel.IsBusy = false;
                }
            }
        }

        #endregion
    }
}
