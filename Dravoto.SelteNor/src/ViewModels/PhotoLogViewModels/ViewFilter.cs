/*
 * Groups a set of photo-log list items under one filter node and rolls their state up into a
 * single summary for a list or tree view. Assigning FilteredItems makes this node the Parent of
 * each child tree node, so a child's Invalidate climbs to this node's Invalidate. That call
 * re-raises this node's own notifications and passes the refresh on to its own Parent. Status and
 * PhotoStatus are computed afresh from FilteredItems on every read, as is Count unless a fixed
 * value has been assigned. Change notifications are posted to the UI thread rather than raised
 * inline.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using System.Windows.Input;
using Dravoto.Models.PhotoLogModels;
using Dravoto.Models.Lib;
using Dravoto.SelteNor.Lib;

namespace Dravoto.SelteNor.ViewModels.PhotoLogViewModels
{
	public class ViewFilter : INotifyPropertyChanged, ITreeNode, IListViewItem, IPhotoLogElement
	{
        IEnumerable<IListViewItem> _filteredItems = null;
        public IEnumerable<IListViewItem> FilteredItems
        {
            get { return _filteredItems; }
            set
            {
                if (_filteredItems != value)
                {
                    _filteredItems = value;
                    // Makes this filter the Parent of each child that is a tree node, so
                    // Invalidate calls from below reach it; assigning the list raises no
                    // PropertyChanged.
                    foreach (IListViewItem item in _filteredItems)
                    {
                        if (item is ITreeNode node)
                        {
                            node.Parent = this;
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Typed as object so any filter value can be stored; it starts at PhotoFilter.All.
        /// </summary>
        protected object _displayFilter = PhotoFilter.All;
        public object DisplayFilter
        {
            get { return _displayFilter; }
            set {
                if (_displayFilter != value) {
                    _displayFilter = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Code { get; set; } = null;

        /// <summary>
        /// Rolls the child statuses into one value. Success only replaces Info, Warning replaces
        /// whatever came before, and the first Danger ends the scan. Example: Success, Warning,
        /// Success gives Warning, and Warning then Success also stays Warning. An empty list gives
        /// Info, and Default or Info children change nothing.
        /// </summary>
        public ItemStatus Status
        {
            get
            {
                ItemStatus status = ItemStatus.Info;
                bool found = false;

                foreach (IListViewItem item in FilteredItems)
                {
                    switch (item.Status)
                    {
                        case ItemStatus.Success:
                            if (status == ItemStatus.Info)
                            {
                                status = item.Status;
                            }
                            break;
                        case ItemStatus.Warning:
                            {
                                status = item.Status;
                            }
                            break;
                        case ItemStatus.Danger:
                            {
                                status = item.Status;
                                found = true;
                            }
                            break;
                    }

                    if (found)
                    {
                        break;
                    }
                }

                return status;
            }
        }
        
        PhotoStatus _cachedPhotoStatus = PhotoStatus.Unknown;
        public PhotoStatus PhotoStatus
        {
            get
            {
                // Starts with the flags every child must share and clears each one at the first
                // child that lacks it. InReview, ReviewRejected and IsPriority are added if any
                // child has them. With no children the result is IsComplete, ReviewAccepted and
                // IsThumbnail, and IsThumbnail is never cleared.
                PhotoStatus status = PhotoStatus.IsComplete | PhotoStatus.ReviewAccepted | PhotoStatus.IsThumbnail;

                foreach (IListViewItem item in FilteredItems)
                {
                    PhotoStatus itemStatus = PhotoStatus.None;

                    // Only photo sets and sections contribute flags; any other child counts as
                    // None and so clears IsComplete and ReviewAccepted.
                    if (item is ViewPhotoSet)
                    {
                        itemStatus = (item as ViewPhotoSet).PhotoStatus;
                    }
                    else if (item is ViewPhotoLogSection)
                    {
                        itemStatus = (item as ViewPhotoLogSection).PhotoStatus;
                    }

                    if (!itemStatus.HasFlag(PhotoStatus.IsComplete))
                    {
                        status &= ~PhotoStatus.IsComplete;
                    }

                    if (!itemStatus.HasFlag(PhotoStatus.ReviewAccepted))
                    {
                        status &= ~PhotoStatus.ReviewAccepted;
                    }

                    if (itemStatus.HasFlag(PhotoStatus.InReview))
                    {
                        status |= PhotoStatus.InReview;
                    }

                    if (itemStatus.HasFlag(PhotoStatus.ReviewRejected))
                    {
                        status |= PhotoStatus.ReviewRejected;
                    }

                    if (itemStatus.HasFlag(PhotoStatus.IsPriority))
                    {
                        status |= PhotoStatus.IsPriority;
                    }
                }

                // Leaves one review state. Complete and accepted drops InReview and
                // ReviewRejected, and complete while in review drops ReviewRejected. When not
                // complete, InReview wins over the other two, otherwise ReviewRejected drops
                // InReview and ReviewAccepted. Example: children with Complete|ReviewAccepted and
                // Complete|InReview roll up to IsComplete|IsThumbnail|InReview.
                if (status.HasFlag(PhotoStatus.IsComplete))
                {
                    if (status.HasFlag(PhotoStatus.ReviewAccepted))
                    {
                        status &= ~PhotoStatus.InReview;
                        status &= ~PhotoStatus.ReviewRejected;
                    }
                    else if (status.HasFlag(PhotoStatus.InReview))
                    {
                        status &= ~PhotoStatus.ReviewRejected;
                    }
                }
                else if (status.HasFlag(PhotoStatus.InReview))
                {
                    status &= ~PhotoStatus.ReviewRejected;
                    status &= ~PhotoStatus.ReviewAccepted;
                }
                else if (status.HasFlag(PhotoStatus.ReviewRejected))
                {
                    status &= ~PhotoStatus.InReview;
                    status &= ~PhotoStatus.ReviewAccepted;
                }

                // The cache is seeded only on the first read; after that only the private setter,
                // driven by Invalidate, changes it.
                if (_cachedPhotoStatus == PhotoStatus.Unknown)
                {
                    _cachedPhotoStatus = status;
                }

                return status;
            }
            // Compares with the cached flags so PhotoStatus is notified only when a recomputed
            // value differs.
            private set
            {
                if (_cachedPhotoStatus != value)
                {
                    _cachedPhotoStatus = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Text { get; set; } = null;

        /// <summary>
        /// A value of -1 means unset, and Count then sums the children's Count on each read; for
        /// example, children with 3 and 2 give 5. Any other assigned value, including 0, is
        /// returned as is until -1 is assigned again.
        /// </summary>
        int _count = -1;
        public int Count
        {
            get
            {
                if (_count != -1)
                {
                    return _count;
                }

                int count = 0;

                foreach (IListViewItem item in FilteredItems)
                {
                    count += item.Count;
                }

                return count;
            }
            set
            {
                if (_count != value)
                {
                    _count = value;
                    NotifyPropertyChanged();
                }
            }
        }

        ICommand _command = null;
        public ICommand Command
        {
            get { return _command; }
            set
            {
                if (_command != value)
                {
                    _command = value;
                    NotifyPropertyChanged();
                }
            }
        }

        string _commandParameter = null;
        public string CommandParameter
        {
            get { return _commandParameter; }
            set
            {
                if (_commandParameter != value)
                {
                    _commandParameter = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public void Invalidate()
        {
            // Raises the summary properties so bound views re-read them; the computed getters
            // rebuild their values from the children on that read.
            NotifyPropertyChanged("Text");
            NotifyPropertyChanged("Status");
            NotifyPropertyChanged("Count");
            NotifyPropertyChanged("IsSelected");

            // Reading the getter recomputes the flags, and writing them through the private setter
            // notifies only if they differ from the cache. The call then passes to Parent when it
            // is a list item, so the refresh climbs the tree.
            PhotoStatus = PhotoStatus;

            (Parent as IListViewItem)?.Invalidate();
        }
        /// <summary>
        /// A filter wraps no entity, so Item throws on both get and set.
        /// </summary>
        public object Item
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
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

		//method Implements INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Posts the event to the UI thread with Device.BeginInvokeOnMainThread, so handlers run
		/// after the setter returns; CallerMemberName supplies the calling property's name.
		/// </summary>
		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
            Device.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }
        //endmethod

        public string Title { get => Text; set => throw new NotSupportedException(); }
        /// <summary>
        /// Key and Title are read-only views of Code and Text, and assigning either one throws.
        /// </summary>
        public string Key { get => Code; set => throw new NotSupportedException(); }
        public ITreeNode Parent { get; set; }

        public IEnumerable<ITreeNode> Children
        {
            // Exposes the same sequence as FilteredItems, seen as tree nodes.
            get => (IEnumerable<ITreeNode>)FilteredItems;
            set => throw new NotSupportedException();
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
    }
}
