/*
 * Wraps one photo log section entity in a bindable view model and builds its photo set children
 * once, at construction. It exposes tree text, counts, an overall status, flag-style photo status
 * and filtered lists of photos and captures to bound views. Most values are computed on every
 * read, so each setter and Invalidate raise change notifications for every property that depends
 * on them. Filtered lists fill only while IsPopulated is true, photos first, then captures taken
 * from the filtered photos. Invalidate, called after the underlying data changes, rebuilds the
 * lists, re-announces values and passes the invalidation to the parent and the owning log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Dravoto.Models.PhotoLogModels;
using Dravoto.Models.Lib;
using Dravoto.SelteNor.Lib;

namespace Dravoto.SelteNor.ViewModels.PhotoLogViewModels
{
    /// <summary>
    /// View model for one photo log section: wraps a PhotoLogSection, builds ViewPhotoSet
    /// children from it, and raises change notifications for counts, filters and status so bound
    /// views refresh.
    /// </summary>
    public class ViewPhotoLogSection : INotifyPropertyChanged, ITreeNode, IListViewItem, IPhotoLogElement
    {
        #region Can Filter Properties
        /// <summary>
        /// True for every capture filter except All, so CaptureFilter.None also counts as a filter
        /// here, unlike in HasPhotoFilter and HasDisplayFilter.
        /// </summary>
        public bool HasCaptureFilter { get => (DisplayCaptureFilter != CaptureFilter.All); }

        /// <summary>
        /// Both All and None mean that no photos are hidden, so neither counts as an active photo
        /// filter.
        /// </summary>
        public bool HasPhotoFilter { get => (DisplayPhotoFilter != PhotoFilter.All) && (DisplayPhotoFilter != PhotoFilter.None); }

        /// <summary>
        /// The command properties are assigned from outside this class through the internal
        /// setters.
        /// </summary>
        public ICommand ToggleCommand { get; internal set; }

        public ICommand TileTapCommand { get; internal set; }

        /// <summary>
        /// RefreshViewPhotoFilter copies this reference into each ViewPhotoFilter it builds, so it
        /// must be assigned before AllDisplayFilters is read for the entries to carry it.
        /// </summary>
        public ICommand FilterTapCommand { get; internal set; }

        public ICommand ImageTapCommand { get; internal set; }


        public ICommand SelectFilterCommand { get; internal set; }
        #endregion

        #region Private Properties

        /// <summary>
        /// Both tile dimensions start at 100 until a view sets them.
        /// </summary>
        double _tileWidth = 100, _tileHeight = 100;
        CaptureFilter _displayCaptureFilter = CaptureFilter.All;
        PhotoFilter _displayPhotoFilter = PhotoFilter.All;
        /// <summary>
        /// Backing list for AllDisplayFilters, reused across reads rather than replaced, so a
        /// binding to it keeps the same instance.
        /// </summary>
        ObservableCollection<ViewFilter> _allDisplayFilters = new ObservableCollection<ViewFilter>();
        #endregion

        #region Public Properties
        /// <summary>
        /// Setters raise a change only when the value actually differs, which avoids layout loops
        /// when a view writes the same size back.
        /// </summary>
        public double TileWidth { get => _tileWidth; set { if (_tileWidth != value) { _tileWidth = value; NotifyPropertyChanged(); } } }
        public double TileHeight { get => _tileHeight; set { if (_tileHeight != value) { _tileHeight = value; NotifyPropertyChanged(); } } }

        /// <summary>
        /// Changing the capture filter rebuilds FilteredCaptures, then re-announces the counts and
        /// flags.
        /// </summary>
        public CaptureFilter DisplayCaptureFilter { get => _displayCaptureFilter; set {
                if (_displayCaptureFilter != value) {
                    _displayCaptureFilter = value;
                    // The list is rebuilt before the notifications so listeners that re-read
                    // FilteredCaptures see the new contents; when IsPopulated is false it becomes
                    // empty.
                    RefreshFilteredCaptures();
                    NotifyPropertyChanged(nameof(FilteredCaptureCount));
                    NotifyPropertyChanged(nameof(HasCaptureFilter));
                    NotifyPropertyChanged(nameof(DisplayCaptureCount));
                    NotifyPropertyChanged(nameof(DisplayCaptureFilter));
                }
            }
        }

        public PhotoFilter DisplayPhotoFilter
        {
            get => _displayPhotoFilter;
            set
            {
                if (_displayPhotoFilter != value)
                {
                    // The photo filter also shapes the capture list, because captures are drawn
                    // only from filtered photos, so capture counts and the mode-dependent
                    // DisplayFilter, HasDisplayFilter and FilteredCount are announced as well.
                    _displayPhotoFilter = value;
                    RefreshFilteredPhotos();
                    NotifyPropertyChanged(nameof(HasPhotoFilter));
                    NotifyPropertyChanged(nameof(FilteredPhotos));
                    NotifyPropertyChanged(nameof(FilteredPhotoCount));
                    NotifyPropertyChanged(nameof(DisplayPhotoCount));

                    NotifyPropertyChanged(nameof(HasCaptureFilter));
                    NotifyPropertyChanged(nameof(FilteredCaptures));
                    NotifyPropertyChanged(nameof(FilteredCaptureCount));
                    NotifyPropertyChanged(nameof(DisplayCaptureCount));

                    NotifyPropertyChanged(nameof(HasDisplayFilter));
                    NotifyPropertyChanged(nameof(NotHasDisplayFilter));
                    NotifyPropertyChanged(nameof(DisplayFilter));
                    NotifyPropertyChanged(nameof(FilteredCount));
                    NotifyPropertyChanged(nameof(DisplayPhotoFilter));
                }
            }
        }

        /// <summary>
        /// Returns the boxed enum of whichever filter applies to the current browse mode: a
        /// PhotoFilter in Photo mode, otherwise a CaptureFilter.
        /// </summary>
        public object DisplayFilter
        {
            get
            {
                object filter = null;
                if (CurrentBrowseMode == BrowseMode.Photo) {
                    filter = DisplayPhotoFilter;
                }
                else {
                    filter = DisplayCaptureFilter;
                }
                return filter;
            }
        }

        /// <summary>
        /// Entries are matched by the enum's name string, so at most one entry exists per filter
        /// value; an existing entry only gets its count refreshed, and a missing one is created
        /// with the filter name as code and command parameter.
        /// </summary>
        void RefreshViewPhotoFilter(PhotoFilter filter)
        {
            // Immediately after the clear in AllDisplayFilters this lookup finds nothing, so each
            // call there adds a new entry.
            var matchingFilter = _allDisplayFilters.FirstOrDefault(e => e.Code == filter.ToString());
            if (matchingFilter == null)
            {
                _allDisplayFilters.Add(new ViewPhotoFilter
                {
                    Code = filter.ToString(),
                    DisplayFilter = filter,
                    Count = GetFilteredPhotoCount(filter),
                    Command = FilterTapCommand,
                    CommandParameter = filter.ToString(),
                });
            }
            else
            {
                matchingFilter.Count = GetFilteredPhotoCount(filter);
            }
        }



        /// <summary>
        /// Every read clears the list and rebuilds eight entries in this fixed order, each count
        /// taken from GetFilteredPhotoCount over all photos, whether or not IsPopulated is set.
        /// </summary>
        public ObservableCollection<ViewFilter> AllDisplayFilters
        {
            get
            {
                _allDisplayFilters.Clear();

                RefreshViewPhotoFilter(PhotoFilter.NotComplete);
                RefreshViewPhotoFilter(PhotoFilter.Attention);
                RefreshViewPhotoFilter(PhotoFilter.Flagged);
                RefreshViewPhotoFilter(PhotoFilter.Rejected);
                RefreshViewPhotoFilter(PhotoFilter.IsComplete);
                RefreshViewPhotoFilter(PhotoFilter.Accepted);
                RefreshViewPhotoFilter(PhotoFilter.HasCaptures);
                RefreshViewPhotoFilter(PhotoFilter.All);

                return _allDisplayFilters;
            }
        }

        #endregion

        #region IPhotoLogElement -> INotifyPropertyChanged

        /// <summary>
        /// Set from the constructor argument or, failing that, from a parent that is a
        /// ViewPhotoLog; otherwise it stays null.
        /// </summary>
        public ViewPhotoLog Owner { get; private set; }

        public ViewPhotoLog ViewPhotoLog => (Owner);

        private PhotoLogSection _innerEntity;
        public PhotoLogSection InnerEntity { get => _innerEntity; private set => _innerEntity = value; }

        public string Name => InnerEntity.Name;

        public string Code => InnerEntity.Code;

        /// <summary>
        /// Read from the entity, not counted from the ViewCaptures of the children, so it can
        /// differ from what the filtered lists show.
        /// </summary>
        public int CaptureCount => InnerEntity.TotalCapturesCount;


        #region Can Filter

        private bool _isFilteredIn = true;
        /// <summary>
        /// Set from outside; IsExpandedCaptures and IsExpandedPhotos read this flag, so a section
        /// that is filtered out never shows its expanded content.
        /// </summary>
        public bool IsFilteredIn
        {
            get => _isFilteredIn;
            set
            {
                if (_isFilteredIn != value)
                {
                    _isFilteredIn = value;
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion

        #region Photo Status


        /// <summary>
        /// Counts captures whose review status equals the given status exactly, across every photo
        /// of every set, ignoring all display filters.
        /// </summary>
        public int GetCaptureCount(PhotoCaptureStatus status)
        {
            int count = 0;
            foreach (var photoSet in ViewPhotoSets)
            {
                foreach (var photo in photoSet.ViewPhotos)
                {
                    foreach(var capture in photo.ViewCaptures) {
                        if (capture.ReviewStatus == status) count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Zero until RefreshFilteredCaptures has run while the section is populated.
        /// </summary>
        public int FilteredCaptureCount => FilteredCaptures.Count;

        public int FilteredPhotoCount
        {
            get
            {
                int count = 0;
                // FilteredPhotos is null until the section is populated; in that case the count is
                // computed directly from all photos under the current filter.
                if (FilteredPhotos != null)
                {
                    count = FilteredPhotos.Count;
                }
                else
                {
                    count = GetFilteredPhotoCount(DisplayPhotoFilter);
                }
                return count;
            }
        }

        /// <summary>
        /// With a photo filter, shows filtered of total, for example 12 of 1500 photos as
        /// "12/1,500" under an English culture; without one, just "1,500".
        /// </summary>
        public string DisplayPhotoCount
        {
            get
            {
                string display = "";
                if (HasPhotoFilter)
                {
                    display = $"{FilteredPhotoCount:#,##0}/{PhotoCount:#,##0}";
                }
                else
                {
                    display = $"{PhotoCount:#,##0}";
                }
                return display;
            }
        }

        public string DisplayCaptureCount
        {
            get
            {
                string display = "";
                // Captures are narrowed by either filter, because the capture list is drawn only
                // from filtered photos, so either one switches to the filtered/total form.
                if (HasCaptureFilter || HasPhotoFilter)
                {
                    display = $"{FilteredCaptureCount:#,##0}/{CaptureCount:#,##0}";
                }
                else
                {
                    display = $"{CaptureCount:#,##0}";
                }
                return display;
            }
        }

        /// <summary>
        /// Unlike HasCaptureFilter, None and All both count as no filter here in either browse
        /// mode.
        /// </summary>
        public bool HasDisplayFilter
        {
            get
            {
                bool hasFilter = false;
                if (CurrentBrowseMode == BrowseMode.Photo)
                {
                    hasFilter = (DisplayPhotoFilter != PhotoFilter.None) && (DisplayPhotoFilter != PhotoFilter.All);
                }
                else
                {
                    hasFilter = (DisplayCaptureFilter != CaptureFilter.None) && (DisplayCaptureFilter != CaptureFilter.All);
                }
                return hasFilter;
            }
        }

        public bool NotHasDisplayFilter => !HasDisplayFilter;

        /// <summary>
        /// Null marks the cache as not yet read; the empty string stored for a null entity value
        /// keeps later reads from going back to the entity.
        /// </summary>
        private string _filterCode = null;
        /// <summary>
        /// Cached on first read; a null entity value reads as empty, as for a section without a
        /// filter code.
        /// </summary>
        public string FilterCode
        {
            get
            {
                if (_filterCode == null)
                {
                    _filterCode = InnerEntity.FilterCode ?? "";
                }
                return _filterCode;
            }
        }

        private string _filterName = null;
        public string FilterName
        {
            get
            {
                // An empty or null name is not cached, so a section without a name reads the
                // entity again on each access.
                if (string.IsNullOrEmpty(_filterName)) {
                    _filterName = InnerEntity.FilterName;
                }
                return _filterName;
            }
        }


        /// <summary>
        /// Built once in the constructor; it changes only through the Children setter.
        /// </summary>
        public IEnumerable<ViewPhotoSet> ViewPhotoSets { get; private set; }

        #endregion
        #endregion


        /// <summary>
        /// Copy ctor from entity
        /// </summary>
        /// <param name="section"></param>
        public ViewPhotoLogSection(PhotoLogSection section, ITreeNode parent = null, ViewPhotoLog owner = null)
        {
            // A parent that is itself the log doubles as the owner when no owner is passed.
            if (owner == null) owner = parent as ViewPhotoLog;
            InnerEntity = section;
            Parent = parent;
            Owner = owner;
            // A null section throws here, since its PhotoSets are read straight away.
            ViewPhotoSets = ViewPhotoSet.CreateList(section.PhotoSets, this, null);
        }

        /// <summary>
        /// Create a ViewModel instance
        /// </summary>
        /// <param name="section"></param>
        /// <param name="parent"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static ViewPhotoLogSection Create(PhotoLogSection section, ITreeNode parent = null, ViewPhotoLog owner = null)
        {
            return new ViewPhotoLogSection(section, parent, owner);
        }

        /// <summary>
        /// Create a list of ViewModel instances
        /// </summary>
        /// <param name="sections"></param>
        /// <param name="parent"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static List<ViewPhotoLogSection> CreateList(IEnumerable<PhotoLogSection> sections, ITreeNode parent = null, ViewPhotoLog owner = null)
        {
            // A null input sequence gives a null list, not an empty one, so callers must check for
            // it.
            List<ViewPhotoLogSection> viewSections = null;
            if (sections != null)
            {
                // Count() sizes the list up front, so the sequence is enumerated twice, once to
                // count and once in the loop.
                viewSections = new List<ViewPhotoLogSection>(sections.Count());
                foreach (var section in sections)
                {
                    viewSections.Add(Create(section, parent, owner));
                }
            }
            return viewSections;
        }


        /// <summary>
        /// Keeps the first name seen for each filter code; later sections with the same code but
        /// another name are ignored. Sections without a filter code share the empty code.
        /// </summary>
        public static Dictionary<string,string> GetDistinctFilters(IEnumerable<ViewPhotoLogSection> sections)
        {
            // A section without a filter code adds the empty code, and its FilterName can be null.
            var distinctFilters = new Dictionary<string,string>();     // Code, Name
            foreach(var section in sections)
            {
                if (!distinctFilters.ContainsKey(section.FilterCode))
                {
                    distinctFilters.Add(section.FilterCode, section.FilterName);
                }
            }
            return distinctFilters;
        }

        /// <summary>
        /// Uses plain string equality on FilterCode, which is never null, so passing "" selects the
        /// sections without a filter code and passing null selects none.
        /// </summary>
        public static List<ViewPhotoLogSection> ApplyFilter(IEnumerable<ViewPhotoLogSection> sections, string filterCode)
        {
            var list = new List<ViewPhotoLogSection>();
            list.AddRange(sections.Where(e => e.FilterCode == filterCode));
            return list;
        }

        #region ITreeNode

        /// <summary>
        /// Caching applies only to a non-empty result; if every source is empty, the chain runs
        /// again on each read.
        /// </summary>
        private string _title = null;
        public string Title
        {
            get
            {
                // Sources are tried in order: the Web.SectionCaption template, ShortName,
                // FullName, then FolderTreeNodeText, stopping at the first non-empty one.
                if (string.IsNullOrEmpty(_title))
                {
                    _title = InnerEntity.EvaluateNameTemplate("Web.SectionCaption");
                }
                if (string.IsNullOrEmpty(_title))
                {
                    _title = InnerEntity.ShortName;
                }
                if (string.IsNullOrEmpty(_title))
                {
                    _title = InnerEntity.FullName;
                }
                if (string.IsNullOrEmpty(_title))
                {
                    _title = InnerEntity.FolderTreeNodeText;
                }
                return _title;
            }
            // Tree node properties are read-only views of the entity; writing Title, Key, Item,
            // Text or Count throws NotSupportedException.
            set => throw new NotSupportedException();
        }

        public string Key { get => InnerEntity.Code; set => throw new NotSupportedException(); }

        public object Item { get => InnerEntity; set => throw new NotSupportedException(); }

        public ITreeNode Parent { get; set; }

        /// <summary>
        /// The setter casts the new sequence, so a value that is not an
        /// IEnumerable&lt;ViewPhotoSet&gt; throws InvalidCastException.
        /// </summary>
        public IEnumerable<ITreeNode> Children { get => ViewPhotoSets; set => ViewPhotoSets = (IEnumerable<ViewPhotoSet>)value; }

        private string _text = null;
        public string Text
        {
            get
            {
                // Like Title, this caches only a non-empty result.
                if (string.IsNullOrEmpty(_text))
                {
                    // The test reads the entity's raw FilterCode: an empty one selects the section
                    // display chain, and a filled one selects the subsection chain, which falls
                    // back to ShortName and then to Title.
                    if (string.IsNullOrEmpty(InnerEntity.FilterCode)) {
                        _text = InnerEntity.EvaluateNameTemplate("Camera.SectionPickerDisplay");
                        if (string.IsNullOrEmpty(_text)) {
                            _text = InnerEntity.EvaluateNameTemplate("PhotoLogSection.LongName");
                        }
                        if (string.IsNullOrEmpty(_text)) {
                            _text = InnerEntity.EvaluateNameTemplate("Web.SectionCaption");
                        }
                        if (string.IsNullOrEmpty(_text)) {
                            _text = InnerEntity.EvaluateNameTemplate("PhotoLogSection.Specifiers");
                        }
                    }
                    else
                    {
                        _text = InnerEntity.EvaluateNameTemplate("Camera.SubsectionPickerDisplay");
                        if (string.IsNullOrEmpty(_text)) {
                            _text = InnerEntity.ShortName;
                        }
                        if (string.IsNullOrEmpty(_text)) {
                            _text = Title;
                        }
                    }
                }
                return _text;
            }
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Sums the counts reported by each photo set, regardless of any filter.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                foreach(ViewPhotoSet photoSet in ViewPhotoSets)
                {
                    count += photoSet.Count;
                }
                return count;
            }
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Info is the default; an incomplete photo gives Warning, and an incomplete priority photo
        /// gives Danger and ends the scan so nothing later can lower it. Success needs every photo
        /// complete and VerifyChecked.
        /// </summary>
        public ItemStatus Status
        {
            get
            {
                ItemStatus status = ItemStatus.Info;
                bool breakOut = false;
                bool isAllComplete = true;
                foreach (var viewPhotoSet in ViewPhotoSets)
                {
                    foreach (var viewPhoto in viewPhotoSet.ViewPhotos)
                    {
                        //
                        // Warning or Danger
                        //
                        if (!viewPhoto.IsComplete)
                        {
                            isAllComplete = false;
                            if (!viewPhoto.IsPriority)
                            {
                                status = ItemStatus.Warning;
                            }
                            else
                            {
                                status = ItemStatus.Danger;
                                breakOut = true;
                            }
                        }
                        else
                        {
                            // A complete photo without VerifyChecked clears isAllComplete, so a
                            // section whose photos are all complete but not all verified stays
                            // Info. With no photos at all, isAllComplete stays true and the result
                            // is Success.
                            isAllComplete = isAllComplete
                                && viewPhoto.PhotoStatus.HasFlag(PhotoStatus.VerifyChecked);
                        }
                        if (breakOut) break;
                    }
                    if (breakOut) break;
                }
                if (isAllComplete)
                {
                    status = ItemStatus.Success;
                }
                return status;
            }
        }

        public PhotoStatus PhotoStatus
        {
            get
            {
                // Start with the AND bits set (plus HasCaptures, which no later step clears) and the
                // OR bits clear; each photo set can only clear Complete or VerifyChecked and only
                // add InProgress, CriticalPath or Priority. With no photo sets the result stays
                // Complete | VerifyChecked | HasCaptures.
                PhotoStatus photoStatus = PhotoStatus.Complete | PhotoStatus.VerifyChecked
                                | PhotoStatus.HasCaptures
                                ;

                // Trace: set A has Complete and VerifyChecked, set B has InProgress but not
                // Complete. B clears Complete and VerifyChecked and adds InProgress, and the
                // follow-up's InProgress branch then clears CriticalPath, leaving HasCaptures and
                // InProgress.
                foreach (ViewPhotoSet viewPhotoSet in ViewPhotoSets)
                {
                    var photoSetStatus = viewPhotoSet.PhotoStatus;
                    //*******
                    //AND Bits
                    //
                    if (!photoSetStatus.HasFlag(PhotoStatus.Complete))
                    {
                        photoStatus &= ~PhotoStatus.Complete;
                    }
                    if (!photoSetStatus.HasFlag(PhotoStatus.VerifyChecked))
                    {
                        photoStatus &= ~PhotoStatus.VerifyChecked;
                    }
                    //*******
                    //OR Bits
                    //
                    if (photoSetStatus.HasFlag(PhotoStatus.InProgress))
                    {
                        photoStatus |= PhotoStatus.InProgress;
                    }
                    if (photoSetStatus.HasFlag(PhotoStatus.CriticalPath))
                    {
                        photoStatus |= PhotoStatus.CriticalPath;
                    }
                    if (photoSetStatus.HasFlag(PhotoStatus.Priority))
                    {
                        photoStatus |= PhotoStatus.Priority;
                    }

                }

                //FOLLOW-UP
                //
                if (photoStatus.HasFlag(PhotoStatus.Complete))
                {
                    //Reset exception flags on unqualifierd state
                    if (photoStatus.HasFlag(PhotoStatus.VerifyChecked))
                    {
                        photoStatus &= ~(PhotoStatus.InProgress);
                        photoStatus &= ~(PhotoStatus.CriticalPath);
                    }
                    else if (photoStatus.HasFlag(PhotoStatus.InProgress))
                    {
                        photoStatus &= ~(PhotoStatus.CriticalPath);
                    }
                }
                else if (photoStatus.HasFlag(PhotoStatus.InProgress))
                {
                    //Invalidate mutually exclusive state
                    photoStatus &= ~(PhotoStatus.CriticalPath);
                    photoStatus &= ~(PhotoStatus.VerifyChecked);
                }
                else if (photoStatus.HasFlag(PhotoStatus.CriticalPath))
                {
                    //Invalidate mutually exclusive state
                    photoStatus &= ~(PhotoStatus.InProgress);
                    photoStatus &= ~(PhotoStatus.VerifyChecked);
                }

                // Uninitialized marks the cache as never filled; only the first read stores the
                // computed value, so later reads return a fresh result without touching the cache.
                if (_cachedPhotoStatus == PhotoStatus.Uninitialized)
                {
                    _cachedPhotoStatus = photoStatus;
                }
                return photoStatus;
            }
            // Compares against the cache, not against a fresh computation, so a change is
            // announced only when the status differs from the value stored last.
            private set
            {
                if (_cachedPhotoStatus != value)
                {
                    _cachedPhotoStatus = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private PhotoStatus _cachedPhotoStatus = PhotoStatus.Uninitialized;

        /// <summary>
        /// Owner must be non-null by the time this runs, because ViewPhotoLog returns Owner and its
        /// Invalidate is called at the end.
        /// </summary>
        public void Invalidate()
        {
            NotifyPropertyChanged(nameof(Text));
            NotifyPropertyChanged(nameof(Status));
            NotifyPropertyChanged(nameof(Count));

            // Filtered lists are rebuilt under any filter, so photos and captures added or removed
            // since show; the photo rebuild also rebuilds the captures.
            if (DisplayCaptureFilter != CaptureFilter.All)
            {
                RefreshFilteredCaptures();
            }
            // Rebuilding runs before the notifications so listeners that re-read the lists get the
            // new contents; when IsPopulated is false both steps leave the lists as they were.
            RefreshFilteredPhotos();

            //Photo
            NotifyPropertyChanged(nameof(PhotoCount));
            NotifyPropertyChanged(nameof(FilteredPhotos));
            NotifyPropertyChanged(nameof(FilteredPhotoCount));
            NotifyPropertyChanged(nameof(DisplayPhotoCount));

            //Capture
            NotifyPropertyChanged(nameof(CaptureCount));
            NotifyPropertyChanged(nameof(FilteredCaptures));
            NotifyPropertyChanged(nameof(FilteredCaptureCount));
            NotifyPropertyChanged(nameof(DisplayCaptureCount));

            NotifyPropertyChanged(nameof(FilteredCount));

            // A read of AllDisplayFilters then rebuilds its entries with fresh counts.
            NotifyPropertyChanged(nameof(AllDisplayFilters));

            // Reading computes a fresh status, and writing it back through the private setter
            // raises PhotoStatus only when it differs from the cached value.
            PhotoStatus = PhotoStatus;

            (Parent as IListViewItem)?.Invalidate();
            // The section invalidates its parent and its owning log after itself, so the counts
            // and status they recompute already reflect this section's new state.
            ViewPhotoLog.Invalidate();
        }
        #endregion


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IListViewItem


        private bool _isExpanded = false;

        /// <summary>
        /// Expansion changes the IsExpandedCaptures and IsExpandedPhotos flags and what the view
        /// shows, so the filtered lists and counts are re-announced for the newly shown content.
        /// </summary>
        public bool IsExpanded { get => _isExpanded; set {
                if (_isExpanded != value) {
                    _isExpanded = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(IsCollapsed));
                    NotifyPropertyChanged(nameof(IsPopulated));
                    NotifyPropertyChanged(nameof(FilteredCaptureCount));
                    NotifyPropertyChanged(nameof(FilteredPhotoCount));
                    NotifyPropertyChanged(nameof(FilteredPhotos));
                    NotifyPropertyChanged(nameof(IsExpandedCaptures));
                    NotifyPropertyChanged(nameof(IsExpandedPhotos));
                }
            }
        }

        public bool IsCollapsed { get => !IsExpanded; }

        private bool _isPopulated = false;
        /// <summary>
        /// Setting this only announces the change; FilteredPhotos is created empty on the next read
        /// and stays empty until RefreshFilteredPhotos or Invalidate fills it.
        /// </summary>
        public bool IsPopulated { get => _isPopulated; set {
                if (_isPopulated != value)
                {
                    _isPopulated = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(FilteredPhotos));
                    NotifyPropertyChanged(nameof(FilteredCaptures));
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read, so callers that use it repeatedly should keep the
        /// result.
        /// </summary>
        public IEnumerable<ViewPhoto> AllPhotos
        {
            get {
                List<ViewPhoto> viewPhotos = new List<ViewPhoto>();
                foreach (var set in ViewPhotoSets) viewPhotos.AddRange(set.ViewPhotos);
                return viewPhotos;
            }
        }

        public IEnumerable<ViewPhotoCapture> AllCaptures
        {
            get {
                List <ViewPhotoCapture> viewCaptures = new List<ViewPhotoCapture>();
                foreach (var viewPhoto in AllPhotos) viewCaptures.AddRange(viewPhoto.ViewCaptures);
                return viewCaptures;
            }
        }

        /// <summary>
        /// Created on first read and then kept, so bindings and the Reset call in
        /// RefreshFilteredCaptures always work on the same instance.
        /// </summary>
        private ObservableCollectionFast<ViewPhotoCapture> _filteredCaptures = null;
        public ObservableCollectionFast<ViewPhotoCapture> FilteredCaptures
        {
            get
            {
                if (_filteredCaptures == null)
                {
                    _filteredCaptures = new ObservableCollectionFast<ViewPhotoCapture>();
                }
                return _filteredCaptures;
            }
            set
            {
                if (_filteredCaptures != value)
                {
                    _filteredCaptures = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(FilteredCaptureCount));
                    NotifyPropertyChanged(nameof(DisplayCaptureCount));
                }
            }
        }

        /// <summary>
        /// Captures come only from FilteredPhotos, so the photo filter runs first; when IsPopulated
        /// is false the list is reset to empty.
        /// </summary>
        internal void RefreshFilteredCaptures()
        {
            List<ViewPhotoCapture> viewCaptures = new List<ViewPhotoCapture>();

            if (IsPopulated)
            {
                foreach (var viewPhoto in FilteredPhotos)
                {
                    foreach (var viewCapture in viewPhoto.ViewCaptures)
                    {
                        bool filteredIn = false;

                        //IMPORTANT: for now avoid Archived
                        //           and SysDeleted captures
                        if ((viewCapture.ReviewStatus != PhotoCaptureStatus.Archived)
                            && (viewCapture.ReviewStatus != PhotoCaptureStatus.NotExist)
                            && (viewCapture.ReviewStatus != PhotoCaptureStatus.IsSysDelete)
                            )
                        {
                            // Only the single values listed here admit anything; any other capture
                            // filter, including None or combined flags such as New with Approved,
                            // leaves filteredIn false and the list empty.
                            switch (DisplayCaptureFilter)
                            {
                                case CaptureFilter.All:
                                    {
                                        filteredIn = true;
                                        break;
                                    }
                                case CaptureFilter.New:
                                    {
                                        filteredIn = (viewCapture.ReviewStatus == PhotoCaptureStatus.New);
                                        break;
                                    }
                                case CaptureFilter.Approved:
                                    {
                                        filteredIn = (viewCapture.ReviewStatus == PhotoCaptureStatus.Approved);
                                        break;
                                    }
                                case CaptureFilter.Flagged:
                                    {
                                        filteredIn = (viewCapture.ReviewStatus == PhotoCaptureStatus.Flagged);
                                        break;
                                    }
                                case CaptureFilter.Rejected:
                                    {
                                        filteredIn = (viewCapture.ReviewStatus == PhotoCaptureStatus.Rejected);
                                        break;
                                    }
                                case CaptureFilter.New | CaptureFilter.Approved:
                                default:
                                    {
                                        break;
                                    }
                            }
                            if (filteredIn)
                            {
                                viewCaptures.Add(viewCapture);
                            }
                        }
                    }
                }
            }

            // The rebuilt list is passed to Reset on the existing collection rather than replacing
            // the FilteredCaptures instance.
            FilteredCaptures.Reset(viewCaptures);
            NotifyPropertyChanged(nameof(FilteredCaptures));
        }

        /// <summary>
        /// Counts every photo in every set, with no filter applied.
        /// </summary>
        public int PhotoCount => AllPhotos.Count();

        /// <summary>
        /// All and None admit every photo without asking the photo; RefreshFilteredPhotos calls
        /// ViewPhoto.IsFilteredIn directly instead of this helper.
        /// </summary>
        public bool IsPhotoFilteredIn(ViewPhoto photo, PhotoFilter filter)
        {
            bool filteredIn = false;
            if ((filter == PhotoFilter.All) || (filter == PhotoFilter.None))
            {
                filteredIn = true;
            }
            else
            {
                filteredIn = photo.IsFilteredIn(filter);
            }
            return filteredIn;
        }

        /// <summary>
        /// Unlike RefreshFilteredCaptures, this does not skip Archived, NotExist or IsSysDelete
        /// captures, and the checks run in the order Approved, Rejected, Flagged, New, so the last
        /// flag present decides. Example: for New with Approved, an Approved capture gets true and
        /// then false from the New check.
        /// </summary>
        public bool IsCaptureFilteredIn(ViewPhotoCapture capture, CaptureFilter filter)
        {
            bool filteredIn = false;
            if ((filter == CaptureFilter.All) || (filter == CaptureFilter.None))
            {
                filteredIn = true;
            }
            else
            {
                if (filter.HasFlag(CaptureFilter.Approved))
                {
                    filteredIn = capture.ReviewStatus == PhotoCaptureStatus.Approved;
                }
                if (filter.HasFlag(CaptureFilter.Rejected))
                {
                    filteredIn = capture.ReviewStatus == PhotoCaptureStatus.Rejected;
                }
                if (filter.HasFlag(CaptureFilter.Flagged))
                {
                    filteredIn = capture.ReviewStatus == PhotoCaptureStatus.Flagged;
                }
                if (filter.HasFlag(CaptureFilter.New))
                {
                    filteredIn = capture.ReviewStatus == PhotoCaptureStatus.New;
                }
            }
            return filteredIn;
        }

        /// <summary>
        /// Counts across all photo sets through FilteredIn, independent of IsPopulated and the
        /// FilteredPhotos list.
        /// </summary>
        public int GetFilteredPhotoCount(PhotoFilter filter)
        {
            int count = 0;
            foreach (var viewPhotoSet in ViewPhotoSets)
            {
                count += viewPhotoSet.ViewPhotos.FilteredIn(filter).Count;
            }
            return count;
        }

        /// <summary>
        /// Applies IsCaptureFilteredIn to every capture of every photo, not only to the captures of
        /// filtered photos.
        /// </summary>
        public int GetFilteredCaptureCount(CaptureFilter filter)
        {
            int count = 0;
            foreach (var viewPhotoSet in ViewPhotoSets)
            {
                foreach (var viewPhoto in viewPhotoSet.ViewPhotos)
                {
                    foreach (var capture in viewPhoto.ViewCaptures)
                    {
                        if (IsCaptureFilteredIn(capture, filter)) count++;
                    }
                }
                
            }
            return count;
        }

        public int FilteredCount
        {
            get
            {
                // The -1 start is always overwritten by one of the two branches.
                int count = -1;
                if (CurrentBrowseMode == BrowseMode.Photo)
                {
                    count = GetFilteredPhotoCount(DisplayPhotoFilter);
                }
                else
                {
                    count = GetFilteredCaptureCount(DisplayCaptureFilter);
                }
                return count;
            }
        }

        ObservableCollectionFast<ViewPhoto> _filteredPhotos = null;
        /// <summary>
        /// Null while IsPopulated is false; once created it stays non-null even if IsPopulated is
        /// later cleared.
        /// </summary>
        public ObservableCollectionFast<ViewPhoto> FilteredPhotos {
            get
            {
                if (_filteredPhotos == null && IsPopulated)
                {
                    _filteredPhotos = new ObservableCollectionFast<ViewPhoto>();
                }
                return _filteredPhotos;
            }
        }


        private BrowseMode _currentBrowseMode = BrowseMode.Photo;
        /// <summary>
        /// Only the two expansion flags are re-announced here, though DisplayFilter,
        /// HasDisplayFilter and FilteredCount also read the browse mode.
        /// </summary>
        public BrowseMode CurrentBrowseMode { get => _currentBrowseMode;
            set {
                if (_currentBrowseMode != value) {
                    _currentBrowseMode = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(IsExpandedCaptures));
                    NotifyPropertyChanged(nameof(IsExpandedPhotos));
                }
            }
        }

        /// <summary>
        /// Content shows only when the section is expanded, filtered in and in Capture mode;
        /// IsExpandedPhotos needs Photo mode instead.
        /// </summary>
        public bool IsExpandedCaptures { get => IsExpanded && IsFilteredIn
                && (CurrentBrowseMode == BrowseMode.Capture); }

        public bool IsExpandedPhotos { get => IsExpanded && IsFilteredIn
                && (CurrentBrowseMode == BrowseMode.Photo); }

        /// <summary>
        /// Does nothing while not populated; otherwise it re-filters every photo, then rebuilds the
        /// captures, which depend on the new photo list.
        /// </summary>
        internal void RefreshFilteredPhotos()
        {
            if (IsPopulated)
            {
                var viewPhotos = new List<ViewPhoto>();

                foreach (var viewPhoto in AllPhotos)
                {
                    if (viewPhoto.IsFilteredIn(DisplayPhotoFilter))
                    {
                        viewPhotos.Add(viewPhoto);
                    }
                }
                FilteredPhotos.Reset(viewPhotos);
                RefreshFilteredCaptures();
                NotifyPropertyChanged(nameof(FilteredPhotos));
            }
        }

        #endregion

        /// <summary>
        /// Inside this class the name EventHandler refers to this nested delegate rather than to
        /// System.EventHandler.
        /// </summary>
        public delegate void EventHandler(object sender, EventArgs e);
    }
}
