/*
 * Wraps an address model as a bindable view model. Each property reads straight from the wrapped
 * model. On write, it stores the new value into that same model and raises a change notice.
 * Setters compare first, so assigning the value already held raises nothing, and a binding that
 * pushes back an unchanged value causes no extra notice.
 */
using Dravoto.Models.JobModels;

namespace Dravoto.SelteNor.ViewModels.JobViewModels
{
    public class ViewAddress : EntityViewModel
    {
        /// <summary>
        /// Set once in the constructor from the same object handed to the base constructor; no
        /// member here reassigns it.
        /// </summary>
        private Address _address;

        public ViewAddress(Address address) : base(address)
        {
            _address = address;
        }

        public string Name
        {
            get { return _address.Name; }
            set
            {
                // String != compares by value, so the same text in a different string instance
                // counts as unchanged and raises no notice.
                if (_address.Name != value)
                {
                    _address.Name = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Street1
        {
            get { return _address.Street1; }
            set
            {
                if (_address.Street1 != value)
                {
                    _address.Street1 = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string Street2
        {
            get { return _address.Street2; }
            set
            {
                if (_address.Street2 != value)
                {
                    _address.Street2 = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string City
        {
            get { return _address.City; }
            set
            {
                if (_address.City != value)
                {
                    _address.City = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string State
        {
            get { return _address.State; }
            set
            {
                if (_address.State != value)
                {
                    _address.State = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string Zip
        {
            get { return _address.Zip; }
            set
            {
                if (_address.Zip != value)
                {
                    _address.Zip = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public double? Longitude
        {
            get { return _address.Longitude; }
            set
            {
                // This is a lifted comparison on double?. A null against a number counts as a
                // change, and two nulls count as equal, so clearing an already empty coordinate is
                // silent.
                if (_address.Longitude != value)
                {
                    _address.Longitude = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public double? Latitude
        {
            get { return _address.Latitude; }
            set
            {
                if (_address.Latitude != value)
                {
                    _address.Latitude = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Stored exactly as given, with no case or length check on the code.
        /// </summary>
        public string IsoCountryCode
        {
            get { return _address.IsoCountryCode; }
            set
            {
                if (_address.IsoCountryCode != value)
                {
                    _address.IsoCountryCode = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Kept separately from IsoCountryCode, so setting one does not update the other.
        /// </summary>
        public string CountryName
        {
            get { return _address.CountryName; }
            set
            {
                if (_address.CountryName != value)
                {
                    _address.CountryName = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
