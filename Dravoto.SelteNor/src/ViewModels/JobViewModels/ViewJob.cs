/*
 * Wraps a job for display. It adds site and project view models built from the job, plus an
 * optional photo log. Helpers wrap a sequence of jobs that all share one open command.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Dravoto.Models.JobModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.ViewModels.JobViewModels
{
    public class ViewJob : NamedEntityViewModel
    {
        ICommand _openCommand;
        ICommand _filterTapCommand;
        ViewProject _viewProject;
        ViewSite _viewSite;
        ViewPhotoLog _viewPhotoLog;

        /// <summary>
        /// Another name for the base Code value; reads and writes go straight through to Code.
        /// </summary>
        public string RecordLocator { get { return Code; } private set { Code = value; } }

        public ICommand OpenCommand { get { return _openCommand; } internal set { SetProperty(ref _openCommand, value); } }
        public ICommand FilterTapCommand { get { return _filterTapCommand; } internal set { SetProperty(ref _filterTapCommand, value); } }
        public ViewProject Project { get { return _viewProject; } private set { SetProperty(ref _viewProject, value); } }
        public ViewSite Site { get { return _viewSite; } private set { SetProperty(ref _viewSite, value); } }
        public ViewPhotoLog PhotoLog
        {
            get { return _viewPhotoLog; }
            private set
            {
                // The extra notices fire only when SetProperty reports a change, so names that
                // depend on the log refresh together with it.
                if (SetProperty(ref _viewPhotoLog, value))
                {
                    NotifyPropertyChanged("TotalSectionsCount");
                    NotifyPropertyChanged(nameof(AllPhotos));
                }
            }
        }

        /// <summary>
        /// Null while no photo log is attached, rather than an empty sequence.
        /// </summary>
        public IEnumerable<ViewPhoto> AllPhotos => PhotoLog?.AllPhotos;
        
        public ViewJob(Job job, ViewPhotoLog photoLog = null) : base(job)
        {
            // Site and Project stay null when the job lacks them.
            if (job?.Site != null) Site = new ViewSite(job.Site);
            if (job?.Project != null) Project = new ViewProject(job.Project);
            PhotoLog = photoLog;
        }
        public static ViewJob Create(Job job, ICommand openCommand = null)
        {
            return new ViewJob(job) { OpenCommand = openCommand };
        }

        public static List<ViewJob> CreateList(IEnumerable<Job> jobs, ICommand openCommand = null)
        {
            // A null jobs input returns null instead of an empty list, and every created item gets
            // the same openCommand.
            List<ViewJob> list = null;
            if (jobs != null)
            {
                list = new List<ViewJob>();
                foreach (var job in jobs)
                {
                    list.Add(Create(job, openCommand));
                }
            }
            return list;
        }
    }
}
