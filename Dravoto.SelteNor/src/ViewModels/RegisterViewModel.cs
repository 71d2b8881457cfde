/*
 * Holds the registration form's subscriber code, email address and device name, plus the command
 * that submits them, with every setter going through BaseViewModel.SetProperty. The text fields
 * start as empty strings, and the command can be assigned only from inside this assembly.
 */
using Xamarin.Forms;


namespace Dravoto.SelteNor.ViewModels
{
    public class RegisterViewModel : BaseViewModel
    {
        System.Windows.Input.ICommand _registerCommand = null;
        public System.Windows.Input.ICommand RegisterCommand
        {
            get { return _registerCommand; }
            internal set { SetProperty(ref _registerCommand, value); }
        }

        string _subscriberCode = "";
        public string SubscriberCode
        {
            get { return _subscriberCode; }
            set { SetProperty(ref _subscriberCode, value); }
        }

        string _emailAddress = "";
        public string EmailAddress
        {
            get { return _emailAddress; }
            set { SetProperty(ref _emailAddress, value); }
        }

        string _deviceName = "";
        public string DeviceName
        {
            get { return _deviceName; }
            set { SetProperty(ref _deviceName, value); }
        }
    }
}
