// Stand-in for MagicGradients' offset converter: reads a stop offset such as "0.6" in the invariant culture.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MagicGradients.Xaml
{
    public class OffsetTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var offset))
                return offset;
            throw new InvalidOperationException($"Cannot convert \"{value}\" into an offset.");
        }
    }
}
