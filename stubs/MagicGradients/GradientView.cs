// Stand-in for MagicGradients' GradientView: a plain view that holds its gradient source (there is no renderer to draw it).
using Xamarin.Forms;

namespace MagicGradients
{
    /// <summary>What a GradientView shows: one gradient or a collection of them.</summary>
    public interface IGradientSource
    {
    }

    public class GradientView : View
    {
        public static readonly BindableProperty GradientSourceProperty =
            BindableProperty.Create(nameof(GradientSource), typeof(IGradientSource), typeof(GradientView));

        public IGradientSource GradientSource
        {
            get => (IGradientSource)GetValue(GradientSourceProperty);
            set => SetValue(GradientSourceProperty, value);
        }
    }
}
