/*
 * A binding converter that counts the photos in a view-model object after applying the PhotoFilter
 * passed as the binding parameter, with All as the default. It accepts a photo log, one section, a
 * list of sections, a photo set, a list of sets or a list of photos; for lists it sums the counts
 * of the members. Any other value, including null, yields -1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.Lib
{
    public class PhotoListToCountConverter : IValueConverter
    {
        public static PhotoListToCountConverter Instance { get; private set; }

        static PhotoListToCountConverter()
        {
            Instance = new PhotoListToCountConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int res = -1;

			PhotoFilter currentFilter = PhotoFilter.All;
			// A parameter that is not a PhotoFilter, such as a plain string from XAML, is ignored
			// and All is used.
			if ((parameter != null) && (parameter is PhotoFilter))
			{
				currentFilter = (PhotoFilter)parameter;
			}

			// These checks are separate ifs, so a value that matches several types gets its result
			// from the last check it matches.
			if (value is ViewPhotoLog)
			{
				ViewPhotoLog log = (ViewPhotoLog)value;
				res = log.AllPhotos.FilteredIn(currentFilter).Count;
			}

			if (value is ViewPhotoLogSection)
			{
				ViewPhotoLogSection section = (ViewPhotoLogSection)value;
				res = section.AllPhotos.FilteredIn(currentFilter).Count;
			}

			if (value is IList<ViewPhotoLogSection>)
			{
				IList<ViewPhotoLogSection> sectionList = (IList<ViewPhotoLogSection>)value;
				int photoCount = 0;
				// For example, two sections with 3 and 4 photos passing the filter give 7; an
				// empty list gives 0, not -1.
				foreach (ViewPhotoLogSection section in sectionList)
				{
					photoCount += section.AllPhotos.FilteredIn(currentFilter).Count;
				}
				res = photoCount;
			}

			if (value is ViewPhotoSet)
			{
				ViewPhotoSet set = (ViewPhotoSet)value;
				res = set.ViewPhotos.FilteredIn(currentFilter).Count;
			}
            
			if (value is IList<ViewPhotoSet>)
			{
				IList<ViewPhotoSet> setList = (IList<ViewPhotoSet>)value;
				int photoCount = 0;
				foreach (ViewPhotoSet set in setList)
				{
					photoCount += set.ViewPhotos.FilteredIn(currentFilter).Count;
				}
				res = photoCount;
			}

			if (value is IList<ViewPhoto>)
			{
				res = ((IList<ViewPhoto>)value).FilteredIn(currentFilter).Count;
			}

			return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
