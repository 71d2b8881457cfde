// Stand-in for MagicGradients' gradient types: a collection of linear gradients, each with an angle and its stops.
using System.Collections.Generic;
using MagicGradients.Xaml;
using Xamarin.Forms;

namespace MagicGradients
{
    [ContentProperty(nameof(Gradients))]
    public class GradientCollection : BindableObject, IGradientSource
    {
        public IList<LinearGradient> Gradients { get; } = new List<LinearGradient>();
    }

    [ContentProperty(nameof(Stops))]
    public class LinearGradient : BindableObject, IGradientSource
    {
        public static readonly BindableProperty AngleProperty =
            BindableProperty.Create(nameof(Angle), typeof(double), typeof(LinearGradient), 0d);

        /// <summary>In degrees.</summary>
        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        public IList<GradientStop> Stops { get; } = new List<GradientStop>();
    }

    public class GradientStop : BindableObject
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(GradientStop), Color.Default);

        public static readonly BindableProperty OffsetProperty =
            BindableProperty.Create(nameof(Offset), typeof(double), typeof(GradientStop), 0d);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>Where the stop lies along the gradient, from 0 to 1.</summary>
        [TypeConverter(typeof(OffsetTypeConverter))]
        public double Offset
        {
            get => (double)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }
    }
}
