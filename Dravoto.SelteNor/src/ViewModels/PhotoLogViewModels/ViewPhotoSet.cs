/*
 * Wraps a photo set as a node in the photo log tree. It builds child view photos from the model's
 * photos and rolls their states up into the set's count, status level and combined photo status.
 * Filter helpers group and select sets by filter code, and Text picks a display string from a
 * chain of name templates. The rollups are recomputed from the children on each read. Invalidate
 * queues change notices for them and passes the call up to a list-item parent. Notices are posted
 * to the main thread, so handlers run after the call returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dravoto.Models.Lib;
using Dravoto.SelteNor.Lib;
using Dravoto.Models.PhotoLogModels;

namespace Dravoto.SelteNor.ViewModels.PhotoLogViewModels
{
    public class ViewPhotoSet : INotifyPropertyChanged, ITreeNode, IListViewItem, IPhotoLogElement
    {
        /// <summary>
        /// Reads through Owner, so it needs either an owner or a parent that is a
        /// ViewPhotoLogSection; with neither, Owner is null and this throws.
        /// </summary>
        public ViewPhotoLog ViewPhotoLog { get { return Owner.ViewPhotoLog; } }
        public ViewPhotoLogSection Owner { get; private set; }

        PhotoSet _innerEntity;
        public PhotoSet InnerEntity => _innerEntity;

        public string Name => InnerEntity.Name;
        public string Code => InnerEntity.Code;

        public IEnumerable<ViewPhoto> ViewPhotos { get; private set; }


        public ViewPhotoSet(PhotoSet photoSet, ITreeNode parent = null, ViewPhotoLogSection owner = null)
        {
            // An explicit owner wins. Otherwise the parent serves as owner when it is a section,
            // and Owner stays null when it is not.
            if (owner == null)
            {
                owner = parent as ViewPhotoLogSection;
            }
            _innerEntity = photoSet;
            Parent = parent;
            Owner = owner;


            // ViewPhotos is built once here from the model's photos and is replaced only through
            // the Children setter.
            ViewPhotos = ViewPhoto.CreateList(photoSet.Photos, this, null);
        }

        public static ViewPhotoSet Create(PhotoSet photoSet, ITreeNode parent = null, ViewPhotoLogSection owner = null)
        {
            return new ViewPhotoSet(photoSet, parent, owner);
        }
        public static List<ViewPhotoSet> CreateList(IEnumerable<PhotoSet> photoSets, ITreeNode parent = null, ViewPhotoLogSection owner = null)
        {
            // A null input yields null rather than an empty list, and all created sets share the
            // given parent and owner.
            List<ViewPhotoSet> list = null;
            if (photoSets != null)
            {
                list = new List<ViewPhotoSet>(photoSets.Count());
                foreach (var ps in photoSets)
                {
                    list.Add(Create(ps, parent, owner));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns a new list on each read, so a caller can add to it without affecting anyone
        /// else.
        /// </summary>
        public static List<ViewPhotoSet> EmptyList => new List<ViewPhotoSet>();

        string _filterCode;
        string _filterName;
        /// <summary>
        /// FilterCode is cached on first read, a null code reading as empty (no filter code), while
        /// FilterName is read again for as long as it stays null or empty.
        /// </summary>
        public string FilterCode { get { if (_filterCode == null) { _filterCode = InnerEntity.FilterCode ?? ""; } return _filterCode; } }
		public string FilterName { get { if (string.IsNullOrEmpty(_filterName)) _filterName = InnerEntity.FilterName; return _filterName; } }

		/// <summary>
		/// Keeps the first FilterName seen for each FilterCode, and later duplicates are ignored.
		/// Sets without a filter code share the empty code.
		/// </summary>
		public static Dictionary<string, string> GetDistinctFilters(IEnumerable<ViewPhotoSet> photoSets)
        {
            Dictionary<string, string> distinctFilters = new Dictionary<string, string>();
            foreach (var photoSet in photoSets)
            {
                if (distinctFilters.ContainsKey(photoSet.FilterCode) == false)
                {
                    distinctFilters.Add(photoSet.FilterCode, photoSet.FilterName);
                }
            }
            return distinctFilters;
        }
        /// <summary>
        /// Matches on exact string equality, so the empty filterCode selects the sets without a
        /// filter code.
        /// </summary>
        public static List<ViewPhotoSet> ApplyFilter(IEnumerable<ViewPhotoSet> photoSets, string filterCode)
        {
            List<ViewPhotoSet> list = new List<ViewPhotoSet>();
            list.AddRange(photoSets.Where(p => p.FilterCode == filterCode));
            return list;
        }

        /// <summary>
        /// Counts children whose model is not complete, and Count exposes this; for example, 5
        /// photos with 2 complete gives 3.
        /// </summary>
        int IncompleteCount
        {
            get
            {
                int count = 0;
                foreach (var viewPhoto in ViewPhotos)
                {
                    if (viewPhoto.InnerEntity.IsComplete == false)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        string _text;
        public string Text
        {
            get
            {
                // The chosen text is kept once it is non-empty, so later template results never
                // show, while an empty result is retried on the next read.
                if (string.IsNullOrEmpty(_text))
                {
                    // Templates are tried in this order: the camera picker name first. Then comes
                    // the long name for sets without a filter code or the short name for sets with
                    // one. After that come the display name, the tree caption and last the
                    // specifiers.
                    _text = InnerEntity.EvaluateNameTemplate("Camera.PhotoSetPickerDisplay");

                    if (string.IsNullOrEmpty(_text))
                    {
                        if (string.IsNullOrEmpty(InnerEntity.FilterCode))
                        {
                            _text = InnerEntity.EvaluateNameTemplate("PhotoSet.LongName");
                        }
                        else
                        {
                            _text = InnerEntity.EvaluateNameTemplate("PhotoSet.ShortName");
                        }

                        if (string.IsNullOrEmpty(_text))
                        {
                            _text = InnerEntity.EvaluateNameTemplate("PhotoSet.DisplayName");
                        }

                        if (string.IsNullOrEmpty(_text))
                        {
                            _text = InnerEntity.EvaluateNameTemplate("Web.TreeviewPhotosetCaption");
                        }
                    }

                    if (string.IsNullOrEmpty(_text))
                    {
                        _text = InnerEntity.EvaluateNameTemplate("PhotoSet.Specifiers");
                    }
                }
                return _text;
            }
            set
            {
                // These members are read-only for this node; writing Text, Count, Item, Title or
                // Key throws NotSupportedException, as does reading Item.
                throw new NotSupportedException();
            }
        }
        public int Count { get { return IncompleteCount; } set { throw new NotSupportedException(); } }
        public object Item { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public ItemStatus Status
        {
            get
            {
                // Info is the starting level. An incomplete non-priority photo sets Warning. An
                // incomplete priority photo sets Danger and stops the loop. When every photo is
                // complete and accepted the result is Success, which also holds for a set with no
                // photos.
                ItemStatus itemStatus = ItemStatus.Info;

                bool dangerFound = false;
                bool allComplete = true;
                foreach (var viewPhoto in ViewPhotos)
                {
                    if (!viewPhoto.IsComplete)
                    {
                        allComplete = false;
                        if (!viewPhoto.IsPriority)
                        {
                            itemStatus = ItemStatus.Warning;
                        }
                        else
                        {
                            itemStatus = ItemStatus.Danger;
                            dangerFound = true;
                        }
                    }
                    else
                    {
                        // A complete photo that is not accepted blocks Success without raising
                        // Warning. For example, one accepted photo and one complete but unaccepted
                        // photo leave the level at Info.
                        allComplete &= viewPhoto.PhotoStatus.HasFlag(PhotoStatus.Accepted);
                    }
                    if (dangerFound) break;
                }
                if (allComplete)
                {
                    itemStatus = ItemStatus.Success;
                }
                return itemStatus;
            }
        }

        PhotoStatus _cachedPhotoStatus = PhotoStatus.None;
        public PhotoStatus PhotoStatus
        {
            get
            {
                // Starts from all three flags. IsComplete or Accepted is cleared as soon as any
                // child lacks it, while Flagged, Rejected and IsPriority are added when any child
                // has them. HasCaptures is never cleared, so an empty set returns IsComplete |
                // Accepted | HasCaptures.
                PhotoStatus photoStatus = PhotoStatus.IsComplete | PhotoStatus.Accepted | PhotoStatus.HasCaptures;

                foreach (var viewPhoto in ViewPhotos)
                {
                    var status = viewPhoto.PhotoStatus;
                    if (!status.HasFlag(PhotoStatus.IsComplete))
                    {
                        photoStatus &= ~PhotoStatus.IsComplete;
                    }
                    if (!status.HasFlag(PhotoStatus.Accepted))
                    {
                        photoStatus &= ~PhotoStatus.Accepted;
                    }
                    if (status.HasFlag(PhotoStatus.Flagged))
                    {
                        photoStatus |= PhotoStatus.Flagged;
                    }
                    if (status.HasFlag(PhotoStatus.Rejected))
                    {
                        photoStatus |= PhotoStatus.Rejected;
                    }
                    if (status.HasFlag(PhotoStatus.IsPriority))
                    {
                        photoStatus |= PhotoStatus.IsPriority;
                    }
                }

                // Settles conflicts. Complete and accepted drops Flagged and Rejected, and
                // complete but flagged drops Rejected. An incomplete set keeps Flagged over
                // Rejected and drops Accepted. Example: one child complete and accepted plus one
                // incomplete and flagged gives HasCaptures | Flagged.
                if (photoStatus.HasFlag(PhotoStatus.IsComplete))
                {
                    if (photoStatus.HasFlag(PhotoStatus.Accepted))
                    {
                        photoStatus &= ~PhotoStatus.Flagged;
                        photoStatus &= ~PhotoStatus.Rejected;
                    }
                    else if (photoStatus.HasFlag(PhotoStatus.Flagged))
                    {
                        photoStatus &= ~PhotoStatus.Rejected;
                    }
                }
                else if (photoStatus.HasFlag(PhotoStatus.Flagged))
                {
                    photoStatus &= ~PhotoStatus.Rejected;
                    photoStatus &= ~PhotoStatus.Accepted;
                }
                else if (photoStatus.HasFlag(PhotoStatus.Rejected))
                {
                    photoStatus &= ~PhotoStatus.Flagged;
                    photoStatus &= ~PhotoStatus.Accepted;
                }

                // The getter records its result only while the cache is still None, so the first
                // read seeds the value that the setter compares against.
                if (_cachedPhotoStatus == PhotoStatus.None)
                {
                    _cachedPhotoStatus = photoStatus;
                }
                return photoStatus;
            }
            private set
            {
                if (_cachedPhotoStatus != value)
                {
                    _cachedPhotoStatus = value;
                    NotifyPropertyChanged();
                }
            }

        }


        public void Invalidate()
        {
            NotifyPropertyChanged("Text");
            NotifyPropertyChanged("Status");
            NotifyPropertyChanged("Count");
            // Reassigning recomputes the status and sends it through the setter, which notifies
            // only when it differs from the cached value.
            PhotoStatus = PhotoStatus;
            (Parent as IListViewItem)?.Invalidate();
        }


        /// <summary>
        /// Starts true, and only an actual change raises a notice.
        /// </summary>
        bool _isFilteredIn = true;
        public bool IsFilteredIn
        {
            get { return _isFilteredIn; }
            set
            {
                if (_isFilteredIn != value)
                {
                    _isFilteredIn = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string Title { get { return InnerEntity.Name; } set { throw new NotSupportedException(); } }
        public string Key { get { return InnerEntity.Code; } set { throw new NotSupportedException(); } }
        public ITreeNode Parent { get; set; }
        public IEnumerable<ITreeNode> Children {
            get { return ViewPhotos; }
            // The cast needs the assigned sequence to be an IEnumerable<ViewPhoto>, otherwise it
            // throws InvalidCastException. After a successful set, the rollups read the new
            // children.
            set { ViewPhotos = (IEnumerable<ViewPhoto>)value; }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName]
            string propertyName = "")
        {
            // The event is raised later on the main thread rather than during the call, so a
            // handler may see values that changed after the notice was queued.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            });
        }
    }
}
