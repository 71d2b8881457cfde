/*
 * Chooses foreground and background colors for bindings from either an ItemStatus or a selected
 * flag, with the converter parameter naming which color is wanted. Status colors come from the
 * public static fields, so assigning one changes every later conversion. The big filter button
 * colors come from the resources of App.CurrentPage. ConvertTo lets code outside XAML apply the
 * same rules through one shared instance.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;
using Dravoto.SelteNor.Lib;

namespace Dravoto.SelteNor.Models
{
    public class ItemStatusToColorConverter : IValueConverter
    {
        private class ResourceKeys
        {
            public const string FilterBigButtonTextColor = "filterBigButtonTextColor";
            public const string FilterBigButtonBackColor = "filterBigButtonBackgroundColor";
            public const string BrandMidColor = "BrandMidColor";
        }

        public static Color NoColor = Xamarin.Forms.Color.Transparent;
        public static Color DisabledForeColor = Color.Black;
        public static Color DisabledBackColor = Color.Gray;
        public static Color DefaultForeColor = Color.Black;
        public static Color DefaultBackColor = Color.Magenta;
        public static Color InfoForeColor = Color.Black;
        public static Color InfoBackColor = Color.White;
        public static Color SuccessForeColor = Color.White;
        public static Color SuccessBackColor = Color.Green;
        public static Color WarningForeColor = Color.Black;
        public static Color WarningBackColor = Color.FromRgb(255, 215, 0);
        public static Color DangerForeColor = Color.White;
        public static Color DangerBackColor = Color.Red;

        private static ItemStatusToColorConverter Instance { get; set; } = new ItemStatusToColorConverter();

        /// <summary>
        /// Casts the result to Color, and returns Color.Default if Convert throws, for example when
        /// a resource key is missing.
        /// </summary>
        public static Color ConvertTo(ItemStatus value, object parameter=null)
        {
            Color returnValue = Color.Default;

            try
            {
                returnValue = (Color)Instance.Convert(value, typeof(Color), parameter, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

            }

            return returnValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Magenta is returned for any value that is neither an ItemStatus nor a bool, and for
            // an ItemStatus with an unknown parameter string.
            object returnValue = DefaultBackColor;

            // This is read before any branch, so App.CurrentPage must be set even for conversions
            // that never use a resource.
            ResourceDictionary resources = App.CurrentPage.Resources;
            string myParm = "";
            if (parameter != null)
            {
                // A parameter that is not a string becomes null here and is then treated like no
                // parameter.
                myParm = parameter as string;
            }

            if (value is ItemStatus)
            {
                ItemStatus itemStatus = (ItemStatus)value;

                // With no parameter the background color is chosen, so CountBackColor and a
                // missing parameter behave the same; for example, Warning gives the gold 255, 215,
                // 0.
                if ((string.IsNullOrEmpty(myParm)) || (myParm == "CountBackColor"))
                {
                    switch (itemStatus)
                    {
                        case ItemStatus.Info:
                            returnValue = InfoBackColor;
                            break;

                        case ItemStatus.Success:
                            returnValue = SuccessBackColor;
                            break;

                        case ItemStatus.Warning:
                            returnValue = WarningBackColor;
                            break;

                        case ItemStatus.Danger:
                            returnValue = DangerBackColor;
                            break;

                        case ItemStatus.Disabled:
                            returnValue = DisabledBackColor;
                            break;

                        default:
                            returnValue = DefaultBackColor;
                            break;
                    }
                }
                else if (myParm == "CountForeColor")
                {
                    switch (itemStatus)
                    {
                        case ItemStatus.Info:
                            returnValue = InfoForeColor;
                            break;

                        case ItemStatus.Success:
                            returnValue = SuccessForeColor;
                            break;

                        case ItemStatus.Warning:
                            returnValue = WarningForeColor;
                            break;

                        case ItemStatus.Danger:
                            returnValue = DangerForeColor;
                            break;

                        case ItemStatus.Disabled:
                            returnValue = DisabledForeColor;
                            break;

                        default:
                            returnValue = DefaultForeColor;
                            break;
                    }
                }
            }
            else if (value is Boolean)
            {
                Boolean isSelected = (Boolean)value;

                // Unknown or missing parameters fall to the default, which matches the text color
                // choice: blue when selected, white otherwise.
                switch (myParm)
                {
                    case "PickerTextColor":
                    case "FilterTextColor":
                        returnValue = isSelected ? Color.Blue : Color.White;
                        break;

                    case "PickerBackColor":
                    case "FilterBackColor":
                        returnValue = isSelected ? Color.White : Color.Black;
                        break;

                    case "FilterBigButtonTextColor":
                        // The two big-button cases swap the same two resources, so selecting the
                        // button inverts it. Selected text and unselected background take
                        // BrandMidColor, and the other two states take filterBigButtonTextColor. A
                        // missing key throws from the dictionary indexer.
                        returnValue = (Color)(isSelected ? resources[ResourceKeys.BrandMidColor] : resources[ResourceKeys.FilterBigButtonTextColor]);
                        break;

                    case "FilterBigButtonBackColor":
                        returnValue = (Color)(isSelected ? resources[ResourceKeys.FilterBigButtonTextColor] : resources[ResourceKeys.BrandMidColor]);
                        break;

                    default:
                        returnValue = isSelected ? Color.Blue : Color.White;
                        break;
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
