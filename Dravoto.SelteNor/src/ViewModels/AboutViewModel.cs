/*
 * Holds the single shared view model for the about tab. The static constructor creates the one
 * instance behind Instance before its first use, and the private constructor keeps other code from
 * making more. The commands have internal setters, so code elsewhere in the assembly supplies
 * them, and replacing one raises a change notification. AppVersion and AppInfo are computed from
 * App on every read and never raise notifications themselves, so a view sees new values only when
 * it reads them again.
 */
using System;
using System.Windows.Input;

using Xamarin.Essentials;

using Dravoto.SelteNor.Lib;

using Dravoto.SelteNor.Resources;

namespace Dravoto.SelteNor.ViewModels
{
    /// <summary>
    /// https://developer.xamarin.com/guides/xamarin-forms/application-fundamentals/backgrounding/
    /// </summary>
    public class AboutViewModel : BaseViewModel
    {
        private static AboutViewModel _instance;

        private ICommand _resetCommand;
        private ICommand _dumpDatabaseCommand;

        public static AboutViewModel Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        private AboutViewModel() { }
        static AboutViewModel()
        {
            // Constructor
            Instance = new AboutViewModel();
        }

        ~AboutViewModel() // destructor
        {
            Instance = null;
        }


        /// <summary>
        /// The command to trigger reset
        /// </summary>
        public ICommand ResetCommand
        {
            get { return _resetCommand; }
            internal set { SetProperty(ref _resetCommand, value); }
        }

        public ICommand DumpDatabaseCommand
        {
            get { return _dumpDatabaseCommand; }
            internal set { SetProperty(ref _dumpDatabaseCommand, value); }
        }


        public string AppVersion
        {
            get { return App.GetVersion(); }
        }

        public string AppInfo
        {
            get
            {
                // Fills the four placeholders of the resource template in order: web root URL,
                // subscriber type, then localized yes or no text for high-resolution upload and
                // for push.
                return
                        String.Format(AppResources.AdminAboutTabInfoTemplate,
                            App.WebRootURL,
                            App.SubscriberType,  // Free
                            App.CanUploadHighResolution ? AppResources.YesText : AppResources.NoText,
                            App.IsPushEnabled ? AppResources.YesText : AppResources.NoText
                            );
            }
        }
    }
}
