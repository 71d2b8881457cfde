using System;
using System.Linq;
using SQLite;
using Dravoto.Models.JobModels;
using Dravoto.Models.Lib.Extensions;
using Dravoto.Models.Lib;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using Dravoto.Models.VocabularyModels;

namespace Dravoto.Models.PhotoLogModels
{
    /// <summary>
    /// A class that represents a PhotoCapture
    /// </summary>
    [Table("PhotoCapture")]
    [DataContract]
    public class PhotoCapture : INamedEntity, ICodedEntity, IChildEntity
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public PhotoCapture() { }

        #endregion

        #region Properties

        /************ PRIMARY KEY ***********************************************************/
        

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }


        /************************  CODE **********************************************************/

        private string _code = null;
        /// <summary>
        /// Gets or sets a composite code for the entity.
        /// </summary>
        /// <value>A string.</value>
        [DataMember]
        public string Code
        {
            get
            {
                // Returns the raw stored code; it is never derived from Name or parent codes here,
                // so a capture keeps whatever code it was saved with.
                return _code;
            }
            set
            {
                _code = value;
            }
        }


        /********************** NAME *********************************************************************/
        
        
        /// <summary>
        /// Gets or sets a name for the entity.
        /// </summary>
        /// <value>A string.</value>
        public string Name { get; set; }

        /********************** DEVICE CODE*************************************************************/

        /// <summary>
        /// Gets or sets the code of mobile specifier set used for this PhotoCapture
        /// </summary>
        /// <value>A string.</value>
        public string DeviceCode { get; set; }

        /********************** COMMENTS *************************************************************/

        /// <summary>
        /// Gets or sets the comments.
        /// </summary>
        /// <value>The comments.</value>
        public string Comments { get; set; }

        /********************** NOTES *************************************************************/

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        /// <value>The notes.</value>
        [DataMember]
        public string Notes { get; set; }

        [DataMember]
        public string MarkupData { get; set; }
        /// <summary>
        /// Gets if the capture has notes
        /// </summary>
        public bool HasNotes { get { return (!string.IsNullOrEmpty(Notes)); } }

        /********************** DISPLAY ORDER *************************************************************/

        /// <summary>
        /// Gets or sets a value for the display order in the Review form.
        /// </summary>
        /// <value>The display order.</value>
        public int DisplayOrder { get; set; }

        /********************** STORED -PROPOSED **********************************************/

        /// <summary>
        /// Gets or sets a intcapture number.
        /// </summary>
        /// <value>intcapture number.</value>
        public int CaptureNumber { get; set; }

        /********************* FILENAME ************************************************************/

        /// <summary>
        /// Gets or sets a image FileName.
        /// </summary>
        /// <value>image FileName.</value>
        [DataMember]
        public string FileName { get; set; }

        /************** WEB-PROPOSED **************************************/
        public string MetadataXml { get; set; }

        /*********************** REVIEWIED BY *******************************************/

        /// <summary>
        /// Gets or sets a review status.
        /// </summary>
        /// <value>The review status.</value>
        [DataMember]
        public PhotoCaptureStatus ReviewStatus { get; set; }

        /// <summary>
        /// Gets or sets the reason for the status.
        /// </summary>
        /// <value>The review status.</value>
        public string ReviewReason { get; set; }

        /// <summary>
        /// Gets or sets the reviewed by.
        /// </summary>
        /// <value>The reviewed by.</value>
        public string ReviewedBy { get; set; }

        /*********************** LAST REVIEWIED *******************************************/

        /// <summary>
        /// Gets or sets a client locat imezone value for the date and time the status was assigned.
        /// </summary>
        /// <value>A client local timezone date or null.</value>
        public Nullable<DateTime> LastReviewedDate { get; set; }

        /// <summary>
        /// Gets or sets a client locat imezone value for the date and time the status was assigned.
        /// </summary>
        /// <value>A client local timezone date or null.</value>
        public Nullable<DateTime> LastReviewedUtcDate { get; set; }

        /// <summary>
        /// Gets or sets a utc date which is the time in UTC (Coordinated Universal Time) that the Photo was taken.
        /// </summary>
        /// <value>The Utc date.</value>
        public Nullable<DateTime> ReceivedUtcDate { get; set; }

        /******************** CAPTURED DATE ******************************************/

        /// <summary>
        /// Gets or sets a date the content was captured.
        /// </summary>
        /// <value>The capture date.</value>
        [DataMember]
        public Nullable<DateTime> CapturedDate { get; set; }

        /******************** Coordinate ******************************************/

        /// <summary>
        /// Gets or sets a latitude.
        /// </summary>
        /// <value>The latitude.</value>
        [DataMember]
        public Nullable<double> Latitude { get; set; }

        /// <summary>
        /// Gets or sets a longitude value.
        /// </summary>
        /// <value>The longitude.</value>
        [DataMember]
        public Nullable<double> Longitude { get; set; }


        /******************  ORIENTATION DEVICE ********************************************/

        /// <summary>
        /// Gets or sets a pitch.
        /// </summary>
        /// <value>The pitch.</value>
        public Nullable<double> Pitch { get; set; }

        /// <summary>
        /// Gets or sets a yaw.
        /// </summary>
        /// <value>The yaw.</value>
        public Nullable<double> Yaw { get; set; }

        /// <summary>
        /// Gets or sets a roll.
        /// </summary>
        /// <value>The roll.</value>
        public Nullable<double> Roll { get; set; }

        /// <summary>
        /// Gets or sets a compass heading.
        /// </summary>
        /// <value>The compass heading.</value>
        public Nullable<double> CompassHeading { get; set; }


        /******************** EXPORT ******************************************/
        
        [DataMember]
        public int ExportRotate { get; set; }

        /******************** RECODED ******************************************/

        /// <summary>
        /// Gets or sets a value for the code assigned after a recording.
        /// </summary>
        /// <value>A string or an empty string.</value>
        public string RecodedToCode { get; set; }

        /******************** DEVICE ******************************************/

        /// <summary>
        /// Gets or sets the name of the device used to capture content.
        /// </summary>
        /// <value>The device.</value>
        public string DeviceName { get; set; }
      
        /******************** ACCESSORS ******************************************/

        [Ignore]
        public string PhotoCode
        {
            // Prefers the loaded Photo's code, because a capture read from SQLite has only PhotoId
            // and Photo stays null until it is attached.
            get
            {
                if (this.Photo != null) return this.Photo.Code;

                // We can't access the Photo object for this normally so let's parse the PhotoCapture code

                string photoCaptureCode = this.Code;
                string photoCode = "";
                // The greedy photocode group takes everything before the last "_NN_digits" tail,
                // so a code "A_B_03_240115093000" yields photocode "A_B".
                string patternPhotoCaptureCode = @"(?<photocode>.*)_(?<capturenumber>[0-9]{2,3})_(?<utc>[0-9]+)";

                // A null Code makes Regex.IsMatch throw ArgumentNullException; a non-matching code
                // returns an empty string rather than null.
                if (Regex.IsMatch(photoCaptureCode, patternPhotoCaptureCode))
                {
                    var photoCaptureRegex = new Regex(patternPhotoCaptureCode, RegexOptions.IgnoreCase);
                    photoCode = photoCaptureRegex.Match(photoCaptureCode).Result("${photocode}");
                }

                return photoCode;
            }
        }

        [Column("_photoId")]
        public int PhotoId { get; set; }

        /// <summary>
        /// Gets or sets a Photo for the entity.
        /// </summary>
        /// <value>The Photo.</value>
        [Ignore]
        public virtual Photo Photo { set; get; }

        /// <summary>
        /// Gets the lexicon of the PhotoLog that contains this PhotoCapture.
        /// </summary>
        /// <returns>A Lexicon object associated to PhotoLog.</returns>
        [Ignore]
        public virtual Lexicon Lexicon { get { return this.Photo.Lexicon; } }

        /// <summary>
        /// Gets the PhotoLog the PhotoCapture resides in.
        /// </summary>
        /// <returns>A PhotoLog object.</returns>
        [Ignore]
        public virtual PhotoLog PhotoLog { get { return this.Photo.PhotoLog; } }

        /// <summary>
        /// Gets the PhotoLogSection the PhotoCapture resides in.
        /// </summary>
        /// <returns>A PhotoLogSection object.</returns>
        [Ignore]
        public virtual PhotoLogSection PhotoLogSection { get { return this.Photo.PhotoLogSection; } }

        /// <summary>
        /// Gets the PhotoSet the PhotoCapture current resides in.
        /// </summary>
        /// <returns>A PhotoCapture object.</returns>
        [Ignore]
        public virtual PhotoSet PhotoSet { get { return this.Photo.PhotoSet; } }

        /// <summary>
        /// Returns parsed notes for display in lists. Strips out some metadata found in the notes.
        /// </summary>
        /// <returns>The formatted notes.</returns>
        private string ParsedNotes()
        {
            var displayNotes = new System.Text.StringBuilder(4000);

            var input = Notes;
            // Each note is free text followed by a
            // "<by:source;date:yyMMddHHmmss[;status:n][;overlay:...]>" stamp, the same layout
            // AddNote writes.
            var pattern = @"(?<content>[^\<]*)<by:(?<source>[^;]*);date:(?<timestamp>[0-9]{12})(;status:[\-0-9]{1,2})?(;overlay:[^\>]*)?>";

            // Text after the last stamp, or a whole Notes string with no stamp, matches nothing
            // and is dropped from the result. A null Notes throws here.
            if (Regex.IsMatch(input, pattern))
            {
                var regex = new Regex(pattern, RegexOptions.IgnoreCase);
                var matches = regex.Matches(input);

                foreach (Match match in matches)
                {
                    var noteContent = match.Result("${content}").Trim();
                    var noteSource = match.Result("${source}").Trim();
                    var noteStampDateStr = match.Result("${timestamp}").Trim();

                    // Entries with blank content or blank source are skipped, so a stamp written
                    // with an empty username never shows in this view.
                    if (!string.IsNullOrEmpty(noteContent) && !string.IsNullOrEmpty(noteSource) && !string.IsNullOrEmpty(noteStampDateStr))
                    {
                        // The two-digit year is read as 20yy, so "240115093000" becomes 15 Jan
                        // 2024 09:30:00. Month 13 or day 32 would throw
                        // ArgumentOutOfRangeException.
                        var noteStampDate = new DateTime(2000 + Convert.ToInt32(noteStampDateStr.Substring(0, 2)),
                            Convert.ToInt32(noteStampDateStr.Substring(2, 2)),
                            Convert.ToInt32(noteStampDateStr.Substring(4, 2)),
                            Convert.ToInt32(noteStampDateStr.Substring(6, 2)),
                            Convert.ToInt32(noteStampDateStr.Substring(8, 2)),
                            Convert.ToInt32(noteStampDateStr.Substring(10, 2)));

                        if (displayNotes.Length > 0) displayNotes.Append("\n");

                        // "g" is the current culture's short date and short time, so seconds are
                        // dropped and the layout follows the device locale.
                        displayNotes.Append(string.Format("{0} ({1} {2:g})", noteContent, noteSource, noteStampDate));
                    }
                }
            }
            return displayNotes.ToString();
        }

        /// <summary>
        /// Unlike ParsedNotes, this accepts null or empty input and returns "", and notes without
        /// any "&lt;by:" stamp come back unchanged.
        /// </summary>
        public static string PrettyFormatNotes(string notes)
        {
            string prettyNotes = "";

            if (!string.IsNullOrEmpty(notes))
            {
                if (notes.Contains("<by:"))
                {
                    var displayNotes = new System.Text.StringBuilder(4000);

                    var input = notes;
                    var pattern = @"(?<content>[^\<]*)<by:(?<source>[^;]*);date:(?<timestamp>[0-9]{12})(;status:[\-0-9]{1,2})?(;overlay:[^\>]*)?>";

                    if (Regex.IsMatch(input, pattern))
                    {
                        var regex = new Regex(pattern, RegexOptions.IgnoreCase);
                        var matches = regex.Matches(input);

                        foreach (Match match in matches)
                        {
                            var noteContent = match.Result("${content}").Trim();
                            var noteSource = match.Result("${source}").Trim();
                            // A blank source is replaced with "appuser" so that entries written
                            // with no username still appear, unlike in ParsedNotes.
                            if (string.IsNullOrEmpty(noteSource)) noteSource = "appuser";
                            var noteStampDateStr = match.Result("${timestamp}").Trim();

                            if (!string.IsNullOrEmpty(noteContent) && !string.IsNullOrEmpty(noteSource) && !string.IsNullOrEmpty(noteStampDateStr))
                            {
                                var noteStampDate = new DateTime(2000 + Convert.ToInt32(noteStampDateStr.Substring(0, 2)),
                                    Convert.ToInt32(noteStampDateStr.Substring(2, 2)),
                                    Convert.ToInt32(noteStampDateStr.Substring(4, 2)),
                                    Convert.ToInt32(noteStampDateStr.Substring(6, 2)),
                                    Convert.ToInt32(noteStampDateStr.Substring(8, 2)),
                                    Convert.ToInt32(noteStampDateStr.Substring(10, 2)));

                                if (displayNotes.Length > 0) displayNotes.Append("\n");

                                displayNotes.Append(string.Format("{0} ({1} {2:g})", noteContent, noteSource, noteStampDate));
                            }
                        }
                    }

                    prettyNotes = displayNotes.ToString();
                }
                else
                {
                    prettyNotes = notes;
                }
            }

            return prettyNotes;
        }

        /// <summary>
        /// Adds a formatted note to the PhotoCapture Notes string which serves as a log 
        /// for notes history and source.
        /// </summary>
        /// <param name="newNote">Contains the note.</param>
        /// <param name="username">The user adding the note.</param>
        /// <returns>A note formatted to display to the user.</returns>
        public string AddNote(int status, string newNote, string overlayMetadata, string username, DateTime serverTimestamp, DateTime clientTimestamp, ref string stampedNote)
        {
            string displayNote = "";

            if (!string.IsNullOrEmpty(newNote))
            {
                // The stamp uses clientTimestamp in yyMMddHHmmss, matching the 12-digit timestamp
                // the parsers expect. Status 0 and an empty overlay are left out of the stamp.
                stampedNote = string.Format("{0}<by:{1};date:{2:yyMMddHHmmss}", newNote, username, clientTimestamp) +
                    (status == 0 ? "" : string.Format(";status:{0}", status)) +
                    (string.IsNullOrEmpty(overlayMetadata) ? "" : string.Format(";overlay:{0}", overlayMetadata)) +
                    ">";

                // The returned display text uses the default DateTime format with seconds, so it
                // can differ from what PrettyFormatNotes later shows for the same note.
                displayNote = string.Format("{0} ({1} {2})", newNote, username, clientTimestamp);

                if (string.IsNullOrEmpty(Notes))
                {
                    Notes = stampedNote;
                }
                else
                {
                    // Stamps are appended with no separator; the parsers rely on each stamp's
                    // closing ">" to split one entry from the next.
                    Notes += stampedNote;
                }
            }

            // Update capture review status/reason, last reviewed in case there was 
            // any change while this note was being added/inserted into PhotoCapture record

            LastReviewedUtcDate = serverTimestamp;
            // The review fields are updated even when newNote is empty, so an empty note still
            // records the reviewer and time and clears ReviewReason.
            LastReviewedDate = clientTimestamp;
            ReviewedBy = username;
            ReviewReason = newNote;

            return displayNote;
        }

        /// <summary>
        /// Adds this object to the parent collection.
        /// </summary>
        /// <param name="parent">The parent objec this object belongs to.</param>
        public void AddTo(IParentEntity parent)
        {
            // Captures are attached through the Parent setter, not through AddTo or RemoveFrom.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes this object from the parent collection.
        /// </summary>
        /// <param name="parent">The parent objec this object belongs to.</param>
        public void RemoveFrom(IParentEntity parent)
        {
            throw new NotSupportedException();
        }

        /******************** EXPORTS ******************************************/

        /// <summary>
        /// Generates an export filename based on logic and variables in the Photo
        /// Used for creating Exports of PhotoCaptures using templates specified by 
        /// the Photo objeect.
        /// </summary>
        /// <returns>The string.</returns>
        [Ignore]
        public string ExportFileName
        {
            get
            {
                string exportFileName;
                // Needs Photo to be loaded; a capture with a null Photo throws
                // NullReferenceException here.
                if (!string.IsNullOrEmpty(this.Photo.ExportFileName))
                {
                    // This PhotoCapture is part of a set so it should have been assigned a series filename
                    exportFileName = this.Photo.ExportFileName;
                }
                else {
                    // Otherwise get the export filename from the photo's template
                    exportFileName = this.Photo.GetExportFileNameFromTemplate();
                }

                // Check for tokens in the filename
                var rgx = new Regex("({[^}]*})", RegexOptions.IgnoreCase);
                // Distinct keeps each token once, because Replace already swaps every occurrence
                // of a token in a single call.
                string[] tokens = rgx.Matches(exportFileName).Cast<Match>().Select(m => m.Value).Distinct().ToArray<string>();

                // Remove the tokens with known values {#}, {datetaken}, {site.code} and {job.sitecompleteddate}
                if (tokens.Count() > 0)
                {
                    foreach (string t in tokens)
                    {
                        string code = this.Code;
                        string captureNumber = "";
                        string utc = "";
                        // Parsed again on each token, with the same layout as PhotoCode. If the
                        // code does not match, captureNumber and utc stay "", and {#} or a
                        // datetaken fallback then throws FormatException or
                        // ArgumentOutOfRangeException.
                        string pattern = @"(?<photocode>.*)_(?<capturenumber>[0-9]{2,3})_(?<utc>[0-9]+)";

                        if (Regex.IsMatch(code, pattern))
                        {
                            var r = new Regex(pattern, RegexOptions.IgnoreCase);
                            captureNumber = r.Match(code).Result("${capturenumber}");
                            utc = r.Match(code).Result("${utc}");
                            // A 14-digit stamp carries a four-digit year; dropping the first two
                            // digits leaves yyMMddHHmmss, so "20240115093000" becomes
                            // "240115093000".
                            if (utc.Length == 14) utc = utc.Substring(2);
                        }

                        string tc = t.ToLower();

                        if (tc.Contains("datetaken") || tc.Contains("job.sitecompleteddate"))
                        {
                            // The default uses underscores instead of colons so the time can
                            // appear in a file name, e.g. "Jan 15, 2024 9_30_00 AM".
                            string tFormat = "MMM d, yyyy h_mm_ss tt";

                            if (tc.Contains(":"))
                            {
                                // "{datetaken:yyyyMMdd}" gives the format "yyyyMMdd". A format
                                // that itself contains ':' is cut at the second colon.
                                tFormat = t.Substring(1, t.Length - 2).Split(':')[1];
                            }

                            string dateTaken = "";
                            if (tc.Contains("datetaken"))
                            {
                                if (!string.IsNullOrEmpty(MetadataXml))
                                {
                                    // EXIF metadata, when present, takes precedence over the time
                                    // stamp embedded in the code.
                                    dateTaken = CaptureMetadata.CreateFromXmlString(this.MetadataXml).ExifProperties.DateTaken.ToString(tFormat);
                                }
                                else
                                {
                                    int year = 2000 + int.Parse(utc.Substring(0, 2)),
                                    month = int.Parse(utc.Substring(2, 2)),
                                    day = int.Parse(utc.Substring(4, 2)),
                                    hour = int.Parse(utc.Substring(6, 2)),
                                    minute = int.Parse(utc.Substring(8, 2)),
                                    second = int.Parse(utc.Substring(10, 2));

                                    DateTime photoCaptureUtcDate = new DateTime(year, month, day, hour, minute, second);
                                    // The code's stamp is treated as UTC and converted to the
                                    // device's local time, so the same capture can produce
                                    // different names on devices in different time zones.
                                    dateTaken = photoCaptureUtcDate.ToLocalTime().ToString(tFormat);
                                }
                            }
                            else if (this.Photo.Job.CompletedUtcDate.HasValue)
                            {
                                // When the job has no completed date, the token is replaced with
                                // "" rather than left in the name.
                                dateTaken = this.Photo.Job.CompletedUtcDate.Value.ToString(tFormat);
                            }

                            exportFileName = exportFileName.Replace(t, dateTaken);
                        }
                        else if (tc == "{#}")
                        {
                            // The {#} token is one-based: capture number "03" becomes "4".
                            exportFileName = exportFileName.Replace(t, (1 + int.Parse(captureNumber)).ToString());
                        }
                        else if (tc == "{site.code}")
                        {
                            // Needs Photo.Site to be loaded. Any unrecognised token is left in the
                            // name as written.
                            exportFileName = exportFileName.Replace(t, this.Photo.Site.Code);
                        }
                    }
                }

                return exportFileName;
            }
        }

        #endregion

        #region IChildEntity

        // These implementations help with multiple inheritance

        [Ignore]
        public int ParentId { get { return this.PhotoId; } }

        [Ignore]
        public IEntity Parent { get { return this.Photo; }
            set {
                // A parent that is not a Photo leaves Photo null, and reading Photo.Id on the next
                // line then throws NullReferenceException.
                this.Photo = value as Photo;
                this.PhotoId = this.Photo.Id;
            }
        }



        #endregion

    }
}
