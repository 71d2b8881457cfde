/*
 * Maps a FlashState value to the embedded image for its flash icon, for use in Xamarin.Forms
 * bindings. Each call builds a new ImageSource from the assembly's embedded resources, and
 * conversion runs one way only.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    public class FlashStateToIconConverter : IValueConverter
    {
        private class ResourceIds
        {
            public const string BlankIcon = "Dravoto.SelteNor.Images.blank.dark.rest.png";
            public const string FlashAutoIconId = "Dravoto.SelteNor.Images.flash.auto.rest.png";
            public const string FlashOnIconId = "Dravoto.SelteNor.Images.flash.on.rest.png";
            public const string FlashOffIconId = "Dravoto.SelteNor.Images.flash.off.rest.png";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Start from the blank icon so that a null, a value that is not a FlashState, or an
            // enum value with no case below still yields an image rather than null.
            ImageSource icon = ImageSource.FromResource(ResourceIds.BlankIcon);
            if (value is FlashState)
            {
                FlashState flash = (FlashState)value;
                switch (flash)
                {
                    case FlashState.Auto:
                        icon = ImageSource.FromResource(ResourceIds.FlashAutoIconId);
                        break;

                    case FlashState.Off:
                        icon = ImageSource.FromResource(ResourceIds.FlashOffIconId);
                        break;

                    case FlashState.On:
                        icon = ImageSource.FromResource(ResourceIds.FlashOnIconId);
                        break;
                }
            }
            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back from an icon to a flash state has no conversion, so a two-way binding
            // that calls this gets an exception.
            throw new NotImplementedException();
        }
    }
}
