/*
 * Converts between strings and Xamarin.Forms Color values in both directions. ToColor treats text
 * starting with '#' as hex, reading a nine-character string alpha-first and any other as six RGB
 * digits, and sends other text to FromName, a lower-cased switch over named colours. ToArgb and
 * ToRgb go the other way: they scale each 0–1 component by 255, floor it and print two lowercase
 * hex digits, giving the '#' form ToColor reads. GetColor is a separate parser that also takes
 * three-digit shorthand and finds names by reflection instead of the switch. No method keeps
 * state, so calls can come in any order.
 */
using System.Reflection;
using System.Globalization;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    /// <summary>
    /// Static class whose public methods are extension methods on string and Color, so callers
    /// write "#ff0000".ToColor() or color.ToArgb().
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// Maps a colour name to the matching static Color by lower-casing it with the current
        /// culture and switching over the known names; for example "DarkBlue" becomes "darkblue"
        /// and returns Color.DarkBlue. A name with no case returns the value of new Color()
        /// unchanged rather than throwing, and a null name throws at ToLower.
        /// </summary>
        private static Color FromName(string name)
        {
            // Fallback result for unmatched names; every matched case overwrites it and breaks.
            var returnColor = new Color();

            // Case labels must stay distinct lower-case strings: the input is lower-cased before
            // comparison, so a label with capitals could never match, and C# rejects duplicate
            // labels.
            switch (name.ToLower())
            {
                case "aliceblue": returnColor = Color.AliceBlue; break;
                case "mintcream": returnColor = Color.MintCream; break;
                case "mistyrose": returnColor = Color.MistyRose; break;
                case "moccasin": returnColor = Color.Moccasin; break;
                case "navajowhite": returnColor = Color.NavajoWhite; break;
                case "navy": returnColor = Color.Navy; break;
                case "oldlace": returnColor = Color.OldLace; break;
                case "midnightblue": returnColor = Color.MidnightBlue; break;
                case "olive": returnColor = Color.Olive; break;
                case "orange": returnColor = Color.Orange; break;
                case "orangered": returnColor = Color.OrangeRed; break;
                case "orchid": returnColor = Color.Orchid; break;
                case "palegoldenrod": returnColor = Color.PaleGoldenrod; break;
                case "palegreen": returnColor = Color.PaleGreen; break;
                case "paleturquoise": returnColor = Color.PaleTurquoise; break;
                case "olivedrab": returnColor = Color.OliveDrab; break;
                case "palevioletred": returnColor = Color.PaleVioletRed; break;
                case "mediumvioletred": returnColor = Color.MediumVioletRed; break;
                case "mediumspringgreen": returnColor = Color.MediumSpringGreen; break;
                case "lightskyblue": returnColor = Color.LightSkyBlue; break;
                case "lightslategray": returnColor = Color.LightSlateGray; break;
                case "lightsteelblue": returnColor = Color.LightSteelBlue; break;
                case "lightyellow": returnColor = Color.LightYellow; break;
                case "lime": returnColor = Color.Lime; break;
                case "limegreen": returnColor = Color.LimeGreen; break;
                case "mediumturquoise": returnColor = Color.MediumTurquoise; break;
                case "linen": returnColor = Color.Linen; break;
                case "maroon": returnColor = Color.Maroon; break;
                case "mediumaquamarine": returnColor = Color.MediumAquamarine; break;
                case "mediumblue": returnColor = Color.MediumBlue; break;
                case "mediumorchid": returnColor = Color.MediumOrchid; break;
                case "mediumpurple": returnColor = Color.MediumPurple; break;
                case "mediumseagreen": returnColor = Color.MediumSeaGreen; break;
                case "magenta": returnColor = Color.Magenta; break;
                case "lightseagreen": returnColor = Color.LightSeaGreen; break;
                case "papayawhip": returnColor = Color.PapayaWhip; break;
                case "peru": returnColor = Color.Peru; break;
                case "springgreen": returnColor = Color.SpringGreen; break;
                case "steelblue": returnColor = Color.SteelBlue; break;
                case "tan": returnColor = Color.Tan; break;
                case "teal": returnColor = Color.Teal; break;
                case "thistle": returnColor = Color.Thistle; break;
                case "tomato": returnColor = Color.Tomato; break;
                case "snow": returnColor = Color.Snow; break;
                case "transparent": returnColor = Color.Transparent; break;
                case "violet": returnColor = Color.Violet; break;
                case "wheat": returnColor = Color.Wheat; break;
                case "white": returnColor = Color.White; break;
                case "whitesmoke": returnColor = Color.WhiteSmoke; break;
                case "yellow": returnColor = Color.Yellow; break;
                case "yellowgreen": returnColor = Color.YellowGreen; break;
                case "turquoise": returnColor = Color.Turquoise; break;
                case "peachpuff": returnColor = Color.PeachPuff; break;
                case "slategray": returnColor = Color.SlateGray; break;
                case "skyblue": returnColor = Color.SkyBlue; break;
                case "pink": returnColor = Color.Pink; break;
                case "plum": returnColor = Color.Plum; break;
                case "powderblue": returnColor = Color.PowderBlue; break;
                case "purple": returnColor = Color.Purple; break;
                case "red": returnColor = Color.Red; break;
                case "rosybrown": returnColor = Color.RosyBrown; break;
                case "slateblue": returnColor = Color.SlateBlue; break;
                case "royalblue": returnColor = Color.RoyalBlue; break;
                case "salmon": returnColor = Color.Salmon; break;
                case "sandybrown": returnColor = Color.SandyBrown; break;
                case "seagreen": returnColor = Color.SeaGreen; break;
                case "seashell": returnColor = Color.SeaShell; break;
                case "sienna": returnColor = Color.Sienna; break;
                case "silver": returnColor = Color.Silver; break;
                case "saddlebrown": returnColor = Color.SaddleBrown; break;
                case "lightsalmon": returnColor = Color.LightSalmon; break;
                case "mediumslateblue": returnColor = Color.MediumSlateBlue; break;
                case "lightgreen": returnColor = Color.LightGreen; break;
                case "lightpink": returnColor = Color.LightPink; break;
                case "cyan": returnColor = Color.Cyan; break;
                case "darkblue": returnColor = Color.DarkBlue; break;
                case "darkcyan": returnColor = Color.DarkCyan; break;
                case "darkgoldenrod": returnColor = Color.DarkGoldenrod; break;
                case "darkgray": returnColor = Color.DarkGray; break;
                case "cornsilk": returnColor = Color.Cornsilk; break;
                case "darkgreen": returnColor = Color.DarkGreen; break;
                case "darkmagenta": returnColor = Color.DarkMagenta; break;
                case "darkolivegreen": returnColor = Color.DarkOliveGreen; break;
                case "darkorange": returnColor = Color.DarkOrange; break;
                case "darkorchid": returnColor = Color.DarkOrchid; break;
                case "darkred": returnColor = Color.DarkRed; break;
                case "darksalmon": returnColor = Color.DarkSalmon; break;
                case "darkkhaki": returnColor = Color.DarkKhaki; break;
                case "darkseagreen": returnColor = Color.DarkSeaGreen; break;
                case "cornflowerblue": returnColor = Color.CornflowerBlue; break;
                case "chocolate": returnColor = Color.Chocolate; break;
                case "antiquewhite": returnColor = Color.AntiqueWhite; break;
                case "aqua": returnColor = Color.Aqua; break;
                case "aquamarine": returnColor = Color.Aquamarine; break;
                case "azure": returnColor = Color.Azure; break;
                case "beige": returnColor = Color.Beige; break;
                case "bisque": returnColor = Color.Bisque; break;
                case "coral": returnColor = Color.Coral; break;
                case "black": returnColor = Color.Black; break;
                case "blue": returnColor = Color.Blue; break;
                case "blueviolet": returnColor = Color.BlueViolet; break;
                case "brown": returnColor = Color.Brown; break;
                case "burlywood": returnColor = Color.BurlyWood; break;
                case "cadetblue": returnColor = Color.CadetBlue; break;
                case "chartreuse": returnColor = Color.Chartreuse; break;
                case "blanchedalmond": returnColor = Color.BlanchedAlmond; break;
                case "darkslateblue": returnColor = Color.DarkSlateBlue; break;
                case "crimson": returnColor = Color.Crimson; break;
                case "darkturquoise": returnColor = Color.DarkTurquoise; break;
                case "hotpink": returnColor = Color.HotPink; break;
                case "indianred": returnColor = Color.IndianRed; break;
                case "indigo": returnColor = Color.Indigo; break;
                case "ivory": returnColor = Color.Ivory; break;
                case "khaki": returnColor = Color.Khaki; break;
                case "lavender": returnColor = Color.Lavender; break;
                case "honeydew": returnColor = Color.Honeydew; break;
                case "lavenderblush": returnColor = Color.LavenderBlush; break;
                case "lemonchiffon": returnColor = Color.LemonChiffon; break;
                case "lightblue": returnColor = Color.LightBlue; break;
                case "lightcoral": returnColor = Color.LightCoral; break;
                case "lightcyan": returnColor = Color.LightCyan; break;
                case "lightgoldenrodyellow": returnColor = Color.LightGoldenrodYellow; break;
                case "darkslategray": returnColor = Color.DarkSlateGray; break;
                case "lawngreen": returnColor = Color.LawnGreen; break;
                case "greenyellow": returnColor = Color.GreenYellow; break;
                case "lightgray": returnColor = Color.LightGray; break;
                case "gray": returnColor = Color.Gray; break;
                case "green": returnColor = Color.Green; break;
                case "darkviolet": returnColor = Color.DarkViolet; break;
                case "deeppink": returnColor = Color.DeepPink; break;
                case "dimgray": returnColor = Color.DimGray; break;
                case "dodgerblue": returnColor = Color.DodgerBlue; break;
                case "firebrick": returnColor = Color.Firebrick; break;
                case "floralwhite": returnColor = Color.FloralWhite; break;
                case "deepskyblue": returnColor = Color.DeepSkyBlue; break;
                case "fuchsia": returnColor = Color.Fuchsia; break;
                // Both spellings, "fuchsia" and "fuschia", give Color.Fuchsia.
                case "fuschia": returnColor = Color.Fuchsia; break;
                case "gainsboro": returnColor = Color.Gainsboro; break;
                case "ghostwhite": returnColor = Color.GhostWhite; break;
                case "gold": returnColor = Color.Gold; break;
                case "goldenrod": returnColor = Color.Goldenrod; break;
                case "forestgreen": returnColor = Color.ForestGreen; break;
            }

            return returnColor;
        }

        /// <summary>
        /// Turns text into a Color. A nine-character string starting with '#' is read as #AARRGGBB,
        /// any other '#' string as #RRGGBB from the six digits after '#', and text without '#' goes
        /// to FromName. A non-hex digit throws FormatException, a '#' string shorter than seven
        /// characters throws from Substring, and null text throws at StartsWith.
        /// </summary>
        public static Color ToColor(this string text)
        {
            var color = new Color();

            if (text.StartsWith("#"))
            {
                // Nine characters are '#' plus four two-digit pairs, and the alpha pair comes
                // first.
                if (text.Length == 9)
                {
                    // Example: "#80ff0000" gives alpha 0x80 = 128, red 255, green 0 and blue 0, so
                    // the result is FromRgba(255, 0, 0, 128), a half-transparent red; FromRgba
                    // takes alpha last even though the text puts it first.
                    int alpha = int.Parse(text.Substring(1, 2), NumberStyles.AllowHexSpecifier);
                    int red = int.Parse(text.Substring(3, 2), NumberStyles.AllowHexSpecifier);
                    int green = int.Parse(text.Substring(5, 2), NumberStyles.AllowHexSpecifier);
                    int blue = int.Parse(text.Substring(7, 2), NumberStyles.AllowHexSpecifier);

                    color = Color.FromRgba(red, green, blue, alpha);
                }
                else
                {
                    // Example: "#ff8000" gives red 255, green 128 and blue 0, and FromRgb makes
                    // the colour fully opaque; characters after the seventh are ignored.
                    int red = int.Parse(text.Substring(1, 2), NumberStyles.AllowHexSpecifier);
                    int green = int.Parse(text.Substring(3, 2), NumberStyles.AllowHexSpecifier);
                    int blue = int.Parse(text.Substring(5, 2), NumberStyles.AllowHexSpecifier);

                    color = Color.FromRgb(red, green, blue);
                }
            }
            else
            {
                if (typeof(Color).GetMember(text) != null)
                {
                    // The name is resolved only by the FromName switch, so it must appear there to
                    // give a real colour.
                    color = FromName(text);
                }

                return color;
            }

            // Reached from the '#' branch; the name branch returns early with the same variable.
            return color;
        }

        /// <summary>
        /// Formats as "#aarrggbb" in lower case, alpha first, so ToColor can read the result back.
        /// </summary>
        public static string ToArgb(this Color color)
        {
            // Components are doubles from 0 to 1. Multiplying by 255 and flooring maps 1.0 to 255
            // and 0.5 to 127 (127.5 floored), which print as "ff" and "7f".
            int alpha = (int)System.Math.Floor(255 * color.A);
            int red = (int)System.Math.Floor(255 * color.R);
            int green = (int)System.Math.Floor(255 * color.G);
            int blue = (int)System.Math.Floor(255 * color.B);

            // x2 pads each value to two lowercase hex digits, so 7 prints as "07". With components
            // between 0 and 1 the output is nine characters, the length ToColor reads alpha-first.
            return string.Format("#{0:x2}{1:x2}{2:x2}{3:x2}", alpha, red, green, blue);
        }

        /// <summary>
        /// Like ToArgb but drops alpha, giving "#rrggbb". ToColor reads that back through its
        /// six-digit branch as an opaque colour, so any transparency is lost in a round trip.
        /// </summary>
        public static string ToRgb(this Color color)
        {
            // Uses the same floor-based scaling as ToArgb, so Color.Red (1, 0, 0) gives "#ff0000".
            int red = (int)System.Math.Floor(255 * color.R);
            int green = (int)System.Math.Floor(255 * color.G);
            int blue = (int)System.Math.Floor(255 * color.B);

            return string.Format("#{0:x2}{1:x2}{2:x2}", red, green, blue);
        }

        /// <summary>
        /// Accepts "#RGB", "#RRGGBB" or "#AARRGGBB", or a name matched against the named colours of
        /// Color. When nothing matches, the result is Transparent.
        /// </summary>
        private static Color GetColor(string colorNameOrValue)
        {
            // Stays the result only on the name path when no field matches; the '#' path always
            // replaces it.
            Color color = Color.Transparent;

            if (colorNameOrValue.StartsWith("#"))
            {
                // Color value
                
                var s = colorNameOrValue.Substring(1);
                
                // All channels start at zero, so a digit count other than 3, 6 or 8 (including a
                // bare "#") falls through the switch and yields FromRgba(0, 0, 0, 0), a fully
                // transparent black, instead of throwing.
                byte red = 0;
                byte blue = 0;
                byte green = 0;
                byte alpha = 0;

                switch (s.Length)
                {
                    case 3:
                        // Each shorthand digit is widened by multiplying by 17, which repeats it:
                        // 'f' is 15 * 17 = 255 (0xff) and '8' is 8 * 17 = 136 (0x88). One hex
                        // digit is at most 15, so the product fits in a byte.
                        red = (byte)(byte.Parse(s.Substring(0, 1), NumberStyles.HexNumber) * 17);
                        green = (byte)(byte.Parse(s.Substring(1, 1), NumberStyles.HexNumber) * 17);
                        blue = (byte)(byte.Parse(s.Substring(2, 1), NumberStyles.HexNumber) * 17);
                        // Three- and six-digit forms carry no alpha, so they are made fully
                        // opaque.
                        alpha = 255;
                        break;
                    case 6:
                        // byte.Parse with HexNumber throws FormatException on non-hex characters.
                        // Two hex digits can't exceed 255, so the parse can't overflow.
                        red = byte.Parse(s.Substring(0, 2), NumberStyles.HexNumber);
                        green = byte.Parse(s.Substring(2, 2), NumberStyles.HexNumber);
                        blue = byte.Parse(s.Substring(4, 2), NumberStyles.HexNumber);
                        alpha = 255;
                        break;
                    case 8:
                        // Eight digits are read alpha first, matching the ToArgb output; for
                        // example "#7fff0000" gives alpha 127 and red 255.
                        alpha = byte.Parse(s.Substring(0, 2), NumberStyles.HexNumber);
                        red = byte.Parse(s.Substring(2, 2), NumberStyles.HexNumber);
                        green = byte.Parse(s.Substring(4, 2), NumberStyles.HexNumber);
                        blue = byte.Parse(s.Substring(6, 2), NumberStyles.HexNumber);
                        break;
                }

                // FromRgba takes red, green, blue and then alpha, in 0–255 units.
                color = Color.FromRgba(red, green, blue, alpha);
            }
            else
            {
                // Predefined color; use reflection
                
                var name = colorNameOrValue;
                // The name is compared case-insensitively with the invariant culture against every
                // public static field (the named colours). The first field that matches wins.
                FieldInfo[] fields = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static);
                foreach (var field in fields)
                {
                    if (
                        string.Compare(
                            field.Name,
                            name,
                            System.StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // GetValue with a null target reads a static field, which is what the
                        // named colours on Color are.
                        color = (Color)field.GetValue(null);
                        break;
                    }
                }
            }

            return color;
        }
    }
}
