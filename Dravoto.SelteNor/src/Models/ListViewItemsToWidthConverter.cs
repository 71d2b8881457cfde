/*
 * Computes a width for a list of items: by default from the widest measured item text, or, with
 * the parameter "filters", 64 units per item. Any other parameter, a value of another type, or an
 * empty list gives 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using Xamarin.Forms;
using Dravoto.SelteNor.Lib;

namespace Dravoto.SelteNor.Models
{
    public class ListViewItemsToWidthConverter : IValueConverter
    {
        private const double counterWidth = 35;
        private const double iconWidth = 25;
        private const double horizontalPadding = 8;
        private const double textFontSize = 20;
        private const double textWidthMin = 50;
        private const double textWidthMax = 300;
        public static ListViewItemsToWidthConverter Instance { get; private set; } = new ListViewItemsToWidthConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double width = 0;

            string pType = parameter as string;

            if (string.IsNullOrEmpty(pType))
            {
                if (value is IEnumerable<IListViewItem>)
                {
                    IEnumerable<IListViewItem> items = (IEnumerable<IListViewItem>)value;
                    // Runs at most once, only to confirm that the list has an item before the
                    // whole list is measured.
                    foreach (IListViewItem item in items)
                    {
                        width = GetAutosizeWidth(items);
                        break;
                    }
                }
            }
            else
            {
                if(pType == "filters")
                {
                    if (value is IEnumerable<IListViewItem>)
                    {
                        IEnumerable<IListViewItem> items = (IEnumerable<IListViewItem>)value;
                        int count = 0;
                        foreach (IListViewItem item in items)
                        {
                            count++;
                        }
                        // For example, five filter items give 320.
                        width = count * 64;
                    }
                }
            }
            return width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Measures each non-empty Text with DrawingHelper at font size 20 within 300 units, keeps
        /// the widest and rounds it, then adds the counter, the icon and four paddings. hasIcon is
        /// always true, so the icon width is always added. Example: a widest text of 120.4 gives
        /// 120 + 35 + 25 + 32 = 212. No item with text, or a null list, gives 0.
        /// </summary>
        public double GetAutosizeWidth(IEnumerable<IListViewItem> items)
        {
            bool hasText = false;
            bool hasIcon = true;
            double width = 0;
            double autosizeWidth = 0;
            if (items != null)
            {
                foreach (IListViewItem item in items)
                {
                    if (!string.IsNullOrEmpty(item.Text))
                    {
                        Size size = DrawingHelper.MeasureText(item.Text, textWidthMax, textFontSize, null);
                        width = Math.Max(width, size.Width);
                        hasText = true;
                    }
                }

                autosizeWidth = (int)Math.Round(width) + counterWidth + (hasIcon ? iconWidth : 0) + (horizontalPadding * 4);
            }
            return !hasText ? 0 : autosizeWidth;
        }
    }
}
