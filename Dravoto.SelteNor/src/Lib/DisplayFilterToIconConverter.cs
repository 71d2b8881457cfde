/*
 * Turns a CaptureFilter or PhotoFilter value into an image for a binding, loading the picture
 * through ImageSource.FromResource from the embedded resource names held in the nested ResourceId
 * class. Convert starts from the blank icon and replaces it only when the value is one of the two
 * filter enums with a listed member, so null, other types and unlisted members all show the blank
 * image. Conversion is one-way, because ConvertBack throws.
 */
using System;
using System.Globalization;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    public class DisplayFilterToIconConverter : IValueConverter
    {
        /// <summary>
        /// Resource names as passed to ImageSource.FromResource; each must equal the embedded
        /// resource's full name, including the namespace prefix and dotted folder path.
        /// IsCompleteIcon and NewIcon name the same file.
        /// </summary>
        private class ResourceId
        {
            public const string BlankIcon = "Dravoto.SelteNor.Images.blank.dark.rest.png";
            public const string IsSeriesIcon = "Dravoto.SelteNor.Images.series.dark.rest.png";
            public const string IsCompleteIcon = "Dravoto.SelteNor.Images.new.png";
            public const string HasBarcodeIcon = "Dravoto.SelteNor.Images.barcode.dark.rest.png";
            public const string AcceptIcon = "Dravoto.SelteNor.Images.accept.png";
            public const string YellowFlagIcon = "Dravoto.SelteNor.Images.yellowflag.png";
            public const string RejectIcon = "Dravoto.SelteNor.Images.reject.png";
            public const string PriorityIcon = "Dravoto.SelteNor.Images.priority.png";
            public const string AttentionIcon = "Dravoto.SelteNor.Images.attention.png";
            public const string NewIcon = "Dravoto.SelteNor.Images.new.png";
            public const string CameraInverseTile = "Dravoto.SelteNor.Images.CameraNormalInverse.png";
            public const string CameraNormalTile = "Dravoto.SelteNor.Images.CameraNormal.png";
            public const string HasSubitems = "Dravoto.SelteNor.Images.righttriangle.png";
            public const string WaitingIcon = "Dravoto.SelteNor.Images.waiting.png";
            public const string NoFilterIcon = "Dravoto.SelteNor.Images.bancircle.dark.rest.png";
            public const string HasCapturesIcon = "Dravoto.SelteNor.Images.picture.png";
        }

        /// <summary>
        /// Returns an ImageSource rather than a path, so the binding target should be an image
        /// source property. Shared meanings reuse one file: Approved and Accepted both give the
        /// accept icon, and CaptureFilter.New and PhotoFilter.IsComplete both give the new icon.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sourceImage = ImageSource.FromResource(ResourceId.BlankIcon);

            // The two type checks are separate ifs, but a boxed value has only one type, so at
            // most one switch runs.
            if (value is CaptureFilter)
            {
                switch ((CaptureFilter) value)
                {
                    case CaptureFilter.Approved:
                        sourceImage = ImageSource.FromResource(ResourceId.AcceptIcon);
                        break;
                    case CaptureFilter.Flagged:
                        sourceImage = ImageSource.FromResource(ResourceId.YellowFlagIcon);
                        break;
                    case CaptureFilter.Rejected:
                        sourceImage = ImageSource.FromResource(ResourceId.RejectIcon);
                        break;
                    case CaptureFilter.New:
                        sourceImage = ImageSource.FromResource(ResourceId.NewIcon);
                        break;
                    // Reached by enum values with no case, such as a number cast to CaptureFilter.
                    default:
                        sourceImage = ImageSource.FromResource(ResourceId.BlankIcon);
                        break;
                }
            }

            if (value is PhotoFilter)
            {
                switch ((PhotoFilter) value)
                {
                    case PhotoFilter.Accepted:
                        sourceImage = ImageSource.FromResource(ResourceId.AcceptIcon);
                        break;
                    case PhotoFilter.Flagged:
                        sourceImage = ImageSource.FromResource(ResourceId.YellowFlagIcon);
                        break;
                    case PhotoFilter.Rejected:
                        sourceImage = ImageSource.FromResource(ResourceId.RejectIcon);
                        break;
                    case PhotoFilter.IsComplete:
                        sourceImage = ImageSource.FromResource(ResourceId.NewIcon);
                        break;
                    case PhotoFilter.IsPriority:
                        sourceImage = ImageSource.FromResource(ResourceId.PriorityIcon);
                        break;
                    case PhotoFilter.Attention:
                        sourceImage = ImageSource.FromResource(ResourceId.AttentionIcon);
                        break;
                    case PhotoFilter.NotComplete:
                        sourceImage = ImageSource.FromResource(ResourceId.WaitingIcon);
                        break;
                    case PhotoFilter.HasCaptures:
                        sourceImage = ImageSource.FromResource(ResourceId.HasCapturesIcon);
                        break;
                    // All means no filtering, so it gets the NoFilterIcon resource rather than the
                    // blank one.
                    case PhotoFilter.All:
                        sourceImage = ImageSource.FromResource(ResourceId.NoFilterIcon);
                        break;
                    default:
                        sourceImage = ImageSource.FromResource(ResourceId.BlankIcon);
                        break;
                }
            }

            return sourceImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throwing NotSupportedException limits the converter to bindings that never push a
            // value back to the source.
            throw new NotSupportedException();
        }
    }
}
