/*
 * A Xamarin.Forms view for job details that exposes three bindable properties: stack orientation
 * (default Vertical), map height (default 170) and page orientation (default Portrait). Each time
 * its binding context changes to a ViewJob whose site has non-zero coordinates, it builds a map
 * centred on that site and places it in mapContainer.
 */
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Dravoto.SelteNor.ViewModels.JobViewModels;

namespace Dravoto.SelteNor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobDetailsView : ContentView
    {
        public static readonly BindableProperty PageLayoutProperty = BindableProperty.Create(nameof(PageLayout), typeof(StackOrientation), typeof(JobDetailsView), StackOrientation.Vertical, BindingMode.OneWay);
        public StackOrientation PageLayout
        {
            get => (StackOrientation)GetValue(PageLayoutProperty);
            // Calls SetValue only when the value differs; bindings write through SetValue directly
            // and do not pass through this check.
            set
            {
                if (PageLayout != value)
                {
                    SetValue(PageLayoutProperty, value);
                }
            }
        }

        public static BindableProperty MapHeightProperty = BindableProperty.Create(nameof(MapHeight),typeof(double), typeof(JobDetailsView), 170d, BindingMode.OneWay);
        public double MapHeight
        {
            get => (double)GetValue(MapHeightProperty);
            set
            {
                if(MapHeight != value)
                {
                    SetValue(MapHeightProperty, value);
                }
            }
        }

        public static readonly BindableProperty PageOrientationProperty = BindableProperty.Create(nameof(PageOrientation), typeof(PageOrientation), typeof(JobDetailsView), PageOrientation.Portrait, BindingMode.OneWay);
        public PageOrientation PageOrientation
        {
            get => (PageOrientation)GetValue(PageOrientationProperty);
            set
            {
                if (PageOrientation != value)
                {
                    SetValue(PageOrientationProperty, value);
                }
            }
        }



        public JobDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new Map is created on every context change; if the new context has no usable site,
        /// mapContainer keeps whatever content it already had.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            ViewJob viewJob = this.BindingContext as ViewJob;

            // A latitude or longitude of exactly 0 counts as no location, so such a site gets no
            // map.
            if(viewJob != null && viewJob.Site != null && viewJob.Site.Longitude!=0 && viewJob.Site.Latitude != 0)
            {
                // The span is 0.01 degrees of latitude and of longitude around the site.
                Xamarin.Forms.Maps.Map map = new Map(new MapSpan(new Position(viewJob.Site.Latitude, viewJob.Site.Longitude), 0.01, 0.01));
                this.mapContainer.Content = map;
            }
        }
    }
}
