/*
 * A Xamarin.Forms page that shows how many outbox files a transfer cache holds and uploads them on
 * request. OnAppearing binds new commands to a shared view model and subscribes to the cache's
 * upload event, and OnDisappearing undoes this and ends the refresh timer. An upload runs on a
 * pool thread while a 500 ms UI timer refreshes status and button states. Upload progress reaches
 * the view model through an IProgress callback. The monitor flag, its lock and the no-network flag
 * are static, so every instance of the page shares them.
 */
using System;
using System.Threading.Tasks;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Resources;
using Dravoto.SelteNor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferPage : ContentPage
	{
        /// <summary>
        /// Created while the page is shown and cleared when it disappears; UploadFilesAsync passes
        /// whatever value it holds when the upload call is made.
        /// </summary>
        private IProgress<UploadBytesProgress> _progressReporter;

        /// <summary>
        /// Lets the stop call and the timer callback read one flag value, so a tick's refresh and
        /// its return value agree.
        /// </summary>
        private static volatile object locker = new object();
        /// <summary>
        /// Set once the network alert is queued and cleared by the next upload that finds a
        /// network, so repeated taps without a network show one alert.
        /// </summary>
        private static bool _noNetworkMessageShown = false;

        /// <summary>
        /// Set on the UI thread in DoUpload and cleared on the pool thread after the upload;
        /// CanCancel reads it.
        /// </summary>
        private volatile bool _uploadInProgress;
        private static volatile bool IsTransferMonitorRunning;

        protected override void OnAppearing()
        {
            InitializeViewModel();

            base.OnAppearing();

            AddEventHandlers();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            RemoveEventHandlers();

            // The timer callback returns this flag, so clearing it ends the timer on its next
            // tick.
            IsTransferMonitorRunning = false;
        }

        public TransferViewModel ViewModel => TransferViewModel.Instance;

        public TransferPage()
        {
            InitializeComponent();
        }

        private void AddEventHandlers()
        {
            TransferCache.FileUploaded += TransferCache_FileUploaded;

            // Progress<T> built here on the UI thread posts its callback back to that thread, so
            // the view model is updated there.
            if (_progressReporter == null)
            {
                _progressReporter = new Progress<UploadBytesProgress>(args =>
                {
                    ViewModel.TransferProgress = args.PercentComplete;
                });
            }
        }

        private void RemoveEventHandlers()
        {
            TransferCache.FileUploaded -= TransferCache_FileUploaded;

            if (_progressReporter != null)
            {
                _progressReporter = null;
            }
        }

        private void TransferCache_FileUploaded(FileUploadedEventArgs result)
        {
            // Raised on the upload loop's thread; the bound properties change on the UI thread.
            Device.BeginInvokeOnMainThread(RefreshControls);
        }

        private void InitializeViewModel()
        {
            ViewModel.TransferFilesSummary = TransferCache.OutboxFilesSummary;
            // New commands are made on every appearing, each bound to this page's methods.
            ViewModel.UploadCommand = new Command(DoUpload, CanUpload);
            ViewModel.CancelCommand = new Command(DoCancel, CanCancel);

            RefreshTransferStatus();
        }

        private void RefreshControls()
        {
            RefreshTransferStatus();
            UpdateCommands();
        }

        private void RefreshTransferStatus()
        {
            // With an empty outbox, the summary is blanked instead of showing the cache's text.
            if (TransferCache.OutboxFileCount == 0)
            {
                ViewModel.TransferMessage = AppResources.TransferMessageNoFilesWaiting;
                ViewModel.TransferFilesSummary = "";
            }
            else
            {
                ViewModel.TransferMessage = AppResources.TransferMessageFilesWaiting;
                ViewModel.TransferFilesSummary = TransferCache.OutboxFilesSummary;
            }

            if (TransferCache.TransferInProgress)
            {
                ViewModel.TransferProgressSummary = TransferCache.GetFormattedProgressSummary(0);
                ViewModel.TransferStatus = AppResources.TransferStatusRunning;
                ViewModel.TransferProgress = TransferCache.UploadedPercentage;
            }
            else
            {
                ViewModel.TransferProgressSummary = "";
                ViewModel.TransferStatus = "";
                ViewModel.TransferProgress = 0;
            }
        }

        private void DoUpload()
        {
            // The flag is set on the UI thread before the worker starts, so a second quick tap
            // finds it set; CanCancel sees it only after the next RefreshControls.
            if (!_uploadInProgress)
            {
                _uploadInProgress = true;
                // The monitor starts before the await and stops after it, so refresh ticks span
                // the whole upload.
                Task.Run(async () =>
                {
                    StartTransferMonitor();
                    await UploadFilesAsync();
                    StopTransferMonitor();

                    _uploadInProgress = false;
                });
            }
        }

        private void StopTransferMonitor()
        {
            lock (locker)
            {
                IsTransferMonitorRunning = false;   // stop timer
            }
        }

        private void StartTransferMonitor()
        {
            // The flag is set before the timer is scheduled, so the first tick finds it true and
            // keeps the timer running.
            IsTransferMonitorRunning = true;

            Device.StartTimer(TimeSpan.FromMilliseconds(500),  // run timer every .5 seconds
                () =>
                {
                    lock (locker)
                    {
                        if (IsTransferMonitorRunning)
                        {
                            RefreshControls();
                        }

                        // Device.StartTimer repeats while the callback returns true.
                        return IsTransferMonitorRunning; // continue timer until this flag is cleared
                    }
                });
		}

		private async Task UploadFilesAsync()
        {
            if (App.IsNetworkAvailable)
            {
                _noNetworkMessageShown = false;

                // This runs on a pool thread, so the bound properties change on the UI thread.
                Device.BeginInvokeOnMainThread(() => ViewModel.TransferStatus = AppResources.TransferStatusStarting);

                try
                {
                    await TransferCache.StartUploadOutboxFilesAsync(_progressReporter);
                }
                catch (Exception)
                {
                    // The files that were not sent stay in the outbox for a later upload.
                    Device.BeginInvokeOnMainThread(async () => await DisplayAlert("Upload Error", "There was a problem uploading files.\n\nPhotos will be saved locally.\n", "OK"));
                }

                // Runs after both a finished upload and a caught failure, so the page shows the
                // outbox as it now stands.
                Device.BeginInvokeOnMainThread(RefreshControls);
            }
            else if (!_noNetworkMessageShown)
            {
                // The flag is set inside the queued action, on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _noNetworkMessageShown = true;
                    App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable, DisplayAlertAction.Background);
                });
            }
        }
        
        /// <summary>
        /// ChangeCanExecute makes bound buttons query CanUpload and CanCancel again.
        /// </summary>
        private void UpdateCommands()
        {
            ((Command)ViewModel.UploadCommand).ChangeCanExecute();

            ((Command)ViewModel.CancelCommand).ChangeCanExecute();
        }

        private bool CanUpload()
        {
            // Upload is enabled only while the outbox has files.
            return TransferCache.OutboxFileCount > 0;
        }

        private void DoCancel()
        {
        }

        private bool CanCancel()
        {
            // Reflects the flag as of the last UpdateCommands call.
            return _uploadInProgress;
        }
    }
}
