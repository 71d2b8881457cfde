// Stand-in for Telerik's RadRadialGauge: a plain view that holds its axis, needle indicators and ranges, and hands them its binding context (there is no renderer to draw it).
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataVisualization.Gauges
{
    /// <summary>
    /// Telerik's gauge also has StartAngle and SweepAngle to set its arc, and this stub leaves them
    /// out.
    /// </summary>
    public class RadRadialGauge : View
    {
        public static readonly BindableProperty AxisProperty =
            BindableProperty.Create(nameof(Axis), typeof(GaugeLinearAxis), typeof(RadRadialGauge), null, propertyChanged: OnPartChanged);

        public static readonly BindableProperty RangesProperty =
            BindableProperty.Create(nameof(Ranges), typeof(GaugeRangesDefinition), typeof(RadRadialGauge), null, propertyChanged: OnPartChanged);

        public RadRadialGauge()
        {
            Indicators.CollectionChanged += Indicators_CollectionChanged;
        }

        public GaugeLinearAxis Axis
        {
            get => (GaugeLinearAxis)GetValue(AxisProperty);
            set => SetValue(AxisProperty, value);
        }

        public ObservableCollection<GaugeNeedleIndicator> Indicators { get; } = new ObservableCollection<GaugeNeedleIndicator>();

        public GaugeRangesDefinition Ranges
        {
            get => (GaugeRangesDefinition)GetValue(RangesProperty);
            set => SetValue(RangesProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Inherit(Axis);
            Inherit(Ranges);
            foreach (var indicator in Indicators)
                Inherit(indicator);
        }

        static void OnPartChanged(BindableObject gauge, object oldPart, object newPart) =>
            ((RadRadialGauge)gauge).Inherit((BindableObject)newPart);

        void Indicators_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (BindableObject indicator in e.NewItems ?? new BindableObject[0])
                Inherit(indicator);
        }

        void Inherit(BindableObject part)
        {
            if (part != null)
                SetInheritedBindingContext(part, BindingContext);
        }
    }
}
