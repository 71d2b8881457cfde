/*
 * Extends ViewFilter with a photo list, a filtered view of that list, a count and a selection
 * command for the photo log filter UI. FilteredPhotos is recomputed from Photos and DisplayFilter
 * on every read, and Count falls back to it unless a value was set. Each notice is raised at once
 * through the base type and again, posted to the main thread, on this class's own PropertyChanged
 * event. Invalidate, IsSelected, Title, Key and Children hide base members, so calls made through
 * a base-typed reference reach the base versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using Dravoto.SelteNor.Lib;
using Dravoto.Models.Lib;

namespace Dravoto.SelteNor.ViewModels.PhotoLogViewModels
{
    public class ViewPhotoFilter : ViewFilter
    {
        #region .. support ..

        /// <summary>
        /// -1 means "not set". For example, with _count at 3 Count returns 3; with -1 and seven
        /// photos passing the filter it returns 7. Assigning -1 returns to the computed mode.
        /// </summary>
        private int _count = -1;
        public int Count
        {
            get
            {
                int IResult = 0;
                if (_count != -1)
                    IResult = _count;
                else
                    if (FilteredPhotos != null)
                    IResult = FilteredPhotos.Count;
                return IResult;
            }
            set
            {
                if (_count != value)
                {
                    _count = value;
                    NotifyPropertyChanged("Count");
                }
            }
        }

        private bool _isFilteredIn = true;

        private IList<ViewPhoto> _photos = null;
        public IList<ViewPhoto> Photos
        {
            get { return _photos; }
            // Notifies FilteredPhotos but not Photos or Count, so bindings on those are not
            // refreshed by this setter.
            set
            {
                if (_photos != value)
                {
                    _photos = value;
                    NotifyPropertyChanged("FilteredPhotos");
                } //..endif
            }
        }

        /// <summary>
        /// Builds a new list on every read. DisplayFilter is cast to PhotoFilter, so any other
        /// filter type throws InvalidCastException here. Count calls this getter when no count is
        /// set.
        /// </summary>
        public IList<ViewPhoto> FilteredPhotos
        {
            get
            {
                List<ViewPhoto> VPs = new List<ViewPhoto>();
                if (Photos != null)
                    VPs.AddRange(Photos.FilteredIn((PhotoFilter)DisplayFilter));
                return VPs;
            }
        }

        private ICommand _selectCommand;
        public ICommand SelectCommand
        {
            get
            {
                return _selectCommand;
            }
            set
            {
                if (_selectCommand != value)
                {
                    _selectCommand = value;
                    NotifyPropertyChanged("SelectCommand");
                }
            }
        }

        private string _selectCommandParameter;
        public string SelectCommandParameter
        {
            get
            {
                return _selectCommandParameter;
            }
            set
            {
                if (_selectCommandParameter != value)
                {
                    _selectCommandParameter = value;
                    NotifyPropertyChanged("SelectCommandParameter");
                }
            }
        }
        #endregion




        #region .. visual update requests ..

        /// <summary>
        /// Refreshes the base, then the parent list item. As a hiding member it runs only when
        /// called through a ViewPhotoFilter reference.
        /// </summary>
        public new void Invalidate()
        {
            base.Invalidate();

            (Parent as IListViewItem)?.Invalidate();
        }

        #endregion

        #region .. selection highlight state ..

        public new bool IsSelected
        {
            get { return base.IsSelected; }
            set
            {
                if (base.IsSelected != value)
                {
                    base.IsSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public new string Title { get => Text; set => throw new NotSupportedException(); }
        public new string Key { get => Code; set => throw new NotSupportedException(); }

        #endregion

        #region .. ITreeNode related ..

        public ITreeNode Parent { get; set; }

        public new IEnumerable<ITreeNode> Children
        {
            get
            {
                // The cast needs the FilteredItems collection itself to implement
                // IEnumerable<ITreeNode>; otherwise the getter throws InvalidCastException.
                return (IEnumerable<ITreeNode>)FilteredItems;
            }
            set => throw new NotSupportedException();
        } // from list of filtered set

        public bool IsFilteredIn //. from ITreeNode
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

                    NotifyPropertyChanged("IsFilteredIn");
                }
            }
        }
        #endregion



        #region .. refresh ..

        /// <summary>
        /// Hides the base event; these notices are raised on both, so handlers subscribed through
        /// the base type or the interface receive them too.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The base notice fires synchronously, while this class's event is queued to the main
        /// thread, so its handlers run later and see whatever state exists then. Because this
        /// method is private and hides the base one, base-class code still calls only the base
        /// version.
        /// </summary>
        private new void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            base.NotifyPropertyChanged(propertyName);
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            });
        }
        #endregion
    }


}
