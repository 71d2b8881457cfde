/*
 * Picks a Style from the current page's resources for filter buttons, filter icons and count
 * labels, based on the active CaptureFilter and the converter parameter. With a parameter, its
 * first character identifies the control: a letter means a count label, and a symbol means a
 * filter button that is highlighted only when it matches the active filter. Without a parameter,
 * the icon style shows whether any filter other than All is active. Every key used must exist in
 * the page's resources, or the lookup throws.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.Lib
{
    public class CaptureFilterToSelectedStyleConverter : IValueConverter
    {
        private class ResourceKeys
        {
            public const string NormalButtonStyle           = "SectionFilterButton";
            public const string SelectedButtonStyle         = "SectionFilterSelectedButton";
            public const string NormalFilterIconStyle       = "FilterIcon";
            public const string SelectedFilterIconStyle     = "InverseFilterIcon";
            public const string NormalCountLabelStyle       = "FilterCountLabel";
            public const string SelectedCountLabelStyle     = "InverseFilterCountLabel";
        }

        public static ResourceDictionary  Resources
        {
            get;
            set;
        }

        public object   Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Looked up on each call, so the styles follow whichever page is current when the
            // binding converts.
            ResourceDictionary  r = App.CurrentPage.Resources;

            Style   style = (Style)r[ResourceKeys.NormalButtonStyle];
            // Placeholder only: the parameter overwrites c before any comparison, and c goes
            // unused when there is no parameter.
            char    c = '☁';

            if (parameter != null)
            {
                // Only the first character of the parameter is used, so the parameter must be a
                // non-empty string.
                c = (parameter as string)[0];

                if (value is CaptureFilter)
                {
                    // A letter marks a count label, which gets the normal label style whatever
                    // filter is active.
                    if (char.IsLetter(c))
                    {
                        style = (Style)r[ResourceKeys.NormalCountLabelStyle];
                    }
                    else
                    {
                        switch ((CaptureFilter)value)
                        {
                            // The combined New and Approved value and All select no single button,
                            // so every button keeps the normal style.
                            case CaptureFilter.New | CaptureFilter.Approved:
                            case CaptureFilter.All:
                                break;
                            case CaptureFilter.Approved:
                                // Each case gives the selected style only to the button whose
                                // symbol matches the active filter; with Approved active, a button
                                // passing the symbol tested here is highlighted and all other
                                // buttons stay normal.
                                if (c == '\u2713')
                                {
                                    style = (Style)r[ResourceKeys.SelectedButtonStyle];
                                }
                                break;
                            case CaptureFilter.Flagged:
                                if (c == '\u2690')
                                {
                                    style = (Style)r[ResourceKeys.SelectedButtonStyle];
                                }
                                break;
                            case CaptureFilter.New:
                                if (c == '\u25ef')
                                {
                                    style = (Style)r[ResourceKeys.SelectedButtonStyle];
                                }
                                break;
                            case CaptureFilter.Rejected:
                                if (c == '\u2a09')
                                {
                                    style = (Style)r[ResourceKeys.SelectedButtonStyle];
                                }
                                break;
                        }
                    }
                }
            }
            else
            {
                if (value is CaptureFilter)
                {
                    // The icon takes the inverse style for any filter other than All, including
                    // the combined New and Approved value.
                    if ((CaptureFilter)value == CaptureFilter.All)
                    {
                        style = (Style)r[ResourceKeys.NormalFilterIconStyle];
                    }
                    else
                    {
                        style = (Style)r[ResourceKeys.SelectedFilterIconStyle];
                    }
                }
            }

            return style;
        }
        public object   ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
