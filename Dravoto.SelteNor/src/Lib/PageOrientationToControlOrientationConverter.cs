/*
 * A one-way binding converter, shared through the static Instance, that maps landscape page
 * orientation to a horizontal stack and every other orientation to a vertical one.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using Dravoto.SelteNor.ViewModels.Constants;

namespace Dravoto.SelteNor.Lib
{
    public class PageOrientationToControlOrientationConverter : IValueConverter
    {
        public static PageOrientationToControlOrientationConverter Instance { get; private set; }

        static PageOrientationToControlOrientationConverter()
        {
            Instance = new PageOrientationToControlOrientationConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object retVal = StackOrientation.Vertical;

            // Any value that is not a PageOrientation, including null, falls back to Vertical.
            if ((value is PageOrientation) && ((PageOrientation)value == PageOrientation.Landscape))
            {
                retVal = StackOrientation.Horizontal;
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the Convert direction is supported; a binding that writes back gets this
            // exception.
            throw new NotImplementedException();
        }
    }
}
