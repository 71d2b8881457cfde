/*
 * Holds the job shown on the job details page. Setting Job also raises JobTitle, since JobTitle is
 * derived from it, and InvalidateJob rebuilds the job from App.CurrentJob.
 */
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Resources;

using Dravoto.SelteNor.ViewModels.JobViewModels;

namespace Dravoto.SelteNor.ViewModels
{
    /// <summary>
    /// https://developer.xamarin.com/guides/xamarin-forms/application-fundamentals/backgrounding/
    /// </summary>
    public class JobDetailsViewModel : BaseViewModel
    {
        private static JobDetailsViewModel _instance;

        private ViewJob _viewJob;

        public static JobDetailsViewModel Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        private JobDetailsViewModel() { }
        static JobDetailsViewModel()
        {
            // Constructor
            Instance = new JobDetailsViewModel();
        }

        ~JobDetailsViewModel() // destructor
        {
            Instance = null;
        }


        public ViewJob Job
        {
            get
            {
                return _viewJob;
            }
            set
            {
                if (SetProperty(ref _viewJob, value))
                {
                    NotifyPropertyChanged("JobTitle");
                }
            }
        }

        public string JobTitle
        {
            get
            {
                // Null while no job is set.
                return Job?.Name;
            }
        }

        public void InvalidateJob()
        {
            // Each call wraps App.CurrentJob in a new ViewJob with no photo log. The assignment
            // goes through the Job setter, so Job and JobTitle are raised when SetProperty sees a
            // different value.
            Job = new ViewJob(App.CurrentJob, null);
        }
    }
}
