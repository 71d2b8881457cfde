/*
 * Holds the job and its photo log shown on the job info page. Assigning a different Job also
 * raises JobTitle and PhotoLog, both of which are read through Job. InvalidateJob either swaps in
 * a new job built from App.CurrentJob and App.ViewPhotoLog or, when the job code is unchanged,
 * only refreshes the existing photo log.
 */
using System.Windows.Input;

using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Resources;

using Dravoto.SelteNor.ViewModels.JobViewModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.ViewModels
{
    /// <summary>
    /// https://developer.xamarin.com/guides/xamarin-forms/application-fundamentals/backgrounding/
    /// </summary>
    public class JobInfoViewModel : BaseViewModel
    {
        private static JobInfoViewModel _instance;

        private ViewJob _viewJob;

        private ICommand _flipCommand;

        private bool _isBusy;


        public static JobInfoViewModel Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        private JobInfoViewModel() { }
        static JobInfoViewModel()
        {
            // Constructor
            Instance = new JobInfoViewModel();
        }

        ~JobInfoViewModel() // destructor
        {
            Instance = null;
        }


        public ViewJob Job
        {
            get { return _viewJob; }
            set
            {
                if (SetProperty(ref _viewJob, value))
                {
                    NotifyPropertyChanged("JobTitle");
                    NotifyPropertyChanged("PhotoLog");
                }
            }
        }

        /// <summary>
        /// Derived from Job and raised when Job changes.
        /// </summary>
        public ViewPhotoLog PhotoLog
        {
            get
            {
                return Job?.PhotoLog;
            }
        }

        public ICommand FlipCommand
        {
            get { return _flipCommand; }
            internal set { SetProperty(ref _flipCommand, value); }
        }


        public string JobTitle
        {
            get
            {
                return Job?.Name;
            }
        }

        public void InvalidateJob()
        {
            // A new wrapper is made only when there is none yet or App.CurrentJob has a different
            // Code. When Job is set, App.CurrentJob must be non-null because its Code is read.
            if (Job == null || Job.Code != App.CurrentJob.Code)
            {
                Job = new ViewJob(App.CurrentJob, App.ViewPhotoLog);
            }
            else
            {
                // When the job code is the same, Job is kept and its photo log is told to
                // invalidate, so the PhotoLog property itself raises no change.
                Job.PhotoLog.Invalidate();
            }
        }

        /// <summary>
        /// Hides BaseViewModel.IsBusy with a separate field; code that reaches this object as a
        /// BaseViewModel reads and sets the base value instead.
        /// </summary>
        public new bool IsBusy
        {
            get { return _isBusy; }
            internal set { SetProperty(ref _isBusy, value); }
        }
    }
}
