/*
 * Wraps one PhotoCapture model as a bindable list and tree item under a ViewPhoto owner; the set,
 * section and log are reached by walking Owner links upward. The constructor registers the item
 * with its owner. Several display values (caption, name, code, file path, review status) are read
 * from the model or owner on the first non-empty access and then cached in fields. Setters raise
 * PropertyChanged for the property and for values derived from it, and Invalidate re-raises the
 * derived ones and passes the refresh up to the parent item. Notes with inline author tags are
 * rewritten for display by PrettyFormatNotes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Dravoto.Models.PhotoLogModels;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Dravoto.SelteNor.Lib;

using Dravoto.Models.Lib;
using Dravoto.SelteNor.Resources;

namespace Dravoto.SelteNor.ViewModels.PhotoLogViewModels
{
    public class ViewPhotoCapture : INotifyPropertyChanged, ITreeNode, IListViewItem
    {
        #region .. properties ..

        /// <summary>
        /// Both are read from resources once, when the type is initialised, and both can be
        /// reassigned. NoNotesPlaceholderText drives HasNotes and FormattedNotes.
        /// FormattedNotesExcludeList is one string, so PrettyFormatNotes tests it with a substring
        /// check and not against list entries.
        /// </summary>
        public static string NoNotesPlaceholderText = AppResources.PhotoCaptureNoNotesPlaceholderText;
        public static string FormattedNotesExcludeList = AppResources.FormattedNotesExcludeList;

        #region .. support ..

        private ICommand _tileTapCommand;

        private PhotoCapture _innerEntity;

        public ViewPhoto Owner { get; private set; }

        /// <summary>
        /// Alias for Owner; reading or writing either one changes the same value.
        /// </summary>
        public ViewPhoto Photo
        {
            get
            {
                return Owner;
            }
            private set
            {
                Owner = value;
            }
        }

        /// <summary>
        /// Null when Owner is null; PhotoLogSection is then null too, and PhotoLog, which chains
        /// through both, needs a fully linked owner tree.
        /// </summary>
        public ViewPhotoSet PhotoSet
        {
            get
            {
                return Owner?.Owner;
            }
        }

        public ViewPhotoLogSection PhotoLogSection
        {
            get
            {
                return PhotoSet?.Owner;
            }
        }
        public ViewPhotoLog PhotoLog
        {
            get
            {
                return PhotoLogSection.Owner;
            }
        }
        public ICommand TileTapCommand
        {
            get
            {
                return _tileTapCommand;
            }
            set
            {
                if (_tileTapCommand != value)
                {
                    _tileTapCommand = value;
                    NotifyPropertyChanged("TileTapCommand");
                }
            }
        }
        public PhotoCapture InnerEntity
        {
            get
            {
                return _innerEntity;
            }
            private set
            {
                _innerEntity = value;
            }
        }


        #endregion


        #region .. photo capture interface properties ..
        private string _caption;
        /// <summary>
        /// An empty cache is rebuilt on every read from the owner's ReviewImageCaption, or "" if
        /// there is none. Setting Caption to "" therefore does not stick: the next read returns the
        /// owner's caption again. The getter never raises a notice.
        /// </summary>
        public string Caption
        {
            get
            {
                if (string.IsNullOrEmpty(_caption))
                {
                    _caption = "";

                    if (Owner != null && Owner.InnerEntity != null && !string.IsNullOrEmpty(Owner.InnerEntity.ReviewImageCaption)) //. then
                    {
                        _caption += Owner.InnerEntity.ReviewImageCaption;
                    } //. endif
                } //. endif

                return _caption;

            } //. Get
            set
            {
                if (_caption != value)
                {
                    _caption = value;
                    NotifyPropertyChanged("Caption");
                }
            } //. Set
        }

        private string _name = null;

        /// <summary>
        /// Needs a non-null InnerEntity when the cache is empty; the parameterless constructor
        /// leaves InnerEntity null, so reading Name then throws. Once a non-empty name is cached,
        /// later changes to the model's Name are not seen.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                    _name = InnerEntity.Name;
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        private string _code = null;

        /// <summary>
        /// Returns null when there is no entity. The setter raises no notice; bindings on Code are
        /// refreshed through Invalidate and IsImageLoading.
        /// </summary>
        public string Code
        {
            get { if (string.IsNullOrEmpty(_code)) {_code = InnerEntity?.Code;} return _code; }
            set { _code = value; }
        }

        private string _filePath = null;
        /// <summary>
        /// Caches the model's FileName locally. Unlike FileName, the setter here does not write
        /// back to the model.
        /// </summary>
        public string FilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_filePath))
                    _filePath = InnerEntity.FileName;
                return _filePath;
            }
            set
            {
                if (_filePath != value)
                {
                    _filePath = value;
                    NotifyPropertyChanged("FilePath");
                }
            }
        }

        #endregion

        #endregion

        #region .. constructors ..

        /// <summary>
        /// Constructs an empty ViewPhotoCapture. Required for ListView DataTemplate - gets an exception and fails to support binding otherwise :-(
        /// </summary>
        public ViewPhotoCapture() : this(null) { }

        #endregion

        #region .. domain specific methods and properties ..

        /// <summary>
        /// Unknown acts as "not loaded yet": ReviewStatus re-reads the model whenever the field
        /// holds Unknown, so assigning Unknown makes the next read fall back to the model's status.
        /// </summary>
        private PhotoCaptureStatus _reviewStatus = PhotoCaptureStatus.Unknown;
        /// <summary>
        /// Starts true, so a new item counts as visible until a filter clears it.
        /// </summary>
        private bool _isFilteredIn = true;

        /// <summary>
        /// When no owner is given, a parent that is a ViewPhoto also becomes the owner. The item
        /// then adds itself to that owner's children, so callers must not add it a second time.
        /// With no owner, as from the parameterless constructor, nothing is registered.
        /// </summary>
        public ViewPhotoCapture(PhotoCapture capture, ITreeNode parent = null, ViewPhoto owner = null)
        {
            if (owner == null)
                owner = parent as ViewPhoto;

            InnerEntity = capture;

            Parent = parent;
            Owner = owner;

            if (Owner != null)
                Owner.AddChild(this);
        }

        public static ViewPhotoCapture Create(PhotoCapture capture, ITreeNode parent = null, ViewPhoto owner = null)
        {
            return new ViewPhotoCapture(capture, parent, owner);
        }

        /// <summary>
        /// A null input returns null, not an empty list. Items are ordered by CapturedDate, oldest
        /// first. Captures with no date sort ahead of dated ones, and ties keep their input order
        /// because OrderBy is stable. The source is enumerated twice: once for Count and once for
        /// the ordering.
        /// </summary>
        public static List<ViewPhotoCapture> CreateList(IEnumerable<PhotoCapture> captures, ITreeNode parent = null, ViewPhoto owner = null)
        {
            List<ViewPhotoCapture> capturesList = null;

            if (captures != null)
            {
                capturesList = new List<ViewPhotoCapture>(captures.Count());
                foreach (PhotoCapture capture in captures.OrderBy((e) => e.CapturedDate)) //Show capture images in the order captured (oldest first).
                    capturesList.Add(ViewPhotoCapture.Create(capture, parent, owner));
            }

            return capturesList;
        }

        /// <summary>
        /// Builds a new list on each read, so callers can change it without affecting anyone else.
        /// </summary>
        public static List<ViewPhotoCapture> EmptyList
        {
            get { return new List<ViewPhotoCapture>(); }
        }

        /// <summary>
        /// Read-only in practice; the setters exist for the interface and throw. Key reads
        /// InnerEntity.Code directly, bypassing the cached Code value.
        /// </summary>
        public string Title { get => InnerEntity.Photo.ThumbnailTitle; set => throw new NotSupportedException(); }
        public string Key { get => InnerEntity.Code; set => throw new NotSupportedException(); }

        /// <summary>
        /// The setter casts, so a value that is not a PhotoCapture throws InvalidCastException. The
        /// cached name, code, file path and review status are not cleared when the entity is
        /// replaced.
        /// </summary>
        public object Item
        {
            get
            {
                return InnerEntity;
            }
            set
            {
                if (InnerEntity != value)
                {
                    InnerEntity = (PhotoCapture)value;
                    NotifyPropertyChanged("Item");
                }
            }
        }

        public ITreeNode Parent { get; set; }
        /// <summary>
        /// Always a leaf: Children reads as null and assignments are ignored.
        /// </summary>
        public IEnumerable<ITreeNode> Children { get => null; set { } }

        #endregion

        #region .. INotifyPropertyChanged Members ..

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised synchronously on the calling thread. Callers here pass names explicitly, so the
        /// CallerMemberName default is not relied on.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region .. reusable code ..

        #region .. update notification ..

        /// <summary>
        /// Re-raises the computed properties, then refreshes the parent item so the image tile
        /// redraws. ReviewStatus's setter calls this right after its own notice, so ReviewStatus
        /// listeners are notified twice.
        /// </summary>
        public void Invalidate()
        {
            NotifyPropertyChanged("ReviewStatus");
            NotifyPropertyChanged("Sequence");
            NotifyPropertyChanged("IsCollapsed");
            NotifyPropertyChanged("ExportRotate");
            NotifyPropertyChanged("Code");

            (Parent as IListViewItem)?.Invalidate(); // Invalidate the Image 
        }

        #endregion

        #region .. Photo Capture properties ..

        /// <summary>
        /// Never returns null: a capture with no date gives DateTime.MinValue, so HasValue on the
        /// result is always true.
        /// </summary>
        public DateTime? CapturedDateTime
        {
            get
            {
                DateTime dateTimeOut = DateTime.MinValue;
                if (InnerEntity.CapturedDate.HasValue)
                    dateTimeOut = InnerEntity.CapturedDate.Value;
                return dateTimeOut;
            }
        }
        /// <summary>
        /// Writes through to the model and notifies only when the name actually changes.
        /// </summary>
        public string FileName
        {
            get
            {
                return InnerEntity.FileName;
            }
            set
            {
                if (InnerEntity.FileName != value)
                {
                    InnerEntity.FileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }
        public PhotoCaptureStatus ReviewStatus
        {
            get
            {
                if ((_reviewStatus == PhotoCaptureStatus.Unknown) && InnerEntity != null)
                    _reviewStatus = InnerEntity.ReviewStatus;
                return _reviewStatus;
            }
            set
            {
                if (_reviewStatus != value)
                {
                    _reviewStatus = value;
                    NotifyPropertyChanged("ReviewStatus");
                    Invalidate();
                }
            }
        }

        public int ExportRotate
        {
            get { return this.InnerEntity.ExportRotate; }
        }

        /// <summary>
        /// Never returns null; a missing entity or empty notes gives "". The setter needs an
        /// entity: with InnerEntity null, any non-null value passes the inequality check and then
        /// dereferences null. It also notifies FormattedNotes, because that value is derived from
        /// Notes.
        /// </summary>
        public string Notes
        {
            get
            {
                string SResult = "";
                if (InnerEntity != null)
                    if (!String.IsNullOrEmpty(InnerEntity.Notes))
                        SResult = InnerEntity.Notes;
                return SResult;
            }
            set
            {
                if (InnerEntity?.Notes != value)
                {
                    InnerEntity.Notes = value;
                    NotifyPropertyChanged("Notes");
                    NotifyPropertyChanged("FormattedNotes");
                }
            }
        }
        /// <summary>
        /// True whenever the placeholder text is non-empty, even if there are no notes, so it
        /// reports whether FormattedNotes has anything to show rather than whether the user wrote
        /// notes.
        /// </summary>
        public bool HasNotes
        {
            get
            {
                return !string.IsNullOrEmpty(Notes) || !string.IsNullOrEmpty(NoNotesPlaceholderText);
            }
        }

        public bool HasMarkup
        {
            get
            {
                return !string.IsNullOrEmpty(MarkupData);
            }
        }

        public string MarkupData
        {
            get
            {
                return InnerEntity.MarkupData;
            }
            set
            {
                if (InnerEntity?.MarkupData != value)
                {
                    InnerEntity.MarkupData = value;
                    NotifyPropertyChanged("MarkupData");
                }
            }
        }

        /// <summary>
        /// Shows the placeholder only when Notes is empty; otherwise it shows the reformatted
        /// notes.
        /// </summary>
        public string FormattedNotes
        {
            get
            {
                if (!String.IsNullOrEmpty(Notes))
                {
                    return PrettyFormatNotes(Notes);
                }
                return NoNotesPlaceholderText;
            }
        }

        /// <summary>
        /// Null or empty input gives "", and notes without "&lt;by:" are returned unchanged. Tagged
        /// notes are rebuilt entry by entry, and any text after the last tag is dropped.
        /// </summary>
        public static string PrettyFormatNotes(string notes)
        {
            string SResult = "";
            if (!string.IsNullOrEmpty(notes))
                if (notes.Contains("<by:"))
                {
                    StringBuilder SB = new StringBuilder(4000);
                    string SFormat = AppResources.PrettyNotesFormat;
                    string SSource = notes;
                    // Each match is free text up to a '<', then a tag holding the author, a
                    // 12-digit yyMMddHHmmss timestamp, and optional status and overlay fields. For
                    // example, "Crack found<by:inspector;date:230415093000>" yields content "Crack
                    // found", source "inspector" and timestamp "230415093000".
                    string SPattern = @"(?<content>[^\<]*)<by:(?<source>[^;]*);date:(?<timestamp>[0-9]{12})(;status:[\-0-9]{1,2})?(;overlay:[^\>]*)?>";
                    // If "<by:" is present but no complete tag matches, the builder stays empty
                    // and the result is "".
                    if (Regex.IsMatch(SSource, SPattern))
                    {
                        Regex RGX = new Regex(SPattern, RegexOptions.IgnoreCase);
                        foreach (Match M in RGX.Matches(SSource))
                        {
                            string SContent = M.Result("${content}").Trim();
                            // Because the exclude list is one string, content found anywhere
                            // inside it is skipped. This includes empty content, which every
                            // string contains.
                            if (!FormattedNotesExcludeList.Contains(SContent))
                            {
                                // A tag with an empty author is credited to "appuser".
                                string SSourceValue = M.Result("${source}").Trim(); if (string.IsNullOrEmpty(SSourceValue)) { SSourceValue = "appuser"; }
                                string STimestamp = M.Result("${timestamp}").Trim();
                                if (!string.IsNullOrEmpty(SContent) && !string.IsNullOrEmpty(SSourceValue) && !string.IsNullOrEmpty(STimestamp))
                                {
                                    // The two-digit year is placed in the 2000s, so "230415093000"
                                    // becomes 15 April 2023, 09:30:00. Out-of-range parts such as
                                    // month 13 make the DateTime constructor throw.
                                    DateTime DT = new DateTime(2000 + Convert.ToInt32(STimestamp.Substring(0, 2)), Convert.ToInt32(STimestamp.Substring(2, 2)), Convert.ToInt32(STimestamp.Substring(4, 2)),
                                        Convert.ToInt32(STimestamp.Substring(6, 2)), Convert.ToInt32(STimestamp.Substring(8, 2)), Convert.ToInt32(STimestamp.Substring(10, 2)));
                                    // Entries are joined with "\n", with no leading separator
                                    // before the first entry.
                                    if (SB.Length > 0)
                                        SB.Append("\n");
                                    // The resource format receives the content as {0}, the author
                                    // as {1} and the DateTime as {2}.
                                    string SEntry = String.Format(SFormat, SContent, SSourceValue, DT);
                                    SB.Append(SEntry);
                                }
                            }
                        }
                    }
                    SResult = SB.ToString();
                }
                else
                    SResult = notes;
            return SResult;
        }
        #endregion

        /// <summary>
        /// Comes from the owning ViewPhoto, or "" when there is no owner.
        /// </summary>
        public string ThumbnailCaption
        {
            get
            {
                string SResult = "";
                if (Owner != null)
                    SResult = Owner.ThumbnailCaption;
                return SResult;
            }
        }

        private bool _isCollapsed; // storage for 'IsCollapse'
        /// <summary>
        /// Hidden if collapsed explicitly, if filtered out, or if the containing section is not
        /// expanded. Setting false does not guarantee a false read. Expanding the section raises no
        /// notice here; Invalidate re-raises IsCollapsed.
        /// </summary>
        public bool IsCollapsed
        {
            get
            {
                return (_isCollapsed || !_isFilteredIn || (PhotoLogSection != null && !PhotoLogSection.IsExpanded));
            }
            set
            {
                if (_isCollapsed != value)
                {
                    _isCollapsed = value;
                    NotifyPropertyChanged("IsCollapsed");
                }
            }
        }

        /// <summary>
        /// Also notifies IsCollapsed, because that value depends on this flag.
        /// </summary>
        public bool IsFilteredIn
        {
            get { return _isFilteredIn; }
            set
            {
                if (_isFilteredIn != value)
                {
                    _isFilteredIn = value;
                    NotifyPropertyChanged("IsFilteredIn");
                    NotifyPropertyChanged("IsCollapsed");
                }
            }
        }

        private bool _isImageLoading;
        /// <summary>
        /// Also notifies Code, so bindings on Code re-read when loading starts or ends.
        /// </summary>
        public bool IsImageLoading
        {
            get { return _isImageLoading; }
            set
            {
                if (_isImageLoading != value)
                {
                    _isImageLoading = value;
                    NotifyPropertyChanged("IsImageLoading");
                    NotifyPropertyChanged("Code");
                }
            }
        }

        public string Sequence
        {
            get
            {
                return NumberOfCount;
            }
        }

        /// <summary>
        /// Gives "" when the owner has no captures, one capture or none at all. Otherwise it gives
        /// the 1-based position of this item in the owner's list and the list size, e.g. the third
        /// of five gives "3/5". If this item is not in the list, the position equals the count.
        /// ViewCaptures is enumerated up to three times.
        /// </summary>
        private string NumberOfCount
        {
            get
            {
                string SResult = "";
                if (Owner != null)
                    if (Owner.ViewCaptures != null)
                        if (Owner.ViewCaptures.Count() > 1)
                        {
                            var setCount = Owner.ViewCaptures.Count();

                            int iOrder = 0;
                            foreach (ViewPhotoCapture viewCapture in Owner.ViewCaptures)
                            {
                                iOrder++;
                                if (viewCapture == this)
                                    break;
                            }
                            SResult = string.Format("{0}/{1}", iOrder, setCount);
                        }
                return SResult;
            }
        }

        #endregion
        /// <summary>
        /// These IListViewItem members are fixed or forwarded: Status is always Default, Text is
        /// the thumbnail caption, and Count throws on both get and set.
        /// </summary>
        public ItemStatus Status { get => ItemStatus.Default; set => throw new NotSupportedException(); }
        public string Text { get => ThumbnailCaption; set => throw new NotSupportedException(); }
        public int Count { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    }


}
