/*
 * Tracks the job currently shown by the app shell. Unlike the other view models here, the
 * constructor is public and each new object overwrites Instance, so the newest one wins. The
 * finalizer clears Instance only if it still points at itself, so a later shell's reference is
 * kept.
 */
using Dravoto.SelteNor.Lib;

using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using Dravoto.SelteNor.ViewModels.JobViewModels;

namespace Dravoto.SelteNor.ViewModels
{
    /// <summary>
    /// https://developer.xamarin.com/guides/xamarin-forms/application-fundamentals/backgrounding/
    /// </summary>
    public class AppShellViewModel : BaseViewModel
    {
        private ViewJob _currentJob;

        public static AppShellViewModel Instance { get; private set; }

        /// <summary>
        /// Construtor
        /// </summary>
        public AppShellViewModel()
        {
            Instance = this;
        }

        ~AppShellViewModel() // destructor
        {
            if (Instance == this)
                Instance = null;
        }


        public ViewJob CurrentJob
        {
            get { return _currentJob; }
            set { SetProperty(ref _currentJob, value); }
        }
    }
}
