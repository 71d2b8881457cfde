/*
 * Wraps one Photo entity as a list and tree node of the photo log, exposing its flags, captions
 * and capture children to bound views. The constructor builds child ViewPhotoCapture wrappers, and
 * the Owner chain reaches the photo set, its section, the log and the page view model. PhotoStatus
 * and Status are derived on each read from the entity flags and from the review state of the
 * captures. Setters that change completion or requirement call Invalidate, which re-raises
 * notifications, re-syncs the cached PhotoStatus and passes the refresh to Parent. Notifications
 * are posted to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Dravoto.Models.PhotoLogModels;
using Dravoto.Models.Lib;
using Dravoto.SelteNor.Lib;

namespace Dravoto.SelteNor.ViewModels.PhotoLogViewModels
{
    public class ViewPhoto : INotifyPropertyChanged, ITreeNode, IListViewItem, IPhotoLogElement
    {
        /// <summary>
        /// These navigation properties walk upward through Owner and need it set; PhotoLogSection
        /// also needs the set's own Owner.
        /// </summary>
        public INotifyPropertyChanged PageViewModel => ViewPhotoLog.PageViewModel;
        public ViewPhotoLog ViewPhotoLog => Owner.ViewPhotoLog;
        public ViewPhotoSet Owner { get; private set; }
        public ViewPhotoSet PhotoSet => Owner;
        public ViewPhotoLogSection PhotoLogSection => PhotoSet.Owner;
        
        Photo _innerEntity = null;
        public Photo InnerEntity
        {
            get { return _innerEntity; }
            private set { _innerEntity = value; }
        }

        public string Name => InnerEntity.Name;
        public string Code => InnerEntity.Code;
        public IEnumerable<ViewPhotoCapture> ViewCaptures { get; private set; }

        /// <summary>
        /// When no owner is given, a parent that is a ViewPhotoSet also serves as owner. Parent
        /// carries Invalidate upward, while Owner serves the navigation properties.
        /// </summary>
        public ViewPhoto(Photo photo, ITreeNode parent = null, ViewPhotoSet owner = null)
        {
            if (owner == null)
            {
                owner = parent as ViewPhotoSet;
            }

            InnerEntity = photo;
            Parent = parent;
            Owner = owner;

            // With no captures, ViewCaptures becomes an empty List, which AddChild can later
            // append to.
            if (photo.PhotoCaptures.Count > 0)
            {
                ViewCaptures = ViewPhotoCapture.CreateList(
                    photo.PhotoCaptures, this);
            }
            else
            {
                ViewCaptures = new List<ViewPhotoCapture>();
            }
        }

        public static ViewPhoto Create(Photo photo, ITreeNode parent = null, ViewPhotoSet owner = null)
        {
            return new ViewPhoto(photo, parent, owner);
        }

        /// <summary>
        /// Returns null rather than an empty list when photos is null, and gives every photo the
        /// same parent and owner. EmptyList builds a new list on each read.
        /// </summary>
        public static List<ViewPhoto> CreateList(IEnumerable<Photo> photos, ITreeNode parent = null, ViewPhotoSet owner = null)
        {
            List<ViewPhoto> list = null;

            if (photos != null)
            {
                list = new List<ViewPhoto>(photos.Count());

                foreach (Photo photo in photos)
                {
                    list.Add(Create(photo, parent, owner));
                }
            }

            return list;
        }

        public static List<ViewPhoto> EmptyList => new List<ViewPhoto>();

        PhotoStatus _cachedPhotoStatus = PhotoStatus.Unknown;
        /// <summary>
        /// Builds flags from the entity. When CaptureCount is above zero, it also adds IsThumbnail
        /// and review flags taken from the capture wrappers.
        /// </summary>
        public PhotoStatus PhotoStatus
        {
            get
            {
                PhotoStatus status = PhotoStatus.None;

                if (InnerEntity.IsComplete)
                {
                    status = PhotoStatus.IsComplete;
                }

                if (InnerEntity.IsRequired)
                {
                    status |= PhotoStatus.IsRequired;
                }

                if (InnerEntity.IsPriority)
                {
                    status |= PhotoStatus.IsPriority;
                }

                if (InnerEntity.IsBarcodeRequired)
                {
                    status |= PhotoStatus.IsBarcodeRequired;
                }

                if (InnerEntity.IsSeries)
                {
                    status |= PhotoStatus.IsSeries;
                }

                if (HasCaptures)
                {
                    status |= PhotoStatus.IsThumbnail;

                    // A single photo takes its review state from its last capture only, while a
                    // series merges the states of all its captures.
                    if (!IsSeries)
                    {
                        ViewPhotoCapture lastCapture = ViewCaptures.LastOrDefault();
                        
                        // An empty ViewCaptures gives a null last capture, which matches no case
                        // and adds no review flag.
                        switch (lastCapture?.ReviewStatus)
                        {
                            case PhotoCaptureStatus.AwaitingReview:
                                status |= PhotoStatus.InReview;
                                break;
                            case PhotoCaptureStatus.Rejected:
                                status |= PhotoStatus.ReviewRejected;
                                break;
                            case PhotoCaptureStatus.Accepted:
                                status |= PhotoStatus.ReviewAccepted;
                                break;
                        }
                    }
                    else
                    {
                        foreach (ViewPhotoCapture viewCapture in ViewCaptures)
                        {
                            switch (viewCapture.ReviewStatus)
                            {
                                case PhotoCaptureStatus.AwaitingReview:
                                    status |= PhotoStatus.InReview;
                                    break;
                                case PhotoCaptureStatus.Rejected:
                                    status |= PhotoStatus.ReviewRejected;
                                    break;
                                case PhotoCaptureStatus.Accepted:
                                    status |= PhotoStatus.ReviewAccepted;
                                    break;
                            }
                        }
                    }

                    // Leaves one review state. Complete removes InReview and ReviewRejected but
                    // keeps ReviewAccepted; otherwise InReview wins, then ReviewRejected over
                    // ReviewAccepted. Example: an incomplete series with Accepted, Rejected and
                    // AwaitingReview captures ends with only InReview.
                    if (status.HasFlag(PhotoStatus.IsComplete))
                    {
                        status &= ~PhotoStatus.InReview;
                        status &= ~PhotoStatus.ReviewRejected;
                    }
                    else if (status.HasFlag(PhotoStatus.InReview))
                    {
                        status &= ~PhotoStatus.ReviewRejected;
                        status &= ~PhotoStatus.ReviewAccepted;
                    }
                    else if (status.HasFlag(PhotoStatus.ReviewRejected))
                    {
                        status &= ~PhotoStatus.ReviewAccepted;
                    }
                }

                // Seeded on the first read only; afterwards only Invalidate, through the private
                // setter, updates the cache and notifies on change.
                if (_cachedPhotoStatus == PhotoStatus.Unknown)
                {
                    _cachedPhotoStatus = status;
                }

                return status;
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

        bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Writes through to the entity, and Invalidate then refreshes Status and PhotoStatus here
        /// and up the tree.
        /// </summary>
        public bool IsComplete
        {
            get { return InnerEntity.IsComplete; }
            set
            {
                if (InnerEntity.IsComplete != value)
                {
                    InnerEntity.IsComplete = value;
                    NotifyPropertyChanged();
                    Invalidate();
                }
            }
        }
        public bool IsPriority
        {
            get { return InnerEntity.IsPriority; }
            set
            {
                if (InnerEntity.IsPriority != value)
                {
                    InnerEntity.IsPriority = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool IsSeries => InnerEntity.IsSeries;
        /// <summary>
        /// Like IsComplete, a change here runs Invalidate, because IsRequired feeds PhotoStatus.
        /// </summary>
        public bool IsRequired
        {
            get { return InnerEntity.IsRequired; }
            set
            {
                if (InnerEntity.IsRequired != value)
                {
                    InnerEntity.IsRequired = value;
                    NotifyPropertyChanged();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Changes only the entity's count, not ViewCaptures. The Has* properties read
        /// CaptureCount, while Count and NextCaptureNumber count ViewCaptures.
        /// </summary>
        public int CaptureCount
        {
            get { return InnerEntity.CaptureCount; }
            set
            {
                if (InnerEntity.CaptureCount != value)
                {
                    InnerEntity.CaptureCount = value;
                    NotifyPropertyChanged("HasCaptures");
                    NotifyPropertyChanged("HasNoCapture");
                    NotifyPropertyChanged("HasSingleCapture");
                    NotifyPropertyChanged("HasNoOrSingleCapture");
                    NotifyPropertyChanged("HasMultipleCaptures");
                    NotifyPropertyChanged("NextCaptureNumber");
                }
            }
        }
        public int DisplayOrder => InnerEntity.DisplayOrder;
        ICommand _selectCommand = null;
        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (_selectCommand != value)
                {
                    _selectCommand = value;
                    NotifyPropertyChanged();
                }
            }
        }

        bool _isFilteredIn = true;
        public bool IsFilteredIn
        {
            get
            {
                return _isFilteredIn;
            }
            set
            {
                if (_isFilteredIn != value)
                {
                    _isFilteredIn = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool HasCaptures => CaptureCount > 0;
        public bool HasNoCapture => CaptureCount == 0;
        public bool HasSingleCapture => CaptureCount == 1;
        public bool HasNoOrSingleCapture => HasNoCapture || HasSingleCapture;
        public bool HasMultipleCaptures => CaptureCount > 1;

        public ITreeNode Parent { get; set; }
        public IEnumerable<ITreeNode> Children
        {
            get => ViewCaptures;
            // The setter needs a sequence of ViewPhotoCapture, and any other element type fails
            // the cast.
            set =>
                ViewCaptures = (IEnumerable<ViewPhotoCapture>)value;
        }

        public string Title
        {
            get { return InnerEntity.ThumbnailTitle; }
            set { throw new NotSupportedException(); }
        }
        public string Caption
        {
            get { return InnerEntity.ReviewImageCaption; }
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
            set
            {
                if (InnerEntity != value)
                {
                    // Casts to Photo, so a non-Photo value throws InvalidCastException.
                    // ViewCaptures and the kept caption strings are not rebuilt from the new
                    // entity.
                    InnerEntity = (Photo)value;
                    NotifyPropertyChanged();
                }
            }
        }

        public ItemStatus Status
        {
            get
            {
                ItemStatus status = ItemStatus.Default;

                // Success needs both IsComplete and ReviewAccepted; anything else is Warning,
                // raised to Danger for priority, in review or rejected. Example: a complete photo
                // whose last capture still awaits review loses InReview in PhotoStatus, so it is
                // Warning, or Danger if IsPriority.
                if (IsComplete && PhotoStatus.HasFlag(PhotoStatus.ReviewAccepted))
                {
                    status = ItemStatus.Success;
                }
                else
                {
                    status = ItemStatus.Warning;

                    if (PhotoStatus.HasFlag(PhotoStatus.IsPriority) ||
                        PhotoStatus.HasFlag(PhotoStatus.InReview) ||
                        PhotoStatus.HasFlag(PhotoStatus.ReviewRejected))
                    {
                        status = ItemStatus.Danger;
                    }
                }

                return status;
            }

            set => throw new NotSupportedException();
        }

        string _text = null;
        public string Text
        {
            get
            {
                // Tries the picker name template first, then ShortName, then Title, which is the
                // entity's ThumbnailTitle. Once a non-empty value is found, it is kept for the
                // life of the object.
                if (string.IsNullOrEmpty(_text))
                {
                    _text = InnerEntity.EvaluateNameTemplate("Camera.PhotoPickerDisplay");
                }

                if (string.IsNullOrEmpty(_text))
                {
                    _text = InnerEntity.ShortName;
                }

                if (string.IsNullOrEmpty(_text))
                {
                    _text = Title;
                }

                return _text;
            }
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Counts the capture wrappers, not the entity's CaptureCount, and gives 0 when Children is
        /// null.
        /// </summary>
        public int Count
        {
            get
            {
                int ret = 0;

                if (Children != null)
                {
                    ret = Children.Count();
                }

                return ret;
            }
            set =>
                throw new NotSupportedException();
        }

        /// <summary>
        /// Example: three wrappers in ViewCaptures give 4.
        /// </summary>
        public int NextCaptureNumber => Count + 1;

        public void Invalidate()
        {
            // Raises every derived property a view may bind, including all the Has* flags, because
            // any of them can change along with the captures or the entity.
            NotifyPropertyChanged("Text");
            NotifyPropertyChanged("Status");
            NotifyPropertyChanged("Count");
            NotifyPropertyChanged("Code");
            NotifyPropertyChanged("HasCaptures");
            NotifyPropertyChanged("HasNoCapture");
            NotifyPropertyChanged("HasSingleCapture");
            NotifyPropertyChanged("HasNoOrSingleCapture");
            NotifyPropertyChanged("HasMultipleCaptures");
            NotifyPropertyChanged("NextCaptureNumber");

            // Re-syncs PhotoStatus through its private setter so it is notified only on change;
            // the call then goes to Parent, so the photo set and its ancestors refresh as well.
            PhotoStatus = PhotoStatus;

            (Parent as IListViewItem)?.Invalidate();
        }

        //method Implements INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Posts the event to the UI thread, so handlers run after the caller returns.
            Device.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }
        //endmethod

        string _thumbnailCaption = null;
        public string ThumbnailCaption
        {
            get
            {
                // Falls back through the web caption template, ReviewImageCaption, Name, ShortName
                // and finally Text. The first non-empty result is kept, and no notification is
                // raised for it.
                if (string.IsNullOrEmpty(_thumbnailCaption) && InnerEntity != null)
                {
                    _thumbnailCaption = InnerEntity.EvaluateNameTemplate("Web.ThumbnailCaption");
                    if (string.IsNullOrEmpty(_thumbnailCaption))
                    {
                        _thumbnailCaption = InnerEntity.ReviewImageCaption;
                    }
                    if (string.IsNullOrEmpty(_thumbnailCaption))
                    {
                        _thumbnailCaption = InnerEntity.Name;
                    }
                    if (string.IsNullOrEmpty(_thumbnailCaption))
                    {
                        _thumbnailCaption = InnerEntity.ShortName;
                    }
                    if (string.IsNullOrEmpty(_thumbnailCaption))
                    {
                        _thumbnailCaption = Text;
                    }
                }

                return _thumbnailCaption;
            }
        }

        string _thumbnailTitle = null;
        public string ThumbnailTitle
        {
            get
            {
                // Falls back through the entity's ThumbnailTitle, then ShortName, then Text,
                // keeping the first non-empty result.
                if (string.IsNullOrEmpty(_thumbnailTitle) && InnerEntity != null)
                {
                    if (string.IsNullOrEmpty(_thumbnailTitle))
                    {
                         _thumbnailTitle = InnerEntity.ThumbnailTitle;
                    }
                    if (string.IsNullOrEmpty(_thumbnailTitle))
                    {
                        _thumbnailTitle = InnerEntity.ShortName;
                    }
                    if (string.IsNullOrEmpty(_thumbnailTitle))
                    {
                        _thumbnailTitle = Text;
                    }
                }

                return _thumbnailTitle;
            }
        }

        public void AddChild(ViewPhotoCapture child)
        {
            // Parent is set first so Invalidate from the capture reaches this photo. The Add runs
            // only when ViewCaptures is a List<ViewPhotoCapture>, such as the empty list the
            // constructor makes.
            child.Parent = this;
            (ViewCaptures as List<ViewPhotoCapture>)?.Add(child);
        }

        public int ExportRotate
        {
            get
            {
                int rotate = 0;
                // Reads from the app-wide current photo log on every call, not from ViewCaptures.
                // It picks the captures whose ParentId is this photo's Id, newest CapturedDate
                // first, and returns the first one's rotation, or 0 when there are none.
                var captures = App.CurrentPhotoLog.AllPhotoCaptures.
                    FindAll(e => e.ParentId == InnerEntity.Id).
                    OrderByDescending(e => e.CapturedDate);

                if (captures.Count() > 0)
                {
                    rotate = captures.First().ExportRotate;
                }

                return rotate;
            }
        }

        ICommand _tileTapCommand = null;
        public ICommand TileTapCommand
        {
            get {
                return _tileTapCommand;
                }
            set {
                if (_tileTapCommand != value)
                {
                    _tileTapCommand = value;
                    NotifyPropertyChanged("TileTapCommand");
                }
            }
        }
    }
}
