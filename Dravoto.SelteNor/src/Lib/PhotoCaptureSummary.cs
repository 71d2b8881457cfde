/*
 * A flat summary of one photo capture: it holds references to the parent Photo and to the capture,
 * plus display fields. Two values are derived on every read. PhotoCode trims the capture Code.
 * CapturedDateTime parses CapturedDate from "/Date(millis±hhmm)" text into a DateTime.
 */
using System;
using System.Text.RegularExpressions;
using Dravoto.Models.PhotoLogModels;

namespace Dravoto.SelteNor.Lib
{
    public class PhotoCaptureSummary
    {
        public Photo ParentPhoto { get; set; }
        public PhotoCapture InnerCapture { get; set; }

        public string Code { get; set; }
        public string PhotoCode
        {
            get
            {
                // Cuts from three characters before the last underscore to the end. For example,
                // "PHOTO001_2" has its last '_' at 8, so Remove(5) gives "PHOTO". A null Code, a
                // Code without an underscore, or one with fewer than three characters before its
                // last underscore makes this throw.
                return this.Code.Remove(this.Code.LastIndexOf('_') - 3);
            }
        }
        public DateTime? CapturedUtcDate { get; set; }
        public string CapturedDate { get; set; }
        public DateTime? CapturedDateTime
        {
            get
            {
                DateTime? res = null;

                // Any exception inside the try, including one from a null CapturedDate, returns
                // DateTime.MinValue; text that does not match returns null, so callers can tell
                // the two apart.
                try
                {
                    string input = CapturedDate;
                    // Group 1 is milliseconds since 1970-01-01, group 2 the signed offset hours,
                    // group 3 the two offset-minute digits.
                    string pattern = @"/Date\(([0-9]*)([+|-][0-9]{1,2})([0-9]{2})\)";
                    if (Regex.IsMatch(input, pattern))
                    {
                        Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
                        // Each match overwrites res, so the last match in the text wins.
                        foreach (Match m in r.Matches(input))
                        {
                            string millis = m.Groups[1].Value;
                            int offsetHours = int.Parse(m.Groups[2].Value);
                            // The minutes take the sign of the hours: -0330 is three and a half hours back.
                            int offsetMins = int.Parse(m.Groups[2].Value.Substring(0, 1) + m.Groups[3].Value);

                            // For example, "/Date(86400000+0100)" adds one day and one hour,
                            // giving 1970-01-02 01:00.
                            DateTime temp = new DateTime(1970, 1, 1);
                            temp = temp.AddMilliseconds(long.Parse(millis));
                            temp = temp.AddHours(offsetHours);
                            res = temp.AddMinutes(offsetMins);
                        }
                    }
                }
                catch (Exception)
                {
                    // Reached when a number does not parse or is out of range, e.g. a millisecond
                    // count too large for a long.
                    res = DateTime.MinValue;
                }

                return res;
            }
        }

        public string FileName { get; set; }
        public PhotoCaptureStatus Status { get; set; }
        public string ShortName { get; set; }
        public string LongName { get; set; }
        public string FullName { get; set; }
        public string GroupName { get; set; }
        public string SectionName { get; set; }
        public int ExportRotate { get; set; }

        public string Notes { get; set; }
        /// <summary>
        /// Recomputed from Notes on every read; nothing is cached.
        /// </summary>
        public string FormattedNotes { get { return PhotoCapture.PrettyFormatNotes(Notes); } }
    }
}
