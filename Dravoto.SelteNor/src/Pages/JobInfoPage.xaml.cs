/*
 * Shows job details on a carousel page, rebuilding the shared JobInfoViewModel's Job from the
 * app's current job and photo log each time the page appears. Appearing wires commands and
 * subscribes to view model and app events, and disappearing removes them again, so subscriptions
 * exist only while the page is visible. Tapping a filter tile navigates to the photo log route
 * with that filter. Layout changes switch the child views between vertical and horizontal
 * arrangement according to screen rotation.
 */
using System;
using System.ComponentModel;
using Dravoto.Models;
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Services;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.Constants;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class JobInfoPage : CarouselPage
	{
		public JobInfoViewModel ViewModel => JobInfoViewModel.Instance;

		public App App => App.Instance;

        public JobInfoPage()
		{
			InitializeComponent();
            InitializePageSettings();
        }

        private void InitializePageSettings()
        {
        }

        private void InitializeViewModel()
        {
            // Job is replaced only when a photo log exists; otherwise the earlier Job stays on the
            // view model.
            if (ViewModel != null && App.ViewPhotoLog != null)
            {
                ViewModel.IsBusy = true;
                ViewModel.Job = new ViewModels.JobViewModels.ViewJob(App.CurrentJob, App.ViewPhotoLog);
            }

            // Runs after Job is assigned so that the new job gets its filter tap command.
            SetupCommands();

            // With no job loaded there is no photo log, and the page shows no job.
            App.ViewPhotoLog?.Invalidate();

            // Clears the busy flag, whether it was set just above, by OnDisappearing or by a
            // filter tap.
            ViewModel.IsBusy = false;
        }

        protected override void OnAppearing()
        {
            InitializeViewModel();
            base.OnAppearing();
            // Subscribes after the base call, and SetupCommands runs a second time here.
            AddEventHandlers();
        }

        protected override void OnDisappearing()
        {
            RemoveEventHandlers();
            base.OnDisappearing();
            // The page stays busy until InitializeViewModel runs on the next appearance.
            ViewModel.IsBusy = true;
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void AddEventHandlers()
        {
            SetupCommands();

            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            App.OnPhotoReviewUpdateReceived += App_OnPhotoReviewUpdateReceived;
        }

        private void App_OnPhotoReviewUpdateReceived(string id, int status, string newNote, string overlayMetadata, int exportRotate, string formattedNotes, string allNotes)
        {
        }

        private void RemoveEventHandlers()
        {
            App.OnPhotoReviewUpdateReceived -= App_OnPhotoReviewUpdateReceived;
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            // Set to null on leaving and rebuilt by SetupCommands when the page next appears.
            ViewModel.FlipCommand = null;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void SetupCommands()
        {
            ViewModel.FlipCommand = new Command(DoFlip);
			if (ViewModel.Job != null)
				ViewModel.Job.FilterTapCommand = new Command<object>(DoFilterTileTap);
        }

        private void DoFilterTileTap(object parameter)
        {
	        // The command parameter must be a PhotoFilter, or this cast throws.
	        PhotoFilter filter = (PhotoFilter) parameter;

	        ViewModel.IsBusy = true; 
	        // Navigation is posted to the main thread, and IsBusy stays true while the route
	        // changes.
	        Device.BeginInvokeOnMainThread( async () => 
	        {
		        await Shell.Current.GoToAsync($"//photolog/?filter={filter}");
	        });
        }

        private void DoFlip()
        {
        }

        /// <summary>
        /// Turns the first element edge-on over 300 ms, swaps visibility, then turns the second in
        /// from 90 degrees, 600 ms in all.
        /// </summary>
        async System.Threading.Tasks.Task Flip(VisualElement @from, VisualElement to)
        {
            await @from.RotateYTo(-90, 300, Easing.SpringIn);
            to.RotationY = 90;
            to.IsVisible = true;
            from.IsVisible = false;
            await to.RotateYTo(0, 300, Easing.SpringOut);
        }

        private void ContentPage_LayoutChanged(object sender, System.EventArgs e)
        {
            App.RefreshScreenMetrics();
            switch (App.ScreenRotation)
            {
                case DisplayRotation.Rotation0:
                case DisplayRotation.Rotation180:
                    jobInfoView.PageLayout = StackOrientation.Vertical;
                    jobDetailsView.PageLayout = StackOrientation.Vertical;
                    // For example, a 1920 screen height at density 3 gives 640 - 410 = 230 for the
                    // map.
                    jobDetailsView.MapHeight = (App.ScreenHeight / App.ScreenDensity) - 410;
                    break;
                case DisplayRotation.Rotation90:
                case DisplayRotation.Rotation270:
                    jobInfoView.PageLayout = StackOrientation.Horizontal;
                    jobDetailsView.PageLayout = StackOrientation.Horizontal;
                    jobDetailsView.MapHeight = (App.ScreenHeight / App.ScreenDensity) - 250;
                    break;
            }
        }
    }
}
