/*
 * Binding converter that turns a tile count, or a list of ViewPhoto or ViewPhotoCapture items,
 * into the height that a tiled section needs. It reads the span, tile size, spacing and height
 * bounds from PageSettings.TilesViewSettings on each call. Any other value type, or a count of
 * zero or less, gives 0.0. A shared Instance is created once by the static constructor.
 */
using Dravoto.SelteNor.Pages;
using PageSettings = Dravoto.SelteNor.Pages.PageSettings;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    public class TileCountToSectionHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = 0.0;

            // An int is used directly as the count, while a list contributes its Count.
            if (value is int)
            {
                int tileCount = (int)value;
                if (tileCount > 0)
                {
                    result = GetSectionRequiredHeight(tileCount);
                }
            }
            else if (value is IList<ViewPhoto>)
            {
                int tileCount = (value as IList<ViewPhoto>).Count;
                if (tileCount > 0)
                {
                    result = GetSectionRequiredHeight(tileCount);
                }
            }
            else if (value is IList<ViewPhotoCapture>)
            {
                int tileCount = (value as IList<ViewPhotoCapture>).Count;
                if (tileCount > 0)
                {
                    result = GetSectionRequiredHeight(tileCount);
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private double GetSectionRequiredHeight(int tileCount)
        {
            double requiredHeight = 0;

            int span = PageSettings.TilesViewSettings.Span;
            double tileSize = PageSettings.TilesViewSettings.TileSize;
            double spacing = PageSettings.TilesViewSettings.Spacing;
            double minHeight = PageSettings.TilesViewSettings.MinimumHeight;
            double maxHeight = PageSettings.TilesViewSettings.MaximumHeight;

            if (tileCount > 0)
            {
                // The row count is the tile count divided by span, rounded up: with span 3, seven
                // tiles give 2 full rows plus 1 partial row, so 3 rows.
                int numberOfRows = ((tileCount / span) + ((tileCount % span) == 0 ? 0 : 1));
                // Each gap between rows takes twice the spacing; e.g. 3 rows of tile size 100 with
                // spacing 5 give 300 + 4 × 5 = 320.
                var refHeight = (numberOfRows * tileSize) + ((2 * (numberOfRows-1)) * spacing);
                // The height is clamped into the range set by the minimum and maximum: with bounds
                // 200 and 300, the 320 above becomes 300.
                requiredHeight = Math.Max(minHeight, Math.Min(refHeight, maxHeight));
            }

            return requiredHeight;
        }

        public static TileCountToSectionHeightConverter Instance { get; private set; }
        static TileCountToSectionHeightConverter() { Instance = new TileCountToSectionHeightConverter(); }
    }
}
