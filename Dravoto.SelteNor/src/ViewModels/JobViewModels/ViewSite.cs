/*
 * Wraps a site for display, exposing its address view model, its coordinates and a multi-line
 * address string.
 */
using Dravoto.Models.JobModels;

namespace Dravoto.SelteNor.ViewModels.JobViewModels
{
    public class ViewSite : NamedEntityViewModel
    {
        ViewAddress _viewAddress;
        public ViewAddress Address { get { return _viewAddress; } private set { if (SetProperty(ref _viewAddress, value)) NotifyPropertyChanged(nameof(FormattedAddress)); } }
        public double Latitude
        {
            // .Value needs both Address and its coordinate to be present; reading this or
            // Longitude without them throws.
            get { return Address.Latitude.Value; }
        }
        public double Longitude
        {
            get { return Address.Longitude.Value; }
        }
        public string FormattedAddress
        {
            get
            {
                // Example: Street1 "1 Main", empty Street2 and country, City "Springfield", State
                // "IL", Zip "62701" gives "1 Main\nSpringfield, IL 62701\n", with every line
                // ending in a newline.
                string addr = "";
                addr += Address.Street1 + "\n";
                addr += string.IsNullOrEmpty(Address.Street2) ? "" : Address.Street2 + "\n";
                addr += Address.City + ", " + Address.State + " " + Address.Zip + "\n";
                addr += string.IsNullOrEmpty(Address.CountryName) ? "" : Address.CountryName + "\n";
                return addr;
            }
        }
        public ViewSite(Site site) : base(site)
        {
            if (site.Address != null) Address = new ViewAddress(site.Address);
        }
    }
}
