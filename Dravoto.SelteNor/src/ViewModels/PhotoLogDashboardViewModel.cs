/*
 * Keeps the shared state behind the photo log dashboard page. This covers page, browse and camera
 * modes, the selected photo, capture, section and filters, browse tile sizes, and the data of a
 * capture that is waiting to be saved. One instance is built by the static constructor and reached
 * through Instance. Selection and the photo, capture and section lists are read from and written
 * to App.ViewPhotoLog rather than held here, so replacing that object needs InvalidateJob or
 * InvalidateSelection to refresh bindings. Setters store a value only when it differs, then raise
 * PropertyChanged through NotifyPropertyChanged, which posts to the main thread. The tile-size and
 * span setters push their values into every SectionBrowserView that has already been created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using Dravoto.Models.Lib;
using Dravoto.SelteNor.Pages;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Models;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.ViewModels
{
    /// <summary>
    /// Bindable view model with a single shared instance; the commands are assigned from inside the
    /// assembly through internal setters, and the derived flags are recomputed on every read.
    /// </summary>
    public class PhotoLogDashboardViewModel : INotifyPropertyChanged
    {
        #region Singleton access

        /// <summary>
        /// Backing store for Instance; set once by the static constructor and cleared by the
        /// finalizer.
        /// </summary>
        private static PhotoLogDashboardViewModel _instance;
        public static PhotoLogDashboardViewModel Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        /// <summary>
        /// Runs once before the first use of the type, so Instance is already populated when any
        /// caller first reads it.
        /// </summary>
        static PhotoLogDashboardViewModel()
        {
            Instance = new PhotoLogDashboardViewModel();
        }

        /// <summary>
        /// Private so that Instance is the only way to get one; the field initializers below have
        /// already run by the time this body executes.
        /// </summary>
        private PhotoLogDashboardViewModel() : base()
        {
        }

        /// <summary>
        /// Clears the static reference when the garbage collector finalizes this object.
        /// </summary>
        ~PhotoLogDashboardViewModel()
        {
            Instance = null;
        }

        #endregion

        #region Private variables

        private string _busyCaption = "";

        private ObservableCollection<ViewPhoto> _displayPhotos;

        /// <summary>
        /// Default enum value until CurrentBrowseMode is set; the photo and capture flags and the
        /// all-filter properties depend on it.
        /// </summary>
        private BrowseMode _currentBrowseMode;
        /// <summary>
        /// Written only by the CurrentMode setter, just before the current mode is replaced.
        /// </summary>
        private Constants.PageMode _lastMode;
        private Constants.PageMode _currentMode;
        private bool _isZooming;
        private bool _isAccordianMode;
        private CameraMode _currentCameraMode;
        private Dravoto.SelteNor.Lib.FlashState _flashState = Dravoto.SelteNor.Lib.FlashState.Auto;
        private bool _isBusy;
        private bool _isAddingNote;

        private string _notesDialogTitle = "Notes";
        private string _notesDialogHeading = "";
        private string _notesDialogMessage = "";
        private string _newNote = "";

        /// <summary>
        /// Each "selected" collection holds zero or one item, because its Set method clears it
        /// before adding; the matching list collections are replaced wholesale.
        /// </summary>
        private ObservableCollection<IListViewItem> _selectedDisplaySectionFilter = new ObservableCollection<IListViewItem>();
        private ObservableCollection<ViewFilter> _displaySectionFilters = new ObservableCollection<ViewFilter>();
        private ObservableCollection<IListViewItem> _selectedDisplaySection = new ObservableCollection<IListViewItem>();
        private ObservableCollection<IListViewItem> _displaySections = new ObservableCollection<IListViewItem>();
        private ObservableCollection<IListViewItem> _selectedDisplayPhotoSetFilter = new ObservableCollection<IListViewItem>();
        private ObservableCollection<ViewFilter> _displayPhotoSetFilters = new ObservableCollection<ViewFilter>();
        private ObservableCollection<IListViewItem> _selectedDisplayPhotoSet = new ObservableCollection<IListViewItem>();
        private ObservableCollection<IListViewItem> _displayPhotoSets = new ObservableCollection<IListViewItem>();

        /// <summary>
        /// Created lazily by SectionBrowsers and filled by RefreshSectionControls, one browser per
        /// distinct section code.
        /// </summary>
        private ObservableCollection<Dravoto.SelteNor.Controls.SectionBrowserView> _sectionBrowsers;
        /// <summary>
        /// Replaced only when RefreshSectionControls receives a non-null dictionary; a null
        /// argument keeps the earlier one.
        /// </summary>
        private Xamarin.Forms.ResourceDictionary _pageResources;

        private bool _settingsPopupIsVisible;
        private bool _canSavePhoto;
        private string _pendingCaptureFilePath;
        private string _pendingCaptureCaption;
        private string _pendingCaptureSequence;
        private bool _isSaveInProgress;

        /// <summary>
        /// Rebuilt from scratch on every RefreshReviewCaptures call.
        /// </summary>
        private ObservableCollectionFast<ViewPhotoCapture> _reviewCaptures = new ObservableCollectionFast<ViewPhotoCapture>();

        private List<ViewPhotoLogSection> _expandedSections;
        private bool _isAllExpanded;
        private bool _popupMenuIsVisible;
        private PhotoFilter _allDisplayPhotoFilter = PhotoFilter.All;
        private bool _isFilteringAll;

        private bool _isPhotoSetPickerActive;

        /// <summary>
        /// Bounds and start values for the tile setters, which clamp into [min, max]: size 60–250,
        /// width 80–250, height 60–200.
        /// </summary>
        private double _browseTileSizeMin = 60;
        private double _browseTileSize = 120;
        private double _browseTileSizeMax = 250;

        private double _browseTileWidthMin = 80;
        private double _browseTileWidth = 120;
        private double _browseTileWidthMax = 250;

        private double _browseTileHeightMin = 60;
        private double _browseTileHeight = 120;
        private double _browseTileHeightMax = 200;

        #endregion

        #region Child view Models

        /// <summary>
        /// Reads App.ViewPhotoLog on every access, so this and the three list properties below
        /// follow whichever log App currently holds.
        /// </summary>
        public ViewPhotoLog ViewPhotoLog
        {
            get { return App.ViewPhotoLog; }
        }
        public List<ViewPhoto> AllPhotos
        {
            get { return ViewPhotoLog.AllPhotos; }
        }

        public List<ViewPhotoCapture> AllPhotoCaptures
        {
            get { return ViewPhotoLog.AllPhotoCaptures; }
        }

        public List<ViewPhotoLogSection> AllPhotoLogSections
        {
            get { return ViewPhotoLog.AllPhotoLogSections; }
        }

        #endregion

        #region Display bound members

        /// <summary>
        /// Created on first read and then kept, so bindings always see the same collection
        /// instance, which is cleared and refilled in place.
        /// </summary>
        public ObservableCollection<ViewPhoto> DisplayPhotos
        {
            get
            {
                if (_displayPhotos == null)
                {
                    _displayPhotos = new ObservableCollection<ViewPhoto>();
                }
                return _displayPhotos;
            }
        }
        /// <summary>
        /// photoSet must be non-null; only its ViewPhotos sequence is used.
        /// </summary>
        public void SetDisplayPhotos(ViewPhotoSet photoSet)
        {
            SetDisplayPhotos(photoSet.ViewPhotos);
        }
        /// <summary>
        /// Rebuilds DisplayPhotos only when the count differs or some incoming photo is not already
        /// present. A reordering of the same photos, e.g. [A,B] to [B,A], is seen as no change and
        /// keeps the old order. The argument may be enumerated up to three times.
        /// </summary>
        public void SetDisplayPhotos(IEnumerable<ViewPhoto> viewPhotos)
        {
            var dirty = false;
            if (viewPhotos.Count() != DisplayPhotos.Count())
            {
                dirty = true;
            }
            else foreach (var e in viewPhotos)
            {
                if (!_displayPhotos.Contains(e))
                {
                    dirty = true;
                    break;
                }
            }
            if (dirty)
            {
                // Clear and re-add in place so existing bindings keep the same instance; each Add
                // raises its own collection change.
                DisplayPhotos.Clear();
                foreach (var e in viewPhotos)
                {
                    DisplayPhotos.Add(e);
                }
                NotifyPropertyChanged("DisplayPhotos");
            }
        }
        /// <summary>
        /// None of these properties caches anything; they read App on demand, so these notices make
        /// bindings re-read after the job or its photo log has been swapped.
        /// </summary>
        public void InvalidateJob()
        {
            NotifyPropertyChanged("JobTitle");
            NotifyPropertyChanged("ViewPhotoLog");
            NotifyPropertyChanged("AllPhotos");
            NotifyPropertyChanged("AllPhotoCaptures");
            NotifyPropertyChanged("AllPhotoLogSections");
            NotifyPropertyChanged("DisplayPhotos");
        }

        /// <summary>
        /// Also notifies the two browsing flags, since both combine this value with the page mode.
        /// </summary>
        public BrowseMode CurrentBrowseMode
        {
            get { return _currentBrowseMode; }
            set
            {
                if (_currentBrowseMode != value)
                {
                    _currentBrowseMode = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("IsBrowsingCaptures");
                    NotifyPropertyChanged("IsBrowsingPhotos");
                }
            }
        }

        public Constants.PageMode LastMode
        {
            get { return _lastMode; }
        }

        /// <summary>
        /// Records the outgoing mode in _lastMode only on a real change. After Browsing →
        /// Previewing, for example, LastMode is Browsing, and setting Previewing again leaves it
        /// untouched. Only the derived mode flags are notified.
        /// </summary>
        public Constants.PageMode CurrentMode
        {
            get { return _currentMode; }
            set
            {
                if (_currentMode != value)
                {
                    _lastMode = _currentMode;
                    _currentMode = value;
                    NotifyPropertyChanged("IsBrowsing");
                    NotifyPropertyChanged("IsPreviewing");
                    NotifyPropertyChanged("IsReviewing");
                    NotifyPropertyChanged("IsConfirming");
                    NotifyPropertyChanged("IsBasicCameraMode");
                    NotifyPropertyChanged("IsAdvancedCameraMode");
                }
            }
        }

        /// <summary>
        /// Rotations of 90 or 270 count as landscape, and 0 or 180 as portrait; App.ScreenRotation
        /// is read on demand, so InvalidateScreenOrientation must be called when it changes.
        /// </summary>
        public bool IsScreenLandscape
        {
            get { return App.ScreenRotation == DisplayRotation.Rotation90 || App.ScreenRotation == DisplayRotation.Rotation270; }
        }

        public bool IsScreenPortrait
        {
            get { return App.ScreenRotation == DisplayRotation.Rotation0 || App.ScreenRotation == DisplayRotation.Rotation180; }
        }

        public void InvalidateScreenOrientation()
        {
            NotifyPropertyChanged("IsScreenLandscape");
            NotifyPropertyChanged("IsScreenPortrait");
        }
        
        /// <summary>
        /// True in Browsing or Previewing, and false in Reviewing and Confirming.
        /// </summary>
        public bool NavBarIsVisible
        {
            get
            {
                return IsBrowsing || IsPreviewing;
            }
        }
        public bool IsBrowsing
        {
            get
            {
                return (_currentMode == Constants.PageMode.Browsing);
            }
        }
        /// <summary>
        /// True only while the page is in Browsing mode and the browse mode is Capture;
        /// IsBrowsingPhotos is the same check for Photo.
        /// </summary>
        public bool IsBrowsingCaptures
        {
            get
            {
                return IsBrowsing && CurrentBrowseMode == BrowseMode.Capture;
            }
        }
        public bool IsBrowsingPhotos
        {
            get
            {
                return IsBrowsing && CurrentBrowseMode == BrowseMode.Photo;
            }
        }
        public bool IsPreviewing
        {
            get
            {
                return (_currentMode == Constants.PageMode.Previewing);
            }
        }
        public bool IsConfirming
        {
            get
            {
                return (_currentMode == Constants.PageMode.Confirming);
            }
        }

        public bool IsReviewing
        {
            get
            {
                return (_currentMode == Constants.PageMode.Reviewing);
            }
        }
        public bool IsZooming
        {
            get { return _isZooming; }
            set
            {
                if (_isZooming != value)
                {
                    _isZooming = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The setter is private, so only this class can switch the mode.
        /// </summary>
        public bool IsAccordianMode
        {
            get { return _isAccordianMode; }
            private set
            {
                if (_isAccordianMode != value)
                {
                    _isAccordianMode = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Changing the camera mode re-notifies the two camera flags, which also depend on
        /// CurrentMode.
        /// </summary>
        public CameraMode CurrentCameraMode
        {
            get { return _currentCameraMode; }
            set
            {
                if (_currentCameraMode != value)
                {
                    _currentCameraMode = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("IsBasicCameraMode");
                    NotifyPropertyChanged("IsAdvancedCameraMode");
                }
            }
        }

        /// <summary>
        /// Both camera flags are false outside Previewing, and both are also false in Create camera
        /// mode.
        /// </summary>
        public bool IsBasicCameraMode
        {
            get { return CurrentMode == Constants.PageMode.Previewing && CurrentCameraMode == CameraMode.Basic; }
        }

        public bool IsAdvancedCameraMode
        {
            get { return CurrentMode == Constants.PageMode.Previewing && CurrentCameraMode == CameraMode.Advanced; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string BusyCaption
        {
            get { return _busyCaption; }
            set
            {
                if (_busyCaption != value)
                {
                    _busyCaption = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool IsAddingNote
        {
            get { return _isAddingNote; }
            set
            {
                if (_isAddingNote != value)
                {
                    _isAddingNote = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Command properties stay null until another part of the assembly assigns them.
        /// </summary>
        public ICommand AddNoteCommand { get; internal set; }

        public ICommand DeletePendingCaptureCommand { get; internal set; }

        public ICommand SavePendingCaptureCommand { get; internal set; }

        public ICommand AdvancedCaptureCommand { get; internal set; }

        public ICommand CaptureCommand { get; internal set; }

        public ICommand ToggleFlashStateCommand { get; internal set; }

        public ICommand ReviewCapturesCommand { get; internal set; }

        public ICommand ReviewNextCaptureCommand { get; internal set; }

        public ICommand ReviewPrevCaptureCommand { get; internal set; }

        public ICommand AddCommentCommand { get; internal set; }

        public ICommand RetakePhotoCommand { get; internal set; }

        public ICommand SelectPhotoCommand { get; internal set; }

        public ICommand CompletePhotoCommand { get; internal set; }

        public ICommand CapturePhotoCommand { get; internal set; }

        public ICommand ImageTapCommand { get; internal set; }

        public ICommand EnterZoomingModeCommand { get; internal set; }

        public ICommand CancelNoteCommand { get; internal set; }

        public ICommand SaveNoteCommand { get; internal set; }

        public ICommand TogglePickersCommand { get; internal set; }
        public ICommand ShowPickersCommand { get; internal set; }
        public ICommand HidePickersCommand { get; internal set; }

        public ICommand ToggleAllSectionsCommand { get; internal set; }

        public ICommand AllFilterTapCommand { get; internal set; }

        /// <summary>
        /// Stored on the current ViewPhotoLog rather than here, so after App.ViewPhotoLog is
        /// replaced this returns that log's command.
        /// </summary>
        public ICommand SelectAllFilterCommand
        {
            get { return ViewPhotoLog.FilterTapCommand; }
            internal set
            {
                if (ViewPhotoLog.FilterTapCommand != value)
                {
                    ViewPhotoLog.FilterTapCommand = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public ICommand HideFilterPopupMenuCommand { get; internal set; }

        public ICommand SelectSectionFilterCommand { get; internal set; }

        public ICommand ToggleTilesTypeCommand { get; internal set; }

        public ICommand TileTapCommand { get; internal set; }

        public ICommand SectionTapCommand { get; internal set; }

        public ICommand ToggleMenuCommand { get; internal set; }

        public ICommand ToggleSectionCommand { get; internal set; }

        public ICommand FilterTapCommand { get; internal set; }

        public ICommand ToggleCameraModeCommand { get; internal set; }

        public ICommand CloseCommand { get; internal set; }

        public ICommand ShowSettingsCommand { get; internal set; }

        public ICommand DecreaseTileSizeCommand { get; internal set; }

        public ICommand IncreaseTileSizeCommand { get; internal set; }

        public bool SettingsPopupIsVisible
        {
            get { return _settingsPopupIsVisible; }
            set
            {
                if (_settingsPopupIsVisible != value)
                {
                    _settingsPopupIsVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool CanSavePhoto
        {
            get { return _canSavePhoto; }
            set
            {
                if (_canSavePhoto != value)
                {
                    _canSavePhoto = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// False when nothing is selected; otherwise true only while the selected photo is not yet
        /// complete.
        /// </summary>
        public bool CanCompletePhoto
        {
            get
            {
                var result = false;
                if (SelectedPhoto != null)
                {
                    result = !SelectedPhoto.IsComplete;
                }
                return result;
            }
        }

        public string PendingCaptureFilePath
        {
            get { return _pendingCaptureFilePath; }
            set
            {
                if (_pendingCaptureFilePath != value)
                {
                    _pendingCaptureFilePath = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string PendingCaptureCaption
        {
            get { return _pendingCaptureCaption; }
            set
            {
                if (_pendingCaptureCaption != value)
                {
                    _pendingCaptureCaption = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string PendingCaptureSequence
        {
            get { return _pendingCaptureSequence; }
            set
            {
                if (_pendingCaptureSequence != value)
                {
                    _pendingCaptureSequence = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Captured sensor and time values for the pending capture; GetPendingCaptureMetadata reads
        /// them, so they must be filled before it is called.
        /// </summary>
        public bool IsCapturePending { get; set; }
        public DateTime CaptureTimestamp { get; set; }
        public Location CaptureLocation { get; set; }
        public CompassData CaptureCompassData { get; set; }
        public Vector3 CaptureAcceleration { get; set; }
        public string CaptureCode { get; set; }
        /// <summary>
        /// File names derive from CaptureCode: for code "abc" this gives "abc.jpg.thumb.jpg",
        /// "abc.xml" and "abc.jpg".
        /// </summary>
        public string CaptureImageFileName
        {
            get { return CaptureCode + ".jpg.thumb.jpg"; }
        }
        public string CaptureMetadataFileName
        {
            get { return CaptureCode + ".xml"; }
        }
        /// <summary>
        /// Each read builds a new Random and appends a zero-padded four-digit number from 0 to
        /// 9998, e.g. 42 gives "abc[0042].xml". Successive reads can return different names, so
        /// read it once and keep the result.
        /// </summary>
        public string AmendCaptureMetadataFileName
        {
            get
            {
                var r = new Random();
                return string.Format("{0}[{1:D4}].xml", CaptureCode, r.Next(9999));
            }
        }
        public string CaptureHiresImageFileName
        {
            get { return CaptureCode + ".jpg"; }
        }

        /// <summary>
        /// Builds the metadata record for the pending capture. CaptureLocation and
        /// CaptureCompassData are dereferenced, so both must be set. Notes come from NewNote, and
        /// Pitch and Yaw are fixed at 0.
        /// </summary>
        public CaptureMetadata GetPendingCaptureMetadata(string imagePath = "")
        {

            var result = new CaptureMetadata()
            {
                EventType = CaptureEventType.Image,
                DeviceCode = "appuser",
                Notes = NewNote,
                Longitude = CaptureLocation.Longitude,
                Latitude = CaptureLocation.Latitude,
                CompassHeading = CaptureCompassData.HeadingMagneticNorth,
                EventTimestamp = CaptureTimestamp,
                EventUtcTimestamp = CaptureTimestamp.ToUniversalTime(),
                Pitch = 0,
                Yaw = 0,
            };
            // EXIF data is read only when an image path is given, through a read stream opened by
            // FileHelper.
            if (!string.IsNullOrEmpty(imagePath))
            {
                var fh = new FileHelper();
                var stream = fh.GetReadStream(imagePath, "", "");
                result.ExifProperties = new ExifProperties(stream);
            }
            double roll = 90;
            var ac = CaptureAcceleration;
            // A strong Y acceleration picks the roll directly: Y = 0.95 gives 0 and Y = -0.9 gives
            // -180. Otherwise ImageRotation decides: with Y = 0.3, rotation 0 gives -90 and any
            // other rotation gives 90.
            if (Math.Abs(ac.Y) > 0.8)
            {
                roll = (ac.Y > 0 ? 0 : -180);
                
            }
            else
            {
                roll = (ImageRotation == 0 ? -90 : 90);
            }
            result.Roll = roll;
            
            return result;
        }

        public bool IsSaveInProgress
        {
            get { return _isSaveInProgress; }
            set
            {
                if (_isSaveInProgress != value)
                {
                    _isSaveInProgress = value;
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Raised on the main thread, because every notice goes through NotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Posts the event to the main thread, so handlers run later even when called from the UI
        /// thread. The name defaults to the calling member when invoked from a setter.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            Device.BeginInvokeOnMainThread(() => {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            );
        }

        /// <summary>
        /// Stores the value and returns true only when the default equality comparer sees a change;
        /// onChanged runs before the notice. IsPhotoSetPickerActive is the only caller here.
        /// </summary>
        private bool SetProperty<T>(
            ref T backingStore, 
            T value,
            [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "",
            System.Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            NotifyPropertyChanged(propertyName);
            return true;
        }

        public event ImageAvailableEventHandler ImageAvailable;

        /// <summary>
        /// Raises ImageAvailable directly, so at least one handler must be attached when this is
        /// called; the two trailing integer arguments are always -1.
        /// </summary>
        public void NotifyImageAvailable(byte[] imageBytes = null, string filePath = "")
        {
            ImageAvailable(new ImageAvailableEventArgs(imageBytes, filePath, -1, -1));
        }

        /// <summary>
        /// Relays images from the camera service or App to this view model's own ImageAvailable
        /// subscribers.
        /// </summary>
        private void Camera_ImageAvailable(ImageAvailableEventArgs result)
        {
            NotifyImageAvailable(result.Image, result.FilePath);
        }

        /// <summary>
        /// Subscribes to the camera service and to App. Pair it with RemoveEventHandlers, because
        /// calling it twice attaches the handler twice and each image is then relayed twice.
        /// </summary>
        public void AddEventHandlers()
        {
            DependencyService.Get<ICamera>().ImageAvailable += Camera_ImageAvailable;
            App.ImageAvailable += Camera_ImageAvailable;
        }
        public void RemoveEventHandlers()
        {
            DependencyService.Get<ICamera>().ImageAvailable -= Camera_ImageAvailable;
            App.ImageAvailable -= Camera_ImageAvailable;
        }
        #endregion

        /// <summary>
        /// Read from App on each access; InvalidateJob raises its change notice.
        /// </summary>
        public string JobTitle
        {
            get { return App.JobTitle; }
        }

        public Dravoto.SelteNor.Lib.FlashState FlashState 
        {
            get { return _flashState; }
            set
            {
                if (_flashState != value)
                {
                    _flashState = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int _imageRotation;
        /// <summary>
        /// Used by GetPendingCaptureMetadata to pick the roll when Y acceleration is weak.
        /// </summary>
        public int ImageRotation 
        {
            get { return _imageRotation; }
            set
            {
                if(_imageRotation != value)
                {
                    _imageRotation = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string NotesDialogTitle
        {
            get { return _notesDialogTitle; }
            set
            {
                if(_notesDialogTitle != value)
                {
                    _notesDialogTitle = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Also notifies HasNotesDialogHeading, because that flag is computed from this field.
        /// </summary>
        public string NotesDialogHeading 
        {
            get { return _notesDialogHeading; }
            set
            {
                if(_notesDialogHeading != value)
                {
                    _notesDialogHeading = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("HasNotesDialogHeading");
                }
            }
        }

        /// <summary>
        /// False for both null and empty headings.
        /// </summary>
        public bool HasNotesDialogHeading 
        { 
            get { return !string.IsNullOrEmpty(_notesDialogHeading); }
        }

        public string NotesDialogMessage 
        { 
            get { return _notesDialogMessage; }
            set
            {
                if(_notesDialogMessage != value)
                {
                    _notesDialogMessage = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("HasNotesDialogMessage");
                }
            }
        }

        public bool HasNotesDialogMessage
        {
            get { return !string.IsNullOrEmpty(_notesDialogMessage); }
        }

        /// <summary>
        /// Copied into CaptureMetadata.Notes when the pending metadata is built.
        /// </summary>
        public string NewNote 
        {
            get { return _newNote; }
            set
            {
                if (_newNote != value)
                {
                    _newNote = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Empty string when no photo is selected; otherwise the comments stored on the photo's
        /// inner entity.
        /// </summary>
        public string SelectedPhotoComments
        {
            get
            {
                var result = "";
                if (SelectedPhoto != null)
                {
                    result = SelectedPhoto.InnerEntity.Comments;
                }
                return result;
            }
        }

        public string SelectedPhotoCaption
        {
            get
            {
                var result = "";
                if (SelectedPhoto != null)
                {
                    result = SelectedPhoto.Caption;
                }
                return result;
            }
        }

        public bool SelectedPhotoHasComments
        {
            get
            {
                return !string.IsNullOrEmpty(SelectedPhotoComments);
            }
        }

        /// <summary>
        /// Stored on the shared ViewPhotoLog. Clears IsSelected on the old photo and sets it on the
        /// new one, so selection made through this setter marks at most one photo, then notifies
        /// the text properties derived from it.
        /// </summary>
        public ViewPhoto SelectedPhoto
        {
            get { return ViewPhotoLog.SelectedPhoto; }
            set
            {
                if (ViewPhotoLog.SelectedPhoto != value)
                {
                    if (ViewPhotoLog.SelectedPhoto != null)
                    {
                        ViewPhotoLog.SelectedPhoto.IsSelected = false;
                    }
                    ViewPhotoLog.SelectedPhoto = value;
                    if (ViewPhotoLog.SelectedPhoto != null)
                    {
                        ViewPhotoLog.SelectedPhoto.IsSelected = true;
                    }
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("SelectedPhotoComments");
                    NotifyPropertyChanged("SelectedPhotoHasComments");
                    NotifyPropertyChanged("SelectedPhotoCaption");
                }
            }
        }

        /// <summary>
        /// Also selects the capture's photo through SelectedPhoto; assigning null clears the
        /// capture but leaves SelectedPhoto as it was.
        /// </summary>
        public ViewPhotoCapture SelectedCapture
        {
            get { return App.ViewPhotoLog.SelectedCapture; }
            set
            {
                if (App.ViewPhotoLog.SelectedCapture != value)
                {
                    App.ViewPhotoLog.SelectedCapture = value;
                    if (value != null)
                    {
                        SelectedPhoto = value.Photo;
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        public IEnumerable<IListViewItem> SelectedDisplaySectionFilter
        {
            get
            {
                return _selectedDisplaySectionFilter;
            }
        }
        /// <summary>
        /// A non-null item is treated as a ViewFilter, and its FilteredItems replace
        /// DisplaySections. A null item only empties the selection and leaves DisplaySections
        /// unchanged.
        /// </summary>
        public void SetSelectedDisplaySectionFilter(IListViewItem item)
        {
            _selectedDisplaySectionFilter.Clear();
            if (item != null)
            {
                _selectedDisplaySectionFilter.Add(item);
                var viewfilter = item as ViewFilter;
                SetDisplaySections(viewfilter.FilteredItems);
            }
            NotifyPropertyChanged("SelectedDisplaySectionFilter");
        }

        public ICollection<ViewFilter> DisplaySectionFilters
        {
            get
            {
                return _displaySectionFilters;
            }
        }
        /// <summary>
        /// Replaces the list on every call and always notifies, with no change check.
        /// </summary>
        internal void SetDisplaySectionFilters(IEnumerable<ViewFilter> viewFilters)
        {
            _displaySectionFilters.Clear();
            foreach (var viewFilter in viewFilters)
            {
                _displaySectionFilters.Add(viewFilter);
            }
            NotifyPropertyChanged("DisplaySectionFilters");
        }

        public IEnumerable<IListViewItem> SelectedDisplaySection
        {
            get
            {
                return _selectedDisplaySection;
            }
        }
        /// <summary>
        /// Always replaces the selection and notifies, even when the item is the one already
        /// selected.
        /// </summary>
        public void SetSelectedDisplaySection(IListViewItem item)
        {
            _selectedDisplaySection.Clear();
            if (item != null)
            {
                _selectedDisplaySection.Add(item);
            }
            NotifyPropertyChanged("SelectedDisplaySection");
        }

        public IEnumerable<IListViewItem> DisplaySections
        {
            get
            {
                return _displaySections;
            }
        }
        internal void SetDisplaySections(IEnumerable<IListViewItem> viewSections)
        {
            _displaySections.Clear();
            foreach (var viewSection in viewSections)
            {
                _displaySections.Add(viewSection);
            }
            NotifyPropertyChanged("DisplaySections");
        }

        public IEnumerable<IListViewItem> SelectedDisplayPhotoSetFilter
        {
            get
            {
                return _selectedDisplayPhotoSetFilter;
            }
        }
        /// <summary>
        /// Works only when the selection is empty or the item is a different reference; a repeated
        /// item is ignored. On a change, a ViewFilter with at least one filtered item replaces
        /// DisplayPhotoSets and selects its first set. A null item clears the selection.
        /// </summary>
        internal void SetSelectedDisplayPhotoSetFilter(IListViewItem item)
        {
            var dirty = false;
            if (_selectedDisplayPhotoSetFilter.Count == 0)
            {
                dirty = true;
            }
            else
            {
                dirty = item != _selectedDisplayPhotoSetFilter[0];
            }
            if (dirty)
            {
                _selectedDisplayPhotoSetFilter.Clear();
                if (item != null)
                {
                    _selectedDisplayPhotoSetFilter.Add(item);
                    var viewFilter = item as ViewFilter;
                    if (viewFilter != null)
                    {
                        // An empty or null FilteredItems keeps the previous photo sets and their
                        // selection.
                        if (viewFilter.FilteredItems != null && viewFilter.FilteredItems.Count() > 0)
                        {
                            SetDisplayPhotoSets(viewFilter.FilteredItems);
                            SetSelectedDisplayPhotoSet(viewFilter.FilteredItems.First());
                        }
                    }
                }
                NotifyPropertyChanged("SelectedDisplayPhotoSetFilter");
            }
        }

        public IEnumerable<ViewFilter> DisplayPhotoSetFilters
        {
            get
            {
                return _displayPhotoSetFilters;
            }
        }
        /// <summary>
        /// Uses the same change test as SetDisplayPhotos: a count change or a missing member. A
        /// pure reorder therefore keeps the current list and raises no notice.
        /// </summary>
        internal void SetDisplayPhotoSetFilters(IEnumerable<ViewFilter> viewFilters)
        {
            var dirty = false;
            if (viewFilters.Count() != _displayPhotoSetFilters.Count)
            {
                dirty = true;
            }
            else
            {
                foreach (var vf in viewFilters)
                {
                    if (!DisplayPhotoSetFilters.Contains(vf))
                    {
                        dirty = true;
                        break;
                    }
                }
            }
            if (dirty)
            {
                _displayPhotoSetFilters.Clear();
                foreach (var viewFilter in viewFilters)
                {
                    _displayPhotoSetFilters.Add(viewFilter);
                }
                NotifyPropertyChanged("DisplayPhotoSetFilters");
            }
        }

        public IEnumerable<IListViewItem> SelectedDisplayPhotoSet
        {
            get
            {
                return _selectedDisplayPhotoSet;
            }
        }
        /// <summary>
        /// The comparison is by reference on the interface, and nothing is notified when the same
        /// item is selected again.
        /// </summary>
        public void SetSelectedDisplayPhotoSet(IListViewItem item)
        {
            var dirty = false;
            if (_selectedDisplayPhotoSet.Count == 0)
            {
                dirty = true;
            }
            else
            {
                dirty = _selectedDisplayPhotoSet[0] != item;
            }
            if (dirty)
            {
                _selectedDisplayPhotoSet.Clear();
                if (item != null)
                {
                    _selectedDisplayPhotoSet.Add(item);
                }
                NotifyPropertyChanged("SelectedDisplayPhotoSet");
            }
        }

        public IEnumerable<IListViewItem> DisplayPhotoSets
        {
            get
            {
                return _displayPhotoSets;
            }
        }
        /// <summary>
        /// Replaced only when the count differs or an incoming set is not already listed.
        /// </summary>
        internal void SetDisplayPhotoSets(IEnumerable<IListViewItem> viewPhotoSets)
        {
            var dirty = false;
            if (viewPhotoSets.Count() != _displayPhotoSets.Count)
            {
                dirty = true;
            }
            else 
            {
                foreach (var ps in viewPhotoSets)
                {
                    if(!_displayPhotoSets.Contains(ps))
                    {
                        dirty = true;
                        break;
                    }
                } 
            }
            if (dirty)
            {
                _displayPhotoSets.Clear();
                foreach (var viewPhotoSet in viewPhotoSets)
                {
                    _displayPhotoSets.Add(viewPhotoSet);
                }
                NotifyPropertyChanged("DisplayPhotoSets");
            }
        }

        /// <summary>
        /// Delegates to ViewPhotoLog.SelectedPhotoLogSection, so a change made directly on the log
        /// raises no notice until InvalidateSelection is called.
        /// </summary>
        public ViewPhotoLogSection SelectedSection
        {
            get { return ViewPhotoLog.SelectedPhotoLogSection; }
            set
            {
                if (ViewPhotoLog.SelectedPhotoLogSection != value)
                {
                    ViewPhotoLog.SelectedPhotoLogSection = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Re-raises notices for selection values held on the photo log, for cases where they
        /// changed without going through these setters.
        /// </summary>
        public void InvalidateSelection()
        {
            NotifyPropertyChanged("SelectedPhoto");
            NotifyPropertyChanged("SelectedPhotoSet");
            NotifyPropertyChanged("SelectedSection");
        }

        public ObservableCollection<Dravoto.SelteNor.Controls.SectionBrowserView> SectionBrowsers
        {
            get
            {
                if (_sectionBrowsers == null)
                {
                    _sectionBrowsers = new ObservableCollection<Dravoto.SelteNor.Controls.SectionBrowserView>();
                }
                return _sectionBrowsers;
            }
        }

        /// <summary>
        /// Stored in PageSettings.TilesViewSettings and pushed to each existing browser whose span
        /// differs. The notice is raised even when the value is unchanged.
        /// </summary>
        public int BrowseTilesSpan
        {
            get{ return Dravoto.SelteNor.Pages.PageSettings.TilesViewSettings.Span;}
            set
            {
                Dravoto.SelteNor.Pages.PageSettings.TilesViewSettings.Span = value;
                foreach (var sectionBrowser in SectionBrowsers)
                {
                    if (sectionBrowser.TilesSpan != value)
                    {
                        sectionBrowser.TilesSpan = value;
                    }
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Clamps to 60–250, saves the value to the page settings, then feeds height and width,
        /// which clamp again with their own bounds. A value of 300 gives size 250, height 200 and
        /// width 250; a value of 70 gives size 70, height 70 and width 80.
        /// </summary>
        public double BrowseTileSize
        {
            get { return _browseTileSize; }
            set
            {
                var newValue = Math.Max(_browseTileSizeMin, Math.Min(value, _browseTileSizeMax));
                if (_browseTileSize != newValue)
                {
                    Dravoto.SelteNor.Pages.PageSettings.TilesViewSettings.TileSize = newValue;
                    _browseTileSize = newValue;
                    BrowseTileHeight = newValue;
                    BrowseTileWidth = newValue;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Pushes the clamped width to every browser created so far; the height setter below does
        /// the same for TileHeight.
        /// </summary>
        public double BrowseTileWidth
        {
            get { return _browseTileWidth; }
            set
            {
                var newValue = Math.Max(_browseTileWidthMin, Math.Min(value, _browseTileWidthMax));
                if (_browseTileWidth != newValue)
                {
                    _browseTileWidth = newValue;
                    foreach (var sectionBrowser in SectionBrowsers)
                    {
                        sectionBrowser.TileWidth = newValue;
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        public double BrowseTileHeight
        {
            get { return _browseTileHeight; }
            set
            {
                var newValue = Math.Max(_browseTileHeightMin, Math.Min(value, _browseTileHeightMax));
                if (_browseTileHeight != newValue)
                {
                    _browseTileHeight = newValue;
                    foreach (var sectionBrowser in SectionBrowsers)
                    {
                        sectionBrowser.TileHeight = newValue;
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Clearing first makes the refresh create a new browser for every section.
        /// </summary>
        public void CreateAllSectionControls(ViewPhotoLog photoLog, Xamarin.Forms.ResourceDictionary resources)
        {
            SectionBrowsers.Clear();
            RefreshSectionControls(photoLog, resources);
        }
        /// <summary>
        /// Adds a browser only for sections whose Code is not already shown, matched by casting
        /// each browser's BindingContext to ViewPhotoLogSection. Browsers for sections no longer in
        /// the log are kept. Each newly added section is then invalidated.
        /// </summary>
        public void RefreshSectionControls(ViewPhotoLog photoLog, ResourceDictionary resources = null)
        {
            if (resources != null)
            {
                _pageResources = resources;
            }
            foreach (var section in photoLog.AllPhotoLogSections)
            {
                if (SectionBrowsers.FirstOrDefault(e => (e.BindingContext as ViewPhotoLogSection).Code == section.Code) == null)
                {
                    var sectionBrowser = Instance.CreateSectionBrowser(section);
                    SectionBrowsers.Add(sectionBrowser);
                    section.Invalidate();
                }
            }
        }

        /// <summary>
        /// Only the binding context and the two section commands are set here.
        /// </summary>
        private Dravoto.SelteNor.Controls.SectionBrowserView CreateSectionBrowser(ViewPhotoLogSection section)
        {
            return new Dravoto.SelteNor.Controls.SectionBrowserView()
            {
                BindingContext = section,
                SelectFilterCommand = SelectSectionFilterCommand,
                ToggleSectionCommand = ToggleSectionCommand,
            };
        }

        /// <summary>
        /// Created empty on first read; the setter notifies only when the list reference is
        /// replaced, not when items are added or removed in place.
        /// </summary>
        public List<ViewPhotoLogSection> ExpandedSections
        {
            get
            {
                if (_expandedSections == null)
                {
                    _expandedSections = new List<ViewPhotoLogSection>();
                }
                return _expandedSections;

            }
            set
            {
                if (_expandedSections != value)
                {
                    _expandedSections = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public ObservableCollectionFast<ViewPhotoCapture> ReviewCaptures
        {
            get { return _reviewCaptures; }
        }
        /// <summary>
        /// In advanced preview, the list holds the selected photo's captures, or nothing when no
        /// photo is selected. In every other case, browse photos are refreshed first, then the
        /// filtered captures of each expanded, filtered-in and populated section are appended in
        /// ExpandedSections order. It always notifies at the end.
        /// </summary>
        public void RefreshReviewCaptures()
        {
            if (_reviewCaptures.Count > 0)
            {
                _reviewCaptures.Clear();
            }
            if (CurrentMode == Constants.PageMode.Previewing && CurrentCameraMode == CameraMode.Advanced)
                {
                    if (SelectedPhoto != null)
                    {
                        _reviewCaptures.AddRange(SelectedPhoto.ViewCaptures);
                    }
                }
            else 
            {
                RefreshBrowsePhotos();
                foreach (var section in ExpandedSections)
                {
                    if (section.IsFilteredIn && section.IsPopulated)
                    {
                        _reviewCaptures.AddRange(section.FilteredCaptures);
                    }
                }
            }
            NotifyPropertyChanged("ReviewCaptures");
        }

        /// <summary>
        /// Only expanded sections that are filtered in and populated recompute their filtered
        /// photos; all others are skipped.
        /// </summary>
        public void RefreshBrowsePhotos()
        {
            foreach (var section in ExpandedSections)
            {
                if (section.IsFilteredIn && section.IsPopulated)
                {
                    section.RefreshFilteredPhotos();
                }
            }
        }
        public bool IsAllExpanded
        {
            get { return _isAllExpanded; }
            set
            {
                if (_isAllExpanded != value)
                {
                    _isAllExpanded = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool PopupMenuIsVisible
        {
            get { return _popupMenuIsVisible; }
            set
            {
                if (_popupMenuIsVisible != value)
                {
                    _popupMenuIsVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool IsFilteringAll
        {
            get { return _isFilteringAll; }
            set
            {
                if (_isFilteringAll != value)
                {
                    _isFilteringAll = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Also notifies the three properties derived from this filter.
        /// </summary>
        public PhotoFilter AllDisplayPhotoFilter
        {
            get
            {
                return _allDisplayPhotoFilter;
            }
            set
            {
                if (_allDisplayPhotoFilter != value)
                {
                    _allDisplayPhotoFilter = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("SelectedAllDisplayFilter");
                    NotifyPropertyChanged("HasAllDisplayFilter");
                    NotifyPropertyChanged("NotHasAllDisplayFilter");
                }
            }
        }
        /// <summary>
        /// Null unless the browse mode is Photo; in that case it returns the photo filter boxed as
        /// an object.
        /// </summary>
        public object SelectedAllDisplayFilter
        {
            get
            {
                object result = null;
                if (CurrentBrowseMode == BrowseMode.Photo)
                {
                    result = AllDisplayPhotoFilter;
                }
                return result;
            }
        }
     
        /// <summary>
        /// False in Capture browse mode whatever the filter is; in Photo mode it is true for any
        /// filter other than All.
        /// </summary>
        public bool HasAllDisplayFilter
        {
            get
            {
                var result= false;
                if(CurrentBrowseMode == BrowseMode.Photo)
                {
                    result = AllDisplayPhotoFilter != PhotoFilter.All;
                }
                return result;
            }
        }

        public bool NotHasAllDisplayFilter
        {
            get { return !HasAllDisplayFilter; }
        }

        public bool IsPhotoSetPickerActive
        {
            get
            {
                return _isPhotoSetPickerActive;
            }
            set
            {
                SetProperty(ref _isPhotoSetPickerActive, value);
            }
        }

        /// <summary>
        /// Resource dictionary keys for the capture and photo tile templates.
        /// </summary>
        public class ResourceKeys
        {
            public const string CaptureTileTemplate = "CaptureTileTemplate";
            public const string PhotoTileTemplate = "PhotoTileTemplate";
        }

        /// <summary>
        /// Create matches neither IsBasicCameraMode nor IsAdvancedCameraMode.
        /// </summary>
        public enum CameraMode
        {
            Basic = 0,
            Advanced = 1,
            Create = 2,
        }
    }
}
