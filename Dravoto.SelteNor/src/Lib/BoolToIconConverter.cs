/*
 * Turns a bool binding into one of two embedded icon images, with the converter parameter naming
 * which pair of icons applies. A blank icon is returned whenever the value is not a bool, the
 * parameter is missing or not a string, or the parameter matches neither known name. Only one-way
 * conversion is supported.
 */
using System;
using System.Reflection;
using System.Globalization;

using Xamarin.Forms;

using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.Data;

namespace Dravoto.SelteNor.Lib
{
    public class BoolToIconConverter : IValueConverter
    {
        private class ResourceIds
        {
            public const string BlankIcon                   = "Dravoto.SelteNor.Images.blank.dark.rest.png";
            public const string BrowseCaptureModeIconId     = "Dravoto.SelteNor.Images.captures.png";
            public const string BrowsePhotoModeIconId       = "Dravoto.SelteNor.Images.camera.light.png";
            public const string SectionExpandIconId         = "Dravoto.SelteNor.Images.expand.png";
            public const string SectionCollapseIconId       = "Dravoto.SelteNor.Images.collapse.png";
        }

        public object   Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Default result, replaced only when the value is a bool and the parameter matches a
            // known name; a null assembly lets Xamarin.Forms resolve the resource from the calling
            // assembly.
            ImageSource     img = ImageSource.FromResource(ResourceIds.BlankIcon, (Assembly)null);

            string      param = "";

            if (parameter != null)
            {
                param = parameter as string;
            }

            if (value is bool)
            {
                bool    b = (bool)value;

                if (param == "IsBrowsingCaptures")
                {
                    // For IsBrowsingCaptures, true selects the captures icon and false selects the
                    // camera icon.
                    img = ImageSource.FromResource(b ? ResourceIds.BrowseCaptureModeIconId : ResourceIds.BrowsePhotoModeIconId, (Assembly)null);
                }

                if (param == "SectionTile.IsExpanded")
                {
                    // An expanded section (true) shows the collapse icon and a collapsed one shows
                    // the expand icon, so the icon offers the opposite action.
                    img = ImageSource.FromResource(b ? ResourceIds.SectionCollapseIconId : ResourceIds.SectionExpandIconId, (Assembly)null);
                }
            }


            return img;
        }
        public object   ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
