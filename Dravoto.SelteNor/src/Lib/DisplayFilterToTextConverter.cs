/*
 * Turns a CaptureFilter or PhotoFilter value into a localized label from AppResources for display
 * in a binding. Matching members replace an empty string, so null, other types and unlisted
 * members produce "". CaptureFilter reuses PhotoFilter labels: Approved shows the accepted text
 * and New shows the complete text. A single shared converter is exposed through Instance, and
 * ConvertBack throws, so the converter suits one-way bindings only.
 */
using System;
using System.Globalization;
using Dravoto.SelteNor.Resources;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    public class DisplayFilterToTextConverter : IValueConverter
    {
        /// <summary>
        /// Shared converter, set once by the static constructor; the private setter stops other
        /// code from replacing it.
        /// </summary>
        public static DisplayFilterToTextConverter Instance { get; private set; }

        /// <summary>
        /// Runs once before the type is first used, so Instance is already set when read.
        /// </summary>
        static DisplayFilterToTextConverter()
        {
            Instance = new DisplayFilterToTextConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = "";

            // Separate ifs, but a boxed value matches at most one of the two enum types.
            if (value is CaptureFilter)
            {
                switch ((CaptureFilter) value)
                {
                    case CaptureFilter.Approved:
                        text = AppResources.DisplayFilterAccepted;
                        break;
                    case CaptureFilter.Flagged:
                        text = AppResources.DisplayFilterFlagged;
                        break;
                    case CaptureFilter.Rejected:
                        text = AppResources.DisplayFilterRejected;
                        break;
                    case CaptureFilter.New:
                        text = AppResources.DisplayFilterComplete;
                        break;
                }
            }

            if (value is PhotoFilter)
            {
                switch ((PhotoFilter) value)
                {
                    case PhotoFilter.Attention:
                        text = AppResources.DisplayFilterAttention;
                        break;
                    case PhotoFilter.Accepted:
                        text = AppResources.DisplayFilterAccepted;
                        break;
                    case PhotoFilter.Flagged:
                        text = AppResources.DisplayFilterFlagged;
                        break;
                    case PhotoFilter.Rejected:
                        text = AppResources.DisplayFilterRejected;
                        break;
                    case PhotoFilter.IsComplete:
                        text = AppResources.DisplayFilterComplete;
                        break;
                    case PhotoFilter.IsPriority:
                        text = AppResources.DisplayFilterPriority;
                        break;
                    case PhotoFilter.NotComplete:
                        text = AppResources.DisplayFilterWaiting;
                        break;
                    case PhotoFilter.HasCaptures:
                        text = AppResources.DisplayFilterHasCaptures;
                        break;
                    case PhotoFilter.All:
                        text = AppResources.DisplayFilterAll;
                        break;
                }
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws NotSupportedException on any write-back, so TwoWay bindings must not use this
            // converter.
            throw new NotSupportedException();
        }
    }
}
