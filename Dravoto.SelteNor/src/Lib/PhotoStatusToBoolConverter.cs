/*
 * A binding converter that decides whether a status icon is shown. It returns true when a
 * PhotoStatus carries Selected, IsFlagged or IsRejected, provided the parameter is empty or
 * "IconIsVisible". Any other parameter, or a value that is not a PhotoStatus, gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using Dravoto.Models.PhotoLogModels;

namespace Dravoto.SelteNor.Lib
{
    public class PhotoStatusToBoolConverter : IValueConverter
    {
        private class ResourceId
        {
        }

        public static PhotoStatusToBoolConverter Instance { get; private set; }

        static PhotoStatusToBoolConverter()
        {
			Instance = new PhotoStatusToBoolConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			bool retVal = false;

			string realizedPosition = "";
			if (parameter != null)
			{
				// The as-cast turns a non-string parameter into null, which then counts as empty
				// and takes the default check.
				realizedPosition = parameter as string;
			}

            if (value is PhotoStatus)
            {
                PhotoStatus curValue = (PhotoStatus)value;

                if (string.IsNullOrEmpty(realizedPosition) || (realizedPosition == "IconIsVisible"))                
                {
                    // Any one of the three flags is enough to make the icon visible.
                    retVal = (curValue.HasFlag(PhotoStatus.Selected) ||
                              curValue.HasFlag(PhotoStatus.IsFlagged) ||
                              curValue.HasFlag(PhotoStatus.IsRejected));
                }
            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
