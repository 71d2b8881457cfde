/*
 * Turns a status value into an ImageSource loaded from an embedded resource, choosing the image by
 * the value's type: PhotoStatus, ItemStatus, PhotoCaptureStatus or CaptureFilter. For PhotoStatus,
 * the string binding parameter picks the mode: an empty parameter gives the status icon and
 * "PhotoTile" gives the camera tile image. Every path starts from the blank icon and keeps it when
 * nothing more specific applies, including null, other types and unknown parameters.
 */
using System;
using System.Reflection;
using System.Globalization;
using Xamarin.Forms;

using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.Lib
{
    public class PhotoStatusToIconConverter : IValueConverter
    {
        /// <summary>
        /// Embedded resource names passed to ImageSource.FromResource; IsCompleteIcon and NewIcon
        /// hold the same name.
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
            public const string NewIcon = "Dravoto.SelteNor.Images.new.png";
            public const string CameraInverseTile = "Dravoto.SelteNor.Images.CameraNormalInverse.png";
            public const string CameraNormalTile = "Dravoto.SelteNor.Images.CameraNormal.png";
            public const string HasSubitems = "Dravoto.SelteNor.Images.righttriangle.png";
            public const string WaitingIcon = "Dravoto.SelteNor.Images.waiting.png";
        }

        public static PhotoStatusToIconConverter Instance { get; private set; }

        static PhotoStatusToIconConverter()
        {
			Instance = new PhotoStatusToIconConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// The cast picks the Assembly overload of FromResource, since a bare null would also
			// fit the Type overload.
			object retVal = ImageSource.FromResource(ResourceId.BlankIcon, (Assembly)null);

            string realizedPosition = "";
            if (parameter != null) 
            {
                // A non-string parameter becomes null here and so selects the status-icon mode.
                realizedPosition = parameter as string;
            }

			if (value is PhotoStatus)
			{
                PhotoStatus curValue = (PhotoStatus)value;

                if (string.IsNullOrEmpty(realizedPosition))
                {
                    // Selected is checked before any other flag: approved shows the accept icon,
                    // and anything else shows the new icon.
                    if (curValue.HasFlag(PhotoStatus.Selected))
                    {
                        if (curValue.HasFlag(PhotoStatus.IsApproved))
                        {
                            retVal = ImageSource.FromResource(ResourceId.AcceptIcon, (Assembly)null);
                        }
                        else
                        {
                            retVal = ImageSource.FromResource(ResourceId.NewIcon, (Assembly)null);
                        }
                    }
                    else
                    {
                        // Unselected starts from the waiting icon. The else-if chain then takes
                        // the first match in this order: flagged, rejected, series, priority,
                        // barcode, error-locked. For example, IsFlagged|IsPriority shows the
                        // yellow flag.
                        retVal = ImageSource.FromResource(ResourceId.WaitingIcon, (Assembly)null);
                        if (curValue.HasFlag(PhotoStatus.IsFlagged))
                        {
                            retVal = ImageSource.FromResource(ResourceId.YellowFlagIcon, (Assembly)null);
                        }
                        else if (curValue.HasFlag(PhotoStatus.IsRejected))
                        {
                            retVal = ImageSource.FromResource(ResourceId.RejectIcon, (Assembly)null);
                        }
                        else if (curValue.HasFlag(PhotoStatus.IsSeries))
                        {
                            // Within a series, priority shows only when the photo is not
                            // error-locked; IsSeries|IsPriority|IsErrorLocked gives the series
                            // icon.
                            if (curValue.HasFlag(PhotoStatus.IsPriority) && !curValue.HasFlag(PhotoStatus.IsErrorLocked))
                            {
                                retVal = ImageSource.FromResource(ResourceId.PriorityIcon, (Assembly)null);
                            }
                            else
                            {
                                retVal = ImageSource.FromResource(ResourceId.IsSeriesIcon, (Assembly)null);
                            }
                        }
                        else if (curValue.HasFlag(PhotoStatus.IsPriority))
                        {
                            retVal = ImageSource.FromResource(ResourceId.PriorityIcon, (Assembly)null);
                        }
                        else if (curValue.HasFlag(PhotoStatus.HasBarcode))
                        {
                            retVal = ImageSource.FromResource(ResourceId.HasBarcodeIcon, (Assembly)null);
                        }
                        else if (curValue.HasFlag(PhotoStatus.IsErrorLocked))
                        {
                            // Reached only when error-locked is set and none of the earlier flags
                            // are.
                            retVal = ImageSource.FromResource(ResourceId.HasSubitems, (Assembly)null);
                        }
                    }
                }
                else if (realizedPosition == "PhotoTile")
                {
                    // Selected gives the inverse camera tile, otherwise the normal one.
                    if (curValue.HasFlag(PhotoStatus.Selected))
                    {
                        retVal = ImageSource.FromResource(ResourceId.CameraInverseTile, (Assembly)null);
                    }
                    else
                    {
                        retVal = ImageSource.FromResource(ResourceId.CameraNormalTile, (Assembly)null);
                    }
                }
			}
			else if (value is ItemStatus)
			{
				// Only Info changes the image; every other ItemStatus keeps the blank icon.
				if ((ItemStatus)value == ItemStatus.Info)
				{
					retVal = ImageSource.FromResource(ResourceId.NewIcon, (Assembly)null);
				}
			}
			else if (value is PhotoCaptureStatus)
			{
				switch ((PhotoCaptureStatus)value)
				{
					case PhotoCaptureStatus.Approved:
	                    retVal = ImageSource.FromResource(ResourceId.AcceptIcon, (Assembly)null);
						break;

					case PhotoCaptureStatus.Flagged:
						retVal = ImageSource.FromResource(ResourceId.YellowFlagIcon, (Assembly)null);
						break;

					case PhotoCaptureStatus.Rejected:
						retVal = ImageSource.FromResource(ResourceId.RejectIcon, (Assembly)null);
						break;

					// Any PhotoCaptureStatus other than the three named above shows the new icon.
					default:
						retVal = ImageSource.FromResource(ResourceId.NewIcon, (Assembly)null);
						break;
				}
			}
			else if (value is CaptureFilter)
			{
				switch ((CaptureFilter)value)
				{
					case ViewModels.PhotoLogViewModels.CaptureFilter.Approved:
	                    retVal = ImageSource.FromResource(ResourceId.AcceptIcon, (Assembly)null);
						break;

					case ViewModels.PhotoLogViewModels.CaptureFilter.Flagged:
						retVal = ImageSource.FromResource(ResourceId.YellowFlagIcon, (Assembly)null);
						break;

					case ViewModels.PhotoLogViewModels.CaptureFilter.Rejected:
						retVal = ImageSource.FromResource(ResourceId.RejectIcon, (Assembly)null);
						break;

					case ViewModels.PhotoLogViewModels.CaptureFilter.New:
	                    retVal = ImageSource.FromResource(ResourceId.NewIcon, (Assembly)null);
						break;

					// The combined New|Approved filter, like any other combination or value, falls
					// back to the blank icon.
					case ViewModels.PhotoLogViewModels.CaptureFilter.New | ViewModels.PhotoLogViewModels.CaptureFilter.Approved:
					default:
						retVal = ImageSource.FromResource(ResourceId.BlankIcon, (Assembly)null);
						break;
				}
			}

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; writing back through the binding throws.
            throw new NotImplementedException();
        }
    }
}
