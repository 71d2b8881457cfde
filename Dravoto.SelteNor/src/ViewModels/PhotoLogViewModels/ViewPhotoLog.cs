/*
 * Wraps a PhotoLog model as the root of a bindable tree. It builds the section view models once,
 * at construction, and flattens them lazily into cached lists of photo sets, photos and captures.
 * Selection flows downward: setting SelectedPhoto drives the derived photo set, section and their
 * filters, and raises change notifications for each of them. Summary counts are recomputed on
 * every read. Invalidate only re-raises their notifications, so bound views re-read them.
 * AllDisplayFilters rebuilds its collection on every read, which is how the filter counts get
 * refreshed.
 */
using Dravoto.Models.PhotoLogModels;
using Dravoto.Models.Lib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace Dravoto.SelteNor.ViewModels.PhotoLogViewModels
{
    public class ViewPhotoLog : INotifyPropertyChanged, ITreeNode
    {
        /// <summary>
        /// Static, so one value is shared by every ViewPhotoLog instance.
        /// </summary>
        public static INotifyPropertyChanged PageViewModel { get; set; }

        PhotoLog _innerEntity;
        public PhotoLog InnerEntity
        {
            get { return _innerEntity; }
            // Raises a notification only when the assigned value differs from the current one.
            private set
            {
                if (_innerEntity != value)
                {
                    _innerEntity = value;
                    NotifyPropertyChanged("InnerEntity");
                }
            }
        }

        /// <summary>
        /// Name and Code dereference InnerEntity without a check, so the log must be built from a
        /// non-null PhotoLog; the constructor already fails on null when it reads PhotoLogSections.
        /// </summary>
        public string Name { get { return InnerEntity.Name; } }
        public string Code { get { return InnerEntity.Code; } }

        public List<ViewPhotoLogSection> ViewPhotoLogSections { get; private set; }

        /// <summary>
        /// One instance is kept for the object's lifetime: AllDisplayFilters clears and refills it
        /// rather than replacing it, so a bound control keeps seeing the same collection.
        /// </summary>
        ObservableCollection<ViewFilter> _allDisplayFilters = new ObservableCollection<ViewFilter>();

        // Constructors
        public ViewPhotoLog(PhotoLog photoLog)
        {
            InnerEntity = photoLog;
            // Sections are built once from the model, with this log passed in as their owner; the
            // flattened caches below are derived from this list.
            ViewPhotoLogSections = ViewPhotoLogSection.CreateList(photoLog.PhotoLogSections, this, null);
        }

        public static ViewPhotoLog Create(PhotoLog photoLog)
        {
            return new ViewPhotoLog(photoLog);
        }

        /// <summary>
        /// Does nothing for a null capture, for a capture whose Code is already in the flattened
        /// list, or when no photo matches its PhotoCode. Reading AllPhotoCaptures for the duplicate
        /// check also triggers its first load. Example: a capture with Code "C1" and PhotoCode "P1"
        /// that P1's model lacks is added to the model, P1's CaptureCount goes from 3 to 4, and a
        /// new view wrapper is appended to the list.
        /// </summary>
        public void AddCapture(PhotoCapture capture)
        {
            if (capture != null && AllPhotoCaptures.Find(e => e.Code == capture.Code) == null)
            {
                var vp = AllPhotos.Find(e => e.Code == capture.PhotoCode);
                if (vp != null)
                {
                    var existingCapture =
                        (from pc in vp.InnerEntity.PhotoCaptures
                         where pc.Code == capture.Code
                         select pc).FirstOrDefault();

                    // If the photo's model already owns a capture with the same code, that
                    // instance is wrapped instead of adding a duplicate, and CaptureCount is left
                    // unchanged.
                    if (existingCapture != null)
                    {
                        capture = existingCapture;
                    }
                    else
                    {
                        vp.InnerEntity.AddChild(capture);
                        vp.CaptureCount += 1;
                    }
                    var vc = new ViewPhotoCapture(capture, vp, null);
                    AllPhotoCaptures.Add(vc);
                    // Lets the photo's own bindings re-read its state after the capture was
                    // attached.
                    vp.Invalidate();
                }
            }
        }

        // Mult-select support
        public object SelectedItem { get; set; }

        ViewPhotoCapture _selectedCapture;
        public ViewPhotoCapture SelectedCapture
        {
            get
            {
                return _selectedCapture;
            }
            set
            {
                if (_selectedCapture != value)
                {
                    _selectedCapture = value;
                    NotifyPropertyChanged("SelectedCapture");
                }
            }
        }

        ViewPhoto _selectedPhoto;
        /// <summary>
        /// The setter mirrors the selection into App.SelectedPhotoCode, using an empty string when
        /// it is cleared. It then raises notifications for the four properties derived from the
        /// selected photo, because bound controls would not otherwise re-read them.
        /// </summary>
        public ViewPhoto SelectedPhoto
        {
            get
            {
                return _selectedPhoto;
            }
            set
            {
                if (_selectedPhoto != value)
                {
                    _selectedPhoto = value;
                    if (_selectedPhoto != null)
                    {
                        App.SelectedPhotoCode = _selectedPhoto.Code;
                    }
                    else
                    {
                        App.SelectedPhotoCode = "";
                    }
                    NotifyPropertyChanged("SelectedPhoto");
                    NotifyPropertyChanged("SelectedPhotoLogSectionFilter");
                    NotifyPropertyChanged("SelectedPhotoLogSection");
                    NotifyPropertyChanged("SelectedPhotoSetFilter");
                    NotifyPropertyChanged("SelectedPhotoSet");
                }
            }
        }

        /// <summary>
        /// Taken from the selected section's Parent; the result is null when no section resolves or
        /// when the Parent is not a ViewFilter. The setter throws, so bindings must be one-way.
        /// </summary>
        public ViewFilter SelectedPhotoLogSectionFilter
        {
            get
            {
                ViewFilter filter = null;
                if (SelectedPhotoLogSection != null)
                {
                    filter = SelectedPhotoLogSection.Parent as ViewFilter;
                }
                return filter;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Null unless a section filter exists and its FilteredItems is a
        /// List&lt;ViewPhotoLogSection&gt;, because the as cast yields null for any other type.
        /// </summary>
        public List<ViewPhotoLogSection> FilteredPhotoLogSections
        {
            get
            {
                List<ViewPhotoLogSection> vpls = null;
                if (SelectedPhotoLogSectionFilter != null)
                {
                    vpls = SelectedPhotoLogSectionFilter.FilteredItems as List<ViewPhotoLogSection>;
                }
                return vpls;
            }
        }

        ViewPhotoLogSection _selectedPhotoLogSection;
        /// <summary>
        /// An explicitly set section wins; otherwise the result falls back to the owner of the
        /// selected photo's set. Example: with nothing set explicitly and a photo in set S owned by
        /// section A, A is returned. Assigning null restores that fallback.
        /// </summary>
        public ViewPhotoLogSection SelectedPhotoLogSection
        {
            get
            {
                ViewPhotoLogSection vpls = null;
                if (_selectedPhotoLogSection != null)
                {
                    vpls = _selectedPhotoLogSection;
                }
                else if (SelectedPhotoSet != null)
                {
                    vpls = SelectedPhotoSet.Owner;
                }
                return vpls;
            }
            set
            {
                if (_selectedPhotoLogSection != value)
                {
                    _selectedPhotoLogSection = value;
                    NotifyPropertyChanged("SelectedPhotoLogSection");
                }
            }
        }

        /// <summary>
        /// Resolved from the selected photo set's Parent in the same way as the section filter; the
        /// setter throws.
        /// </summary>
        public ViewFilter SelectedPhotoSetFilter
        {
            get
            {
                ViewFilter filter = null;
                if (SelectedPhotoSet != null)
                {
                    filter = SelectedPhotoSet.Parent as ViewFilter;
                }
                return filter;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Null unless a set filter exists and its FilteredItems is a List&lt;ViewPhotoSet&gt;.
        /// </summary>
        public List<ViewPhotoSet> FilteredPhotoSets
        {
            get
            {
                List<ViewPhotoSet> vpps = null;
                if (SelectedPhotoSetFilter != null)
                {
                    vpps = SelectedPhotoSetFilter.FilteredItems as List<ViewPhotoSet>;
                }
                return vpps;
            }
        }

        /// <summary>
        /// Derived only from SelectedPhoto.Owner; it is null when no photo is selected, and it
        /// cannot be assigned.
        /// </summary>
        public ViewPhotoSet SelectedPhotoSet
        {
            get
            {
                ViewPhotoSet vps = null;
                if (SelectedPhoto != null)
                {
                    vps = SelectedPhoto.Owner;
                }
                return vps;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public List<ViewPhotoLogSection> AllPhotoLogSections { get { return ViewPhotoLogSections; } }

        /// <summary>
        /// Filled on first read by concatenating each section's ViewPhotoSets in section order,
        /// then reused; nothing in this class resets it.
        /// </summary>
        List<ViewPhotoSet> _allPhotoSets;
        public List<ViewPhotoSet> AllPhotoSets
        {
            get
            {
                if (_allPhotoSets == null)
                {
                    _allPhotoSets = new List<ViewPhotoSet>();
                    foreach (var section in ViewPhotoLogSections)
                    {
                        _allPhotoSets.AddRange(section.ViewPhotoSets);
                    }
                }
                return _allPhotoSets;
            }
        }

        /// <summary>
        /// Filled on first read from AllPhotoSets in the same order, then reused; nothing in this
        /// class resets it.
        /// </summary>
        List<ViewPhoto> _allPhotos;
        public List<ViewPhoto> AllPhotos
        {
            get
            {
                if (_allPhotos == null)
                {
                    _allPhotos = new List<ViewPhoto>();
                    foreach (var photoSet in AllPhotoSets)
                    {
                        _allPhotos.AddRange(photoSet.ViewPhotos);
                    }
                }
                return _allPhotos;
            }
        }

        /// <summary>
        /// Unlike the other caches, this one reloads whenever it is empty, so a log with no
        /// captures rescans every photo on each read. Once it is non-empty, it keeps the captures
        /// appended by AddCapture.
        /// </summary>
        List<ViewPhotoCapture> _allPhotoCaptures;
        public List<ViewPhotoCapture> AllPhotoCaptures
        {
            get
            {
                if (_allPhotoCaptures == null)
                {
                    _allPhotoCaptures = new List<ViewPhotoCapture>();
                }
                if (_allPhotoCaptures.Count() == 0)
                {
                    // First load
                    foreach (var photo in AllPhotos)
                    {
                        _allPhotoCaptures.AddRange(photo.ViewCaptures);
                    }
                }
                return _allPhotoCaptures;
            }
        }

        #region ITreeNode Implementation
        public string Title
        {
            get { return InnerEntity.Name; }
            set { throw new NotSupportedException(); }
        }

        public string Key
        {
            get { return InnerEntity.Code; }
            set { throw new NotSupportedException(); }
        }

        public object Item
        {
            get { return InnerEntity; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// This node is the tree root, so Parent is always null and assignments are ignored.
        /// </summary>
        public ITreeNode Parent
        {
            get { return null; }
            set { }
        }

        public IEnumerable<ITreeNode> Children
        {
            get
            {
                return ViewPhotoLogSections;
            }
            set
            {
                // Throws InvalidCastException unless the value is a List<ViewPhotoLogSection>; the
                // flattened caches are not rebuilt from the new list.
                ViewPhotoLogSections = (List<ViewPhotoLogSection>)value;
            }
        }
        #endregion

        #region INotify IMplementation
        public event PropertyChangedEventHandler PropertyChanged;   // INotifyPropertyChanged

        /// <summary>
        /// Defaults to the caller's member name, although every call in this class passes an
        /// explicit property name.
        /// </summary>
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Summary
        public int TotalSectionsCount
        {
            get
            {
                return AllPhotoLogSections.Count();
            }
        }

        public int TotalPhotoSetsCount
        {
            get
            {
                return AllPhotoSets.Count();
            }
        }

        public int TotalPhotosCount
        {
            get
            {
                return AllPhotos.Count();
            }
        }

        public int TotalCapturesCount
        {
            get
            {
                return AllPhotoCaptures.Count();
            }
        }

        /// <summary>
        /// Sums the per-section counts on each call, so the status counts below are always
        /// recomputed rather than cached.
        /// </summary>
        public int GetCaptureCount(PhotoCaptureStatus status)
        {
            var count = 0;
            foreach (var section in ViewPhotoLogSections)
            {
                count += section.GetCaptureCount(status);
            }
            return count;
        }

        public int NewCaptureCount
        {
            get
            {
                return GetCaptureCount(PhotoCaptureStatus.New);
            }
        }

        public int AcceptedCaptureCount
        {
            get
            {
                return GetCaptureCount(PhotoCaptureStatus.Accepted);
            }
        }

        public int RejectedCaptureCount
        {
            get
            {
                return GetCaptureCount(PhotoCaptureStatus.Rejected);
            }
        }

        public int FlaggedCaptureCount
        {
            get
            {
                return GetCaptureCount(PhotoCaptureStatus.Flagged);
            }
        }

        /// <summary>
        /// Walks every section on each call; a single read of AllDisplayFilters therefore makes
        /// eight full passes.
        /// </summary>
        public int GetFilteredPhotoCount(PhotoFilter filter)
        {
            var count = 0;
            foreach (var section in AllPhotoLogSections)
            {
                count += section.GetFilteredPhotoCount(filter);
            }
            return count;
        }

        public int AcceptedPhotoCount
        {
            get
            {
                return GetFilteredPhotoCount(PhotoFilter.Accepted);
            }
        }
        public int RejectedPhotoCount
        {
            get
            {
                return GetFilteredPhotoCount(PhotoFilter.Rejected);
            }
        }

        public int FlaggedPhotoCount
        {
            get
            {
                return GetFilteredPhotoCount(PhotoFilter.Flagged);
            }
        }

        public int CompletePhotoCount
        {
            get
            {
                return GetFilteredPhotoCount(PhotoFilter.IsComplete);
            }
        }

        /// <summary>
        /// Computed as a difference from the total, and the same holds for the other Not counts.
        /// Example: 120 photos with 30 complete gives 90.
        /// </summary>
        public int NotCompletePhotoCount
        {
            get
            {
                return TotalPhotosCount - CompletePhotoCount;
            }
        }


        public int PriorityPhotoCount
        {
            get
            {
                return GetFilteredPhotoCount(PhotoFilter.IsPriority);
            }
        }

        public int NotPriorityPhotoCount
        {
            get
            {
                return TotalPhotosCount - PriorityPhotoCount;
            }
        }

        public int AttentionPhotoCount
        {
            get
            {
                return GetFilteredPhotoCount(PhotoFilter.Attention);
            }
        }

        public int NotAttentionPhotoCount
        {
            get
            {
                return TotalPhotosCount - AttentionPhotoCount;
            }
        }

        /// <summary>
        /// A fraction from 0 to 1, not a percentage: 30 complete of 120 gives 0.25. With zero
        /// photos this is 0.0/0.0, which yields NaN rather than throwing.
        /// </summary>
        public double PercentComplete { get { return (double)CompletePhotoCount / (double)TotalPhotosCount; } }

        /// <summary>
        /// Picks a step size from the total photo count: up to 10 gives 1, 11 to 30 gives 2, up to
        /// 75 gives 5, up to 150 gives 10, up to 300 gives 20, up to 750 gives 50, and more gives
        /// 100. Example: 120 photos gives 10.
        /// </summary>
        public int ProgressStepCount
        {
            get
            {
                int steps = 1;
                int count = TotalPhotosCount;
                if (count <= 10)
                {
                    steps = 1;
                }
                else if (count <= 30)
                {
                    steps = 2;
                }
                else if (count <= 75)
                {
                    steps = 5;
                }
                else if (count <= 150)
                {
                    steps = 10;
                }
                else if (count <= 300)
                {
                    steps = 20;
                }
                else if (count <= 750)
                {
                    steps = 50;
                }
                else
                {
                    steps = 100;
                }
                return steps;
            }
        }
        #endregion

        #region Summary UI Support
        /// <summary>
        /// Only raises notifications; each count is recomputed when a binding re-reads it.
        /// TotalSectionsCount, TotalPhotoSetsCount and TotalPhotosCount are not included.
        /// </summary>
        public void Invalidate()
        {
            // Tell UI to update counts
            NotifyPropertyChanged("AllPhotos");

            NotifyPropertyChanged("NewCaptureCount");
            NotifyPropertyChanged("AcceptedCaptureCount");
            NotifyPropertyChanged("RejectedCaptureCount");
            NotifyPropertyChanged("FlaggedCaptureCount");
            NotifyPropertyChanged("TotalCapturesCount");

            NotifyPropertyChanged("AcceptedPhotoCount");
            NotifyPropertyChanged("RejectedPhotoCount");
            NotifyPropertyChanged("FlaggedPhotoCount");
            NotifyPropertyChanged("CompletePhotoCount");
            NotifyPropertyChanged("NotCompletePhotoCount");
            NotifyPropertyChanged("PriorityPhotoCount");
            NotifyPropertyChanged("NotPriorityPhotoCount");
            NotifyPropertyChanged("AttentionPhotoCount");
            NotifyPropertyChanged("NotAttentionPhotoCount");
            NotifyPropertyChanged("PercentComplete");
            NotifyPropertyChanged("ProgressStepCount");

            // A binding that re-reads AllDisplayFilters runs its getter, which rebuilds the filter
            // entries with fresh counts.
            NotifyPropertyChanged("AllDisplayFilters");
        }

        #endregion

        #region Filter Support
        /// <summary>
        /// Each new ViewPhotoFilter copies this command at creation, so it should be set before
        /// AllDisplayFilters is first read.
        /// </summary>
        public ICommand FilterTapCommand { get; internal set; }

        /// <summary>
        /// Filters are matched by Code, which is the enum name. A missing filter is added with its
        /// count and the tap command; an existing one only has its Count updated. Because
        /// AllDisplayFilters clears the collection first, the update path runs only if the same
        /// filter is refreshed twice in one pass.
        /// </summary>
        void RefreshViewPhotoFilter(PhotoFilter filter)
        {
            var existingDisplayFilter = _allDisplayFilters.FirstOrDefault(e => e.Code == filter.ToString());
            if (existingDisplayFilter == null)
            {
                _allDisplayFilters.Add(new ViewPhotoFilter()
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
                existingDisplayFilter.Count = GetFilteredPhotoCount(filter);
            }
        }

        public ObservableCollection<ViewFilter> AllDisplayFilters
        {
            get
            {
                // Clearing and re-adding raises a reset followed by one add per filter on the
                // observable collection. The order of the calls below fixes the display order,
                // from NotComplete first to All last.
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
    }
}
