/*
 * Binding converter that turns an integer rotation in degrees into either a rotation angle or a
 * scale factor, and the converter parameter picks which one. Scale factors for quarter turns
 * depend on whether the screen itself is turned 90 or 270 degrees, and App.ScreenRotation is read
 * again on every call. The conversion is one-way only.
 */
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    public class RotationToLocalTransformConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True when the display itself is turned a quarter; it selects 3/4 instead of 4/3 for
            // the rotated view and image scales below.
            bool flip = ((App.ScreenRotation == DisplayRotation.Rotation270) ||
                                (App.ScreenRotation == DisplayRotation.Rotation90));

            // A boxed int 0 is the result for an unknown parameter or for a rotation other than 0,
            // 90, 180 or 270, so those cases yield an int rather than a double.
            var result = (object)0;
            // The bound value must be a boxed int; any other type, or null, throws here.
            var rot = (int)value;
            var param = parameter as string;
            switch (param)
            {
                case "Rotation":
                // Angles pass through unchanged as doubles, e.g. 270 becomes 270.0.
                case "ImageRotation":
                    switch (rot)
                    {
                        case 0:
                        case 90:
                        case 180:
                        case 270:
                            result = (double)rot;
                            break;
                    }
                    break;

                case "ScaleX":
                    switch (rot)
                    {
                        case 0:
                        case 180:
                            result = 1.0;
                            break;
                        case 90:
                        case 270:
                            // For a quarter turn the scale is 4/3 (about 1.333) with the screen
                            // upright and 3/4 (0.75) with the screen turned; e.g. rot 90 with
                            // ScreenRotation Rotation0 gives 1.333, and with Rotation90 it gives
                            // 0.75.
                            result = flip ? 3.0 / 4 : 4.0 / 3;
                            break;
                    }
                    break;
                case "ImageScaleX":
                    switch (rot)
                    {
                        case 0:
                        case 180:
                            result = 1.0;
                            break;
                        case 90:
                        case 270:
                            result = flip ? 3.0 / 4 : 4.0 / 3;
                            break;
                    }
                    break;

                // Tiles keep scale 1.0 for every handled rotation, unlike the view and image
                // scales.
                case "TileScaleX":
                    switch (rot)
                    {
                        case 0:
                        case 180:
                            result = 1.0;
                            break;
                        case 90:
                        case 270:
                            result = 1.0;
                            break;
                    }
                    break;

                // The Y scales use the same factors as X, so a rotated view is scaled evenly in
                // both directions.
                case "ScaleY":
                    switch (rot)
                    {
                        case 0:
                        case 180:
                            result = 1.0;
                            break;
                        case 90:
                        case 270:
                            result = flip ? 3.0 / 4 : 4.0 / 3;
                            break;
                    }
                    break;

                case "ImageScaleY":
                    switch (rot)
                    {
                        case 0:
                        case 180:
                            result = 1.0;
                            break;
                        case 90:
                        case 270:
                            result = flip ? 3.0 / 4 : 4.0 / 3;
                            break;
                    }
                    break;

                case "TileScaleY":
                    switch (rot)
                    {
                        case 0:
                        case 180:
                            result = 1.0;
                            break;
                        case 90:
                        case 270:
                            result = 1.0;
                            break;
                    }
                    break;

                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// Only Convert is supported, so a binding that writes back to the source throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
