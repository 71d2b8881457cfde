/*
 * Registers this device with a subscriber account: the user enters a subscriber code, email
 * address and device name, confirms, and the entries go to a web service client. OnAppearing wires
 * RegisterCommand, with CanRegister as its guard, and text changes make the command re-check that
 * guard. DoRegister checks the network and starts RegisterDeviceAsync on a background task, which
 * sends its work back to the UI thread. On success the returned site URL, device details and token
 * are stored on App, state is saved, hubs are set up, and the page moves to the admin route.
 */
using Dravoto.SelteNor.Resources;
using Dravoto.SelteNor.Services;
using Dravoto.SelteNor.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        private RegisterViewModel _registerPageViewModel;

        /// <summary>
        /// Created lazily on first access and never reset, so after that it is never null and the
        /// check in InitializeViewModel always passes.
        /// </summary>
        public RegisterViewModel ViewModel
        {
            get
            {
                if (_registerPageViewModel == null)
                {
                    _registerPageViewModel = new RegisterViewModel();
                }

                return _registerPageViewModel;
            }
        }

        public RegisterPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.CurrentPage = this;
            // Runs on every appearance, so returning to the page builds a new command and clears
            // the subscriber code.
            InitializeViewModel();
        }

        private void InitializeViewModel()
        {
            if (ViewModel != null)
            {
                ViewModel.RegisterCommand = new Command(DoRegister, CanRegister);

                ViewModel.SubscriberCode = "";

                // UpdateCommands does nothing until this is set, so text changes before this point
                // don't touch the command.
                ViewModel.IsReady = true;
            }
        }

        private bool CanRegister()
        {
            // The code must have at least 10 characters: "123456789" disables the command and
            // "1234567890" enables it. The null-or-empty test runs first so Length is never read
            // on null.
            return (!string.IsNullOrEmpty(ViewModel.SubscriberCode) && ViewModel.SubscriberCode.Length >= 10);
        }

        private void DoRegister()
        {
            if (!App.IsNetworkAvailable)
            {
                Device.BeginInvokeOnMainThread(() => {
                    string title = AppResources.NetworkUnavailableTitle;
                    string message = AppResources.NetworkUnavailableMessage;
                    string cancel = AppResources.CancelText;
                    DisplayAlert(title, message, cancel);
                });
                return;
            }

            // Passes showDialog as true so the user confirms first; exitPage keeps its default of
            // true.
            Task.Run(async () => await RegisterDeviceAsync(true));
        }

        /// <summary>
        /// The outer method awaits nothing, so its task completes as soon as the UI-thread work is
        /// queued, not when registration ends.
        /// </summary>
        private async Task RegisterDeviceAsync(bool showDialog = false, bool exitPage = true)
        {
            // need to use this because RegisterDeviceAsync runs on a background thread and we can only set field value of ViewModel property on the UI thread
            Device.BeginInvokeOnMainThread(async () => {
                string subscriverCode = ViewModel.SubscriberCode;
                string emailAddress = ViewModel.EmailAddress;
                string deviceName = ViewModel.DeviceName;

                if (showDialog)
                {
                    bool result = await ShowRegisterDeviceAlert(subscriverCode, emailAddress, deviceName);
                    if (!result)
                    {
                        // Cancelling the confirmation returns before any busy state is set, so the
                        // page stays as it was.
                        return;
                    }
                }

                ViewModel.BusyText = AppResources.RegisterDeviceBusyText;
                ViewModel.IsBusy = true;

                CmdCentralWSClient cmdCentralWSClient = new CmdCentralWSClient();
                CmdCentralWSClient.RegisterDeviceResponse response = await cmdCentralWSClient.RegisterDeviceAsync(subscriverCode, emailAddress, deviceName);

                ViewModel.IsBusy = false;

                // A null response counts as failure; the user sees the failure alert and exitPage
                // is cleared so they stay on the page to retry.
                if (response != null)
                {
                    // These App values are assigned before StoreApplicationState and
                    // SetupSignalrHubs are called.
                    App.WebRootURL = response.SiteUrl;
                    App.DeviceCode = response.DeviceCode;
                    App.DeviceName = response.DeviceName;
                    App.WebAccessToken = response.Token;

                    // save the state of the application so the user only has to log in once
                    App.Instance.StoreApplicationState();

                    // setup the signalr channels
                    App.Instance.SetupSignalrHubs();

                    // display success message
                    string title = AppResources.AlertSuccessTitle;
                    string message = String.Format(AppResources.RegistrationSuccessMessage, response.SubscriberName, response.SiteUrl, response.DeviceName);
                    await DisplayAlert(title, message, AppResources.OKText);
                }
                else
                {
                    // display failure message
                    string title = AppResources.AlertFailedTitle;
                    string message = AppResources.RegistrationFailedMessage;
                    await DisplayAlert(title, message, AppResources.OKText);

                    exitPage = false;
                }

                if (exitPage)
                {
                    ViewModel.BusyText = "";
                    // Busy is set again with empty text so the page stays blocked until navigation
                    // happens.
                    ViewModel.IsBusy = true;
                    Device.StartTimer(TimeSpan.FromMilliseconds(10), () =>
                    {
                        // return to the admin home page
                        Shell.Current.GoToAsync("//admin");
                        // Returning false stops the timer, so navigation runs once, about 10 ms
                        // later.
                        return false;
                    });
                }

            });

        }

        private async Task<bool> ShowRegisterDeviceAlert(string subscriverCode, string emailAddress, string deviceName)
        {
            string title = "Confirm";
            string message = "Subscriber Code:  " + subscriverCode;
            bool result = await DisplayAlert(title, message, "OK", "Cancel");
            return result;
        }

        void UpdateCommands()
        {
            // ChangeCanExecute makes the command query CanRegister again, which enables or
            // disables the bound control.
            if (ViewModel.IsReady)
            {
                ((Command)ViewModel.RegisterCommand).ChangeCanExecute();
            }
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change re-checks whether registration is allowed.
            UpdateCommands();
        }
    }
}
