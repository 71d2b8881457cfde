/*
 * Maps a bool to one of two chevron glyphs for expand and collapse text, and exposes one shared
 * Instance for bindings that convert one way only.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.Data;

namespace Dravoto.SelteNor.Lib
{
    public class BoolToStatusTextConverter : IValueConverter
    {
        public static BoolToStatusTextConverter   Instance
        {
            get; private set;
        }

        static BoolToStatusTextConverter()
        {
            Instance = new BoolToStatusTextConverter();
        }

        public object   Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object      text = "";
            string      param = "";

            if (parameter != null) { param = parameter as string; }

            // The value must be a bool; any other value, including null, throws here.
            bool    b = (bool)value;

            // A missing parameter counts as a match, while any other parameter leaves the empty
            // string as the result.
            if (string.IsNullOrEmpty(param) ||
                param == "SectionTile.IsExpanded" ||
                param == "AllSections.IsExpanded")
            {
                text = b ? "⌃" : "⌄";
            }

            return text;
        }
        public object   ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
