/*
 * Holds the state of a file transfer for a view: upload and cancel commands, summary, message and
 * status texts, and a numeric progress value. A static constructor creates the one instance
 * reached through Instance, and a private constructor keeps others from being made. Every setter
 * is internal, so only code in this assembly updates what the view shows, and each write passes
 * through BaseViewModel.SetProperty.
 */
using Xamarin.Forms;

namespace Dravoto.SelteNor.ViewModels
{
    public class TransferViewModel : BaseViewModel
    {
        static TransferViewModel _instance = null;
        public static TransferViewModel Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        System.Windows.Input.ICommand _uploadCommand = null;
        public System.Windows.Input.ICommand UploadCommand
        {
            get { return _uploadCommand; }
            internal set { SetProperty(ref _uploadCommand, value); }
        }

        System.Windows.Input.ICommand _cancelCommand = null;
        public System.Windows.Input.ICommand CancelCommand
        {
            get { return _cancelCommand; }
            internal set { SetProperty(ref _cancelCommand, value); }
        }

        string _transferFilesSummary = null;
        public string TransferFilesSummary
        {
            get { return _transferFilesSummary; }
            internal set { SetProperty(ref _transferFilesSummary, value); }
        }

        string _transferMessage = null;
        public string TransferMessage
        {
            get { return _transferMessage; }
            internal set { SetProperty(ref _transferMessage, value); }
        }

        string _transferStatus = null;
        public string TransferStatus
        {
            get { return _transferStatus; }
            internal set { SetProperty(ref _transferStatus, value); }
        }

        string _transferProgressSummary = null;
        public string TransferProgressSummary
        {
            get { return _transferProgressSummary; }
            internal set { SetProperty(ref _transferProgressSummary, value); }
        }

        /// <summary>
        /// Progress starts at 0.0, while the text fields start as null.
        /// </summary>
        double _transferProgress = 0.0;
        public double TransferProgress
        {
            get { return _transferProgress; }
            internal set { SetProperty(ref _transferProgress, value); }
        }

        TransferViewModel()
        {
        } 
        static TransferViewModel()
        {
            Instance = new TransferViewModel();
        }
        /// <summary>
        /// The finalizer clears the static Instance reference.
        /// </summary>
        ~TransferViewModel()
        {
            Instance = null;
        }
    }
}
