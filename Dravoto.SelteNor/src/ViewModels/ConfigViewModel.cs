/*
 * Keeps the shared state of the configuration page: whether it is being edited, whether anything
 * changed, and the site URL being entered. As with the other singletons here, the static
 * constructor creates the only instance, reached through Instance. Code in the same assembly
 * assigns the save, edit and cancel commands through internal setters. Each setter goes through
 * SetProperty, so bindings hear about a value only when it differs from the stored one.
 */
using System.Windows.Input;


using Xamarin.Forms;

using Dravoto.SelteNor.Lib;

using Dravoto.SelteNor.Resources;

namespace Dravoto.SelteNor.ViewModels
{
    /// <summary>
    /// https://developer.xamarin.com/guides/xamarin-forms/application-fundamentals/backgrounding/
    /// </summary>
    public class ConfigViewModel : BaseViewModel
    {
        private static ConfigViewModel _instance;

        private ICommand _saveCommand;
        private ICommand _editCommand;
        private ICommand _cancelCommand;

        private bool _isEditing;
        private bool _hasChanged;

        /// <summary>
        /// Starts as an empty string rather than null, so bindings that read SiteUrl before it is
        /// set never get null.
        /// </summary>
        private string _siteUrl = "";

        public static ConfigViewModel Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        private ConfigViewModel() { }
        /// <summary>
        /// Runs once, before Instance is first read, so Instance is already filled on first access.
        /// </summary>
        static ConfigViewModel()
        {
            // Constructor
            Instance = new ConfigViewModel();
        }

        ~ConfigViewModel() // destructor
        {
            Instance = null;
        }


        /// <summary>
        /// The command to trigger save
        /// </summary>
        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            internal set { SetProperty(ref _saveCommand, value); }
        }

        /// <summary>
        /// The command to trigger editing
        /// </summary>
        public ICommand EditCommand
        {
            get { return _editCommand; }
            internal set { SetProperty(ref _editCommand, value); }
        }

        /// <summary>
        /// The command to trigger cancel
        /// </summary>
        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            internal set { SetProperty(ref _cancelCommand, value); }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { SetProperty(ref _isEditing, value); }
        }

        public bool HasChanged
        {
            get { return _hasChanged; }
            set { SetProperty(ref _hasChanged, value); }
        }


        public string SiteUrl
        {
            get { return _siteUrl; }
            set { SetProperty(ref _siteUrl, value); }
        }
    }
}
