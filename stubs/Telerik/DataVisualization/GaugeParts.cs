// Stand-in for the parts of Telerik's radial gauge: the linear axis, the needle indicator and the coloured ranges, each holding its values.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataVisualization.Gauges
{
    public class GaugeLinearAxis : BindableObject
    {
        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double), typeof(GaugeLinearAxis), 0d);

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(GaugeLinearAxis), 0d);

        public static readonly BindableProperty StepProperty =
            BindableProperty.Create(nameof(Step), typeof(double), typeof(GaugeLinearAxis), 0d);

        public static readonly BindableProperty StrokeProperty =
            BindableProperty.Create(nameof(Stroke), typeof(Color), typeof(GaugeLinearAxis), Color.Default);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(GaugeLinearAxis), Color.Default);

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Step
        {
            get => (double)GetValue(StepProperty);
            set => SetValue(StepProperty, value);
        }

        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
    }

    /// <summary>
    /// Only the needle's value is kept here, whereas Telerik's indicator also has properties for
    /// its look, such as its fill.
    /// </summary>
    public class GaugeNeedleIndicator : BindableObject
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(GaugeNeedleIndicator), 0d);

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }

    public class GaugeRange : BindableObject
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(GaugeRange), Color.Default);

        public static readonly BindableProperty FromProperty =
            BindableProperty.Create(nameof(From), typeof(double), typeof(GaugeRange), 0d);

        public static readonly BindableProperty ToProperty =
            BindableProperty.Create(nameof(To), typeof(double), typeof(GaugeRange), 0d);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public double From
        {
            get => (double)GetValue(FromProperty);
            set => SetValue(FromProperty, value);
        }

        public double To
        {
            get => (double)GetValue(ToProperty);
            set => SetValue(ToProperty, value);
        }
    }

    /// <summary>The ranges of a gauge; they take its binding context.</summary>
    [ContentProperty(nameof(Ranges))]
    public class GaugeRangesDefinition : BindableObject
    {
        public GaugeRangesDefinition()
        {
            Ranges.CollectionChanged += Ranges_CollectionChanged;
        }

        /// <summary>
        /// Telerik's definition also has StartThickness and EndThickness for the width of the
        /// bands, and this stub keeps only the ranges.
        /// </summary>
        public ObservableCollection<GaugeRange> Ranges { get; } = new ObservableCollection<GaugeRange>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var range in Ranges)
                SetInheritedBindingContext(range, BindingContext);
        }

        void Ranges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (GaugeRange range in e.NewItems ?? new GaugeRange[0])
                SetInheritedBindingContext(range, BindingContext);
        }
    }
}
