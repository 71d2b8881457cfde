/*
 * Backs the jobs admin page, which switches between browsing, creating and downloading jobs
 * through Mode. The static constructor makes a single instance, reached through Instance, and code
 * in the same assembly assigns its commands. The project choice and the template choice each pair
 * a lookup list with a selected item, and that item is copied into a one-item observable
 * collection so views have a collection to bind to. The IsBrowsing, IsCreating and IsDownloading
 * flags are read from Mode and are raised together when it changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Resources;

using Dravoto.SelteNor.ViewModels.JobViewModels;

namespace Dravoto.SelteNor.ViewModels
{
    public class JobsAdminViewModel : BaseViewModel
    {
        /// <summary>
        /// Browsing is the first member, so a new instance starts in browsing mode because _mode
        /// begins at the enum's default.
        /// </summary>
        public enum PageMode
        {
            Browsing,
            Creating,
            Downloading
        };

        private static JobsAdminViewModel _instance;

        public static JobsAdminViewModel Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        private ICommand _openCommand;
        private ICommand _auditCommand;
        private ICommand _completeCommand;
        private ICommand _createCommand;
        private ICommand _downloadCommand;
        private ICommand _cancelCommand;
        private ICommand _submitCommand;
        private ICommand _cancelSelectionCommand;
        private ICommand _showActionsCommand;

        /// <summary>
        /// Left null until AvailableJobsList is first read.
        /// </summary>
        private List<ViewJob> _availableJobsList;

        private List<LookupItem> _projectLookupList;
        /// <summary>
        /// Created once here. The property has no setter, so a bound view keeps the same collection
        /// while SelectedProjectItem refills it.
        /// </summary>
        private ObservableCollection<LookupItem> _selectedProjectItemList = new ObservableCollection<LookupItem>();
        private LookupItem _selectedProjectItem;

        /// <summary>
        /// Starts as an empty list, whereas _projectLookupList stays null until it is assigned.
        /// </summary>
        private List<LookupItem> _jobTemplateLookupList = new List<LookupItem>();
        private ObservableCollection<LookupItem> _selectedTemplateItemList = new ObservableCollection<LookupItem>();
        private LookupItem _selectedTemplateItem;

        private PageMode _mode;

        private bool _hasJobTemplates;
        private string _recordLocator;
        private string _siteCode;
        private string _jobRef;
        private bool _isSelectingProject;
        private bool _isSelectingTemplate;
        private bool _isJobSelected;

        private JobsAdminViewModel() { }
        static JobsAdminViewModel()
        {
            // Constructor
            Instance = new JobsAdminViewModel();
        }

        ~JobsAdminViewModel() // destructor
        {
            Instance = null;
        }


        public ICommand OpenCommand
        {
            get { return _openCommand; }
            internal set { SetProperty(ref _openCommand, value); }
        }

        public ICommand AuditCommand
        {
            get { return _auditCommand; }
            internal set { SetProperty(ref _auditCommand, value); }
        }

        public ICommand CompleteCommand
        {
            get { return _completeCommand; }
            internal set { SetProperty(ref _completeCommand, value); }
        }

        public ICommand CreateCommand
        {
            get { return _createCommand; }
            internal set { SetProperty(ref _createCommand, value); }
        }

        public ICommand DownloadCommand
        {
            get { return _downloadCommand; }
            internal set { SetProperty(ref _downloadCommand, value); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            internal set { SetProperty(ref _cancelCommand, value); }
        }

        public ICommand SubmitCommand
        {
            get { return _submitCommand; }
            internal set { SetProperty(ref _submitCommand, value); }
        }

        public ICommand CancelSelectionCommand
        {
            get { return _cancelSelectionCommand; }
            internal set { SetProperty(ref _cancelSelectionCommand, value); }
        }

        public ICommand ShowActionsCommand
        {
            get { return _showActionsCommand; }
            internal set { SetProperty(ref _showActionsCommand, value); }
        }


        public List<ViewJob> AvailableJobsList
        {
            get
            {
                // On first read an empty list is created through the setter, which raises
                // PropertyChanged for AvailableJobsList from inside the getter; later reads return
                // the stored list.
                if (_availableJobsList == null)
                {
                    AvailableJobsList = new List<ViewJob>();
                }
                return _availableJobsList;
            }
            set
            {
                SetProperty(ref _availableJobsList, value);
            }
        }


        public List<LookupItem> ProjectLookupList
        {
            get { return _projectLookupList; }
            set { SetProperty(ref _projectLookupList, value); }
        }

        public ObservableCollection<LookupItem> SelectedProjectItemList
        {
            get
            {
                return _selectedProjectItemList;
            }
        }

        public LookupItem SelectedProjectItem
        {
            get { return _selectedProjectItem; }
            set {
                // Only a real change of selection rebuilds the collection: picking A then B leaves
                // [B], picking B again does nothing, and a null selection leaves one null entry.
                if (SetProperty(ref _selectedProjectItem, value))
                {
                    _selectedProjectItemList.Clear();
                    _selectedProjectItemList.Add(_selectedProjectItem);
                }
            }
        }

        public List<LookupItem> JobTemplateLookupList
        {
            get { return _jobTemplateLookupList; }
            set { SetProperty(ref _jobTemplateLookupList, value); }
        }

        public ObservableCollection<LookupItem> SelectedTemplateItemList
        {
            get { return _selectedTemplateItemList; }
            // Unlike the project list, this collection can be replaced; SelectedTemplateItem then
            // clears and fills whichever collection is current.
            set { SetProperty(ref _selectedTemplateItemList, value); }
        }

        public LookupItem SelectedTemplateItem
        {
            get { return _selectedTemplateItem; }
            set {
                if (SetProperty(ref _selectedTemplateItem, value))
                {
                    // Mirrors SelectedProjectItem: the collection is cleared and given just the
                    // new selection.
                    _selectedTemplateItemList.Clear();
                    _selectedTemplateItemList.Add(_selectedTemplateItem);
                }
            }
        }


        public PageMode Mode
        {
            get { return _mode; }
            set {
                // The flags and Title are raised only when the mode actually changes, so bindings
                // on IsBrowsing, IsCreating, IsDownloading and Title read again. Title is raised
                // even though its stored value is untouched.
                if (SetProperty(ref _mode, value))
                {
                    NotifyPropertyChanged("IsBrowsing");
                    NotifyPropertyChanged("IsCreating");
                    NotifyPropertyChanged("IsDownloading");

                    NotifyPropertyChanged("Title");
                }
            }
        }

        // Pseudo Calculated Property
        public bool IsBrowsing
        {
            get { return Mode == PageMode.Browsing; }
            // Setting true switches Mode, for example from Browsing to Creating, which raises all
            // three flags. Setting false throws ArgumentException because false names no single
            // mode. Setting true while already in that mode changes nothing.
            set { if (value) { Mode = PageMode.Browsing; } else { throw new ArgumentException(); } }
        }

        // Pseudo Calculated Property
        public bool IsCreating
        {
            get { return Mode == PageMode.Creating; }
            // Same rule as IsBrowsing: true selects Creating and false throws.
            set { if (value) { Mode = PageMode.Creating; } else { throw new ArgumentException(); } }
        }

        // Pseudo Calculated Property
        public bool IsDownloading
        {
            get { return Mode == PageMode.Downloading; }
            // Same rule as IsBrowsing: true selects Downloading and false throws.
            set { if (value) { Mode = PageMode.Downloading; } else { throw new ArgumentException(); } }
        }

        public bool HasJobTemplates
        {
            get { return _hasJobTemplates; }
            set
            {
                SetProperty(ref _hasJobTemplates, value);
            }
        }

        /// <summary>
        /// RecordLocator, SiteCode and JobRef are plain text values that raise PropertyChanged only
        /// when they change; this class neither checks nor combines them.
        /// </summary>
        public string RecordLocator
        {
            get { return _recordLocator; }
            set { SetProperty(ref _recordLocator, value); }
        }

        public string SiteCode
        {
            get { return _siteCode; }
            set { SetProperty(ref _siteCode, value); }
        }

        public string JobRef
        {
            get { return _jobRef; }
            set { SetProperty(ref _jobRef, value); }
        }

        /// <summary>
        /// IsSelectingProject, IsSelectingTemplate and IsJobSelected are independent flags; nothing
        /// here ties them to Mode or to the selected items.
        /// </summary>
        public bool IsSelectingProject
        {
            get { return _isSelectingProject; }
            set { SetProperty(ref _isSelectingProject, value); }
        }

        public bool IsSelectingTemplate
        {
            get { return _isSelectingTemplate; }
            set { SetProperty(ref _isSelectingTemplate, value); }
        }

        public bool IsJobSelected
        {
            get { return _isJobSelected; }
            set { SetProperty(ref _isJobSelected, value); }
        }
    }
}
