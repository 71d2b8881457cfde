/*
 * Sizes a list to its items by giving each one a fixed 40 units of height, so three items give
 * 120. Any other value, including an empty list, gives 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;

using Xamarin.Forms;
using Dravoto.SelteNor.Lib;

namespace Dravoto.SelteNor.Models
{
    public class ListViewItemsToHeightConverter : IValueConverter
    {
        private const double counterWidth = 35;
        private const double iconWidth = 25;
        private const double horizontalPadding = 8;
        private const double textFontSize = 20;
        private const double textWidthMin = 50;
        private const double textWidthMax = 300;
        public static ListViewItemsToHeightConverter Instance { get; private set; } = new ListViewItemsToHeightConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double height = 0;
            if (value is IEnumerable<IListViewItem>)
            {
                IEnumerable<IListViewItem> items = (IEnumerable<IListViewItem>)value;
                // The loop body runs only for a non-empty list and stops after one pass.
                // GetAutosizeHeight then walks the whole sequence again, so the input must be safe
                // to enumerate twice.
                foreach (IListViewItem item in items)
                {
                    height = GetAutosizeHeight(items);
                    break;
                }
            }

            return height;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public double GetAutosizeHeight(IEnumerable<IListViewItem> items)
        {
            double height = 0;

            foreach (IListViewItem item in items)
            {
                height += 40;
            }
            return height;
        }
    }
}
