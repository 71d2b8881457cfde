/*
 * Maps a PhotoStatus to a Color for one visual slot, named by the string binding parameter: picker
 * icon background (also used when the parameter is empty), tile background, tile icon background,
 * icon border, photo tile, and count background and foreground. The palette lives in public static
 * fields that the static constructor sets before it creates Instance, so every slot reads the same
 * colors. A value that is not a PhotoStatus, or a slot name that no branch matches, yields white.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using Dravoto.Models.PhotoLogModels;

namespace Dravoto.SelteNor.Lib
{
    public class PhotoStatusToColorConverter : IValueConverter
    {
        /// <summary>
        /// These fields are public and writable, so a change to one affects every later conversion
        /// that reads it.
        /// </summary>
        public static Color NoColor;
        public static Color DefaultForeColor;
        public static Color DefaultBackColor;
        public static Color InfoBackColor;
        public static Color SuccessForeColor;
        public static Color SuccessBackColor;
        public static Color WarningForeColor;
        public static Color WarningBackColor;
        public static Color DangerForeColor;
        public static Color DangerBackColor;
        public static Color PickerWarningBackColor;

        public static PhotoStatusToColorConverter Instance { get; private set; }

        static PhotoStatusToColorConverter()
        {
            NoColor = Color.Transparent;
            DefaultForeColor = Color.Black;
            DefaultBackColor = Color.White;
            InfoBackColor = Color.White;
            SuccessForeColor = Color.White;
            SuccessBackColor = Color.FromRgb(109, 155, 57);
            WarningForeColor = Color.Black;
            WarningBackColor = Color.FromRgb(255, 215, 0);
            DangerForeColor = Color.White;
            DangerBackColor = Color.FromRgb(239, 62, 68);
            PickerWarningBackColor = Color.Black;

			Instance = new PhotoStatusToColorConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Kept for non-PhotoStatus input, including null, and for unknown slot names.
            object retval = Color.White;

            if (value is PhotoStatus)
            {
                PhotoStatus curValue = (PhotoStatus)value;

                string realizedPosition = "";
                if (parameter != null) 
                {
                    // A non-string parameter becomes null here and is handled like an empty one,
                    // that is, as PickerIconBackColor.
                    realizedPosition = parameter as string;
                }

                if (string.IsNullOrEmpty(realizedPosition) || (realizedPosition == "PickerIconBackColor"))
                {
                    // Selected is checked before the flags: selected and approved gives black,
                    // selected otherwise transparent; unselected with a flag or rejection gives
                    // black, and anything else white.
                    if (curValue.HasFlag(PhotoStatus.Selected))
                    {
                        if (curValue.HasFlag(PhotoStatus.IsApproved))
                        {
                            retval = Color.Black;
                        }
                        else
                        {
                            retval = Color.Transparent;
                        }
                    }
                    else if (curValue.HasFlag(PhotoStatus.IsFlagged) || curValue.HasFlag(PhotoStatus.IsRejected))
                    {
                        retval = Color.Black;
                    }
                    else
                    {
                        retval = Color.White;
                    }
                }
                else if (realizedPosition == "TileBackColor")
                {
                    // Selected chooses the family first. Selected gives DefaultBackColor, or
                    // SuccessBackColor when also approved. Unselected gives WarningBackColor, or
                    // DangerBackColor when flagged, rejected or priority; for example, IsPriority
                    // without Selected gives DangerBackColor.
                    retval = DefaultBackColor;
                    if (curValue.HasFlag(PhotoStatus.Selected))
                    {
                        retval = DefaultBackColor;
                        if (curValue.HasFlag(PhotoStatus.IsApproved))
                        {
                            retval = SuccessBackColor;
                        }
                    }
                    else
                    {
                        retval = WarningBackColor;
                        if (curValue.HasFlag(PhotoStatus.IsFlagged) || curValue.HasFlag(PhotoStatus.IsRejected) || curValue.HasFlag(PhotoStatus.IsPriority))
                        {
                            retval = DangerBackColor;
                        }
                    }
                }
                else if (realizedPosition == "TileIconBackColor")
                {
                    retval = InfoBackColor;
                }
                else if (realizedPosition == "IconBorderColor")
                {
                    // Later checks override earlier ones, so their order sets the priority: series
                    // or barcode gives black, complete gives black, and rejected, checked last,
                    // resets to NoColor; for example, IsSeries|IsComplete|IsRejected ends as
                    // NoColor.
                    retval = NoColor;
                    if (curValue.HasFlag(PhotoStatus.Selected))
                    {
                        retval = NoColor;
                    }
                    if (curValue.HasFlag(PhotoStatus.IsSeries))
                    {
                        retval = Color.Black;
                    }
                    else if (curValue.HasFlag(PhotoStatus.HasBarcode))
                    {
                        retval = Color.Black;
                    }
                    if (curValue.HasFlag(PhotoStatus.IsComplete))
                    {
                        retval = Color.Black;
                    }
                    if (curValue.HasFlag(PhotoStatus.IsRejected))
                    {
                        retval = NoColor;
                    }
                }
                else if (realizedPosition == "PhotoTile")
                {
                    retval = Color.White;
                }
                else if (realizedPosition == "CountBackColor")
                {
                    // Same rule as TileBackColor, so a count badge matches the color of its tile.
                    retval = DefaultBackColor;
                    if (curValue.HasFlag(PhotoStatus.Selected))
                    {
                        retval = DefaultBackColor;
                        if (curValue.HasFlag(PhotoStatus.IsApproved))
                        {
                            retval = SuccessBackColor;
                        }
                    }
                    else
                    {
                        retval = WarningBackColor;
                        if (curValue.HasFlag(PhotoStatus.IsFlagged) || curValue.HasFlag(PhotoStatus.IsRejected) || curValue.HasFlag(PhotoStatus.IsPriority))
                        {
                            retval = DangerBackColor;
                        }
                    }
                }
                else if (realizedPosition == "CountForeColor")
                {
                    // Same branching as CountBackColor but with the foreground fields; selected
                    // and approved, for example, gives SuccessForeColor text on a SuccessBackColor
                    // badge.
                    retval = DefaultForeColor;
                    if (curValue.HasFlag(PhotoStatus.Selected))
                    {
                        retval = DefaultForeColor;
                        if (curValue.HasFlag(PhotoStatus.IsApproved))
                        {
                            retval = SuccessForeColor;
                        }
                    }
                    else
                    {
                        retval = WarningForeColor;
                        if (curValue.HasFlag(PhotoStatus.IsFlagged) || curValue.HasFlag(PhotoStatus.IsRejected) || curValue.HasFlag(PhotoStatus.IsPriority))
                        {
                            retval = DangerForeColor;
                        }
                    }
                }
            }

            return retval;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; writing back through the binding throws.
            throw new NotImplementedException();
        }
    }
}
