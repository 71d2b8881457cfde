/*
 * Keeps one shared settings state for the app: save, edit and cancel commands, editing and changed
 * flags, and label and caption text sizes. A static constructor creates the single instance behind
 * a private constructor, so every caller of Instance gets the same object. Commands can be
 * assigned only from within this assembly, and each write goes through BaseViewModel.SetProperty.
 */
using Xamarin.Forms;

namespace Dravoto.SelteNor.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        static SettingsViewModel _instance = null;
        public static SettingsViewModel Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        System.Windows.Input.ICommand _saveCommand = null;
        public System.Windows.Input.ICommand SaveCommand
        {
            get { return _saveCommand; }
            internal set { SetProperty(ref _saveCommand, value); }
        }

        System.Windows.Input.ICommand _editCommand = null;
        public System.Windows.Input.ICommand EditCommand
        {
            get { return _editCommand; }
            internal set { SetProperty(ref _editCommand, value); }
        }

        System.Windows.Input.ICommand _cancelCommand = null;
        public System.Windows.Input.ICommand CancelCommand
        {
            get { return _cancelCommand; }
            internal set { SetProperty(ref _cancelCommand, value); }
        }

        bool _isEditing = false;
        public bool IsEditing
        {
            get { return _isEditing; }
            set { SetProperty(ref _isEditing, value); }
        }

        bool _hasChanged = false;
        public bool HasChanged
        {
            get { return _hasChanged; }
            set { SetProperty(ref _hasChanged, value); }
        }

        /// <summary>
        /// Both text sizes start at 10.
        /// </summary>
        int _labelTextSize = 10;
        public int LabelTextSize
        {
            get { return _labelTextSize; }
            set { SetProperty(ref _labelTextSize, value); }
        }

        int _captionTextSize = 10;
        public int CaptionTextSize
        {
            get { return _captionTextSize; }
            set { SetProperty(ref _captionTextSize, value); }
        }

        SettingsViewModel()
        {
        }
        static SettingsViewModel()
        {
            Instance = new SettingsViewModel();
        }
        /// <summary>
        /// The finalizer clears the static Instance reference.
        /// </summary>
        ~SettingsViewModel()
        {
            Instance = null;
        }
    }
}
