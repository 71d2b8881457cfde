/*
 * Reads EXIF metadata from an image file or stream into a flat set of properties. Each constructor
 * opens an ExifReader and runs the general, camera, GPS and image readers in turn. Each reader
 * copies a tag into its property only when GetTagValue reports success, so missing tags leave
 * properties at defaults such as 0, null or DateTime.MinValue. Any exception that escapes a reader
 * is swallowed by the constructor, which returns a partly filled object instead of an error. GPS
 * coordinates arrive as degree, minute and second triples and are folded into signed decimal
 * degrees, and nested Rational and GPSRational types pack such values as integer numerator and
 * denominator pairs in byte form; ExifProperties_Old repeats the same members with its own date
 * parsing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Dravoto.Models.Lib
{
    /// <summary>
    /// Filled once per image by a constructor; every property has a public setter, so values can
    /// also be assigned or corrected afterwards.
    /// </summary>
    public class ExifProperties
    {
        /// <summary>
        /// Stays DateTime.MinValue when the original-capture tag is absent or does not parse in the
        /// expected format.
        /// </summary>
        public DateTime DateTaken { get; set; }

        /// <summary>
        /// Null when the tag is missing.
        /// </summary>
        public string ImageUniqueID { get; set; }

        /// <summary>
        /// Taken from the PixelXDimension tag rather than from decoded image data; 0 when the tag
        /// is absent.
        /// </summary>
        public uint XPixels { get; set; }

        public uint YPixels { get; set; }

        public double XResolution { get; set; }

        public double YResolution { get; set; }

        public ushort BitsPerSample { get; set; }

        public ushort Compression { get; set; }

        public ushort ResolutionUnit { get; set; }

        public ushort ColorSpace { get; set; }

        public string Make { get; set; }

        public string Model { get; set; }

        public double FNumber { get; set; }

        public double ExposureTime { get; set; }

        /// <summary>
        /// A 0 here and in the properties below can mean a missing or unreadable tag as well as a
        /// real zero reading, since nothing tells the two apart.
        /// </summary>
        public ushort ISOSpeed { get; set; } = 0;

        public double ExposureBias { get; set; } = 0.0;

        public double FocalLength { get; set; } = 0.0;

        public double MaxAperture { get; set; } = 0;

        public double Aperture { get; set; } = 0;

        public ushort MeteringMode { get; set; } = 0;

        public ushort FlashMode { get; set; } = 0;

        public ushort FocalLengthIn35mmFilm { get; set; } = 0;

        public ushort ExposureProgram { get; set; } = 0;

        public ushort LightSource { get; set; } = 0;

        public double BrightnessValue { get; set; } = 0;

        public ushort WhiteBalance { get; set; } = 0;

        /// <summary>
        /// Signed decimal degrees: positive only when the reference is exactly "E", negative for
        /// any other reference.
        /// </summary>
        public double GPSLongitude { get; set; } = 0;

        /// <summary>
        /// Signed decimal degrees: positive only when the reference is exactly "N", negative
        /// otherwise.
        /// </summary>
        public double GPSLatitude { get; set; } = 0;

        /// <summary>
        /// Copied as read from the GPSAltitude tag; no reference tag is consulted for its sign.
        /// </summary>
        public double GPSAltitude { get; set; } = 0;

        /// <summary>
        /// Opens the file read-only and parses it at once; any exception from opening the file or
        /// building the reader leaves every property at its default instead of reaching the caller.
        /// </summary>
        public ExifProperties(string fileName)
        {
            try
            {
                // The using block disposes the reader whether the readers finish or throw.
                using (var reader = new ExifReader(File.Open(fileName, FileMode.Open, FileAccess.Read)))
                {
                    // The readers run in this order, and an exception in one stops the ones after
                    // it; the general reader skips a malformed date and GPS reading catches its
                    // own errors, so only the camera reader can cut the image reader short.
                    ReadGeneralProperties(reader);
                    ReadCameraProperties(reader);
                    ReadGPSProperties(reader);
                    ReadImageProperties(reader);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs the same sequence as the file constructor over a caller-supplied stream, disposing
        /// the reader when parsing ends and swallowing any exception the same way.
        /// </summary>
        public ExifProperties(Stream stream)
        {
            try
            {
                using (var reader = new ExifReader(stream))
                {
                    ReadGeneralProperties(reader);
                    ReadCameraProperties(reader);
                    ReadGPSProperties(reader);
                    ReadImageProperties(reader);
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Leaves every property at its initial value, for callers that assign the properties
        /// themselves.
        /// </summary>
        public ExifProperties()
        {
        }

        /// <summary>
        /// Copies image-level tags one at a time; a false return from GetTagValue leaves only that
        /// property at its current value, and the remaining tags are still tried.
        /// </summary>
        private void ReadImageProperties(ExifReader reader)
        {
            string imageUniqueID;
            if (reader.GetTagValue(ExifTags.ImageUniqueID, out imageUniqueID))
            {
                this.ImageUniqueID = imageUniqueID;
            }

            UInt32 xPixels;
            if (reader.GetTagValue(ExifTags.PixelXDimension, out xPixels))
            {
                this.XPixels = xPixels;
            }

            UInt32 yPixels;
            if (reader.GetTagValue(ExifTags.PixelYDimension, out yPixels))
            {
                this.YPixels = yPixels;
            }

            Double xResolution;
            // Both resolutions are read as doubles; the unit they are measured in comes from the
            // separate ResolutionUnit tag read below.
            if (reader.GetTagValue(ExifTags.XResolution, out xResolution))
            {
                this.XResolution = xResolution;
            }

            Double yResolution;
            if (reader.GetTagValue(ExifTags.YResolution, out yResolution))
            {
                this.YResolution = yResolution;
            }

            UInt16 bitsPerSample;
            if (reader.GetTagValue(ExifTags.BitsPerSample, out bitsPerSample))
            {
                this.BitsPerSample = bitsPerSample;
            }

            UInt16 compression;
            if (reader.GetTagValue(ExifTags.Compression, out compression))
            {
                this.Compression = compression;
            }

            UInt16 resolutionUnit;
            if (reader.GetTagValue(ExifTags.ResolutionUnit, out resolutionUnit))
            {
                this.ResolutionUnit = resolutionUnit;
            }

            UInt16 colorSpace;
            if (reader.GetTagValue(ExifTags.ColorSpace, out colorSpace))
            {
                this.ColorSpace = colorSpace;
            }
        }

        /// <summary>
        /// Has no try block of its own, so an exception from any GetTagValue call here ends the
        /// method at that tag, and the properties already set above it keep their values.
        /// </summary>
        private void ReadCameraProperties(ExifReader reader)
        {
            string make;
            if (reader.GetTagValue(ExifTags.Make, out make))
            {
                this.Make = make;
            }

            string model;
            if (reader.GetTagValue(ExifTags.Model, out model))
            {
                this.Model = model;
            }

            Double fNumber;
            if (reader.GetTagValue(ExifTags.FNumber, out fNumber))
            {
                this.FNumber = fNumber;
            }

            Double exposureTime;
            if (reader.GetTagValue(ExifTags.ExposureTime, out exposureTime))
            {
                this.ExposureTime = exposureTime;
            }

            // ISO is read as a 16-bit unsigned value, so it is limited to the range 0 to 65535.
            UInt16 isoSpeed;
            if (reader.GetTagValue(ExifTags.ISOSpeed, out isoSpeed))
            {
                this.ISOSpeed = isoSpeed;
            }

            Double exposureBias;
            if (reader.GetTagValue(ExifTags.ExposureBiasValue, out exposureBias))
            {
                this.ExposureBias = exposureBias;
            }

            Double focalLength;

            if (reader.GetTagValue(ExifTags.FocalLength, out focalLength))
            {
                this.FocalLength = focalLength;
            }

            Double aperture;
            // ApertureValue and MaxApertureValue are stored as read, apart from FNumber, with no
            // conversion between them.
            if (reader.GetTagValue(ExifTags.ApertureValue, out aperture))
            {
                this.Aperture = aperture;
            }

            Double maxAperture;
            if (reader.GetTagValue(ExifTags.MaxApertureValue, out maxAperture))
            {
                this.MaxAperture = maxAperture;
            }

            UInt16 meteringMode;
            if (reader.GetTagValue(ExifTags.MeteringMode, out meteringMode))
            {
                this.MeteringMode = meteringMode;
            }

            UInt16 flashMode;
            // The Flash tag is kept as its raw numeric code, undecoded.
            if (reader.GetTagValue(ExifTags.Flash, out flashMode))
            {
                this.FlashMode = flashMode;
            }

            UInt16 focalLengthIn35mmFilm;
            if (reader.GetTagValue(ExifTags.FocalLengthIn35mmFilm, out focalLengthIn35mmFilm))
            {
                this.FocalLengthIn35mmFilm = focalLengthIn35mmFilm;
            }

            UInt16 exposureProgram;
            if (reader.GetTagValue(ExifTags.ExposureProgram, out exposureProgram))
            {
                this.ExposureProgram = exposureProgram;
            }

            UInt16 lightSource;
            if (reader.GetTagValue(ExifTags.LightSource, out lightSource))
            {
                this.LightSource = lightSource;
            }

            Double brightnessValue;
            if (reader.GetTagValue(ExifTags.BrightnessValue, out brightnessValue))
            {
                this.BrightnessValue = brightnessValue;
            }

            UInt16 whiteBalance;
            if (reader.GetTagValue(ExifTags.WhiteBalance, out whiteBalance))
            {
                this.WhiteBalance = whiteBalance;
            }
        }

        /// <summary>
        /// Reads only the original capture time; no other date tag is consulted.
        /// </summary>
        private void ReadGeneralProperties(ExifReader reader)
        {
            // The capture date is expected as "yyyy:MM:dd HH:mm:ss", e.g. "2020:05:17 14:03:09".
            string dateString;
            DateTime dateTaken;
            // A shorter string, a non-number or an impossible date leaves DateTaken at its default,
            // and the other readers still run.
            if (reader.GetTagValue(ExifTags.DateTimeOriginal, out dateString)
                && DateTime.TryParseExact(dateString, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTaken))
            {
                // The parsed value has DateTimeKind.Unspecified, since the string carries no
                // offset and DateTimeStyles.None adds none.
                this.DateTaken = dateTaken;
            }
        }

        private void ReadExposureProperties(ExifReader reader)
        {

        }

        /// <summary>
        /// Turns hemisphere letters and degree-minute-second tags into signed decimal degrees;
        /// latitude, longitude and altitude share one try block, so a failure in latitude also
        /// skips longitude and altitude.
        /// </summary>
        private void ReadGPSProperties(ExifReader reader)
        {
            try
            {
                object valueObject;
                double altitude;
                string gpsReference;
                // Both the hemisphere letter and the coordinate must be present; with either
                // missing, GPSLatitude stays 0.
                if (reader.GetTagValue(ExifTags.GPSLatitudeRef, out gpsReference) && reader.GetTagValue(ExifTags.GPSLatitude, out valueObject))
                {
                    // The coordinate is expected as a double array of degrees, minutes and
                    // seconds; a value of another type throws InvalidCastException and one with
                    // fewer than three items throws IndexOutOfRangeException, both caught below.
                    var values = (double[])valueObject;
                    double degrees = values[0];
                    double minutes = values[1];
                    double seconds = values[2];
                    // Example: "N" with [40, 26, 46.302] gives 40 + 26/60 + 46.302/3600 = 40 +
                    // 0.433333 + 0.012862 = 40.446195, and "S" with the same triple gives
                    // -40.446195.
                    this.GPSLatitude = (gpsReference == "N" ? 1.0 : -1.0) * (degrees + minutes / 60.0 + seconds / 3600.0);
                }
                if (reader.GetTagValue(ExifTags.GPSLongitudeRef, out gpsReference) && reader.GetTagValue(ExifTags.GPSLongitude, out valueObject))
                {
                    var values = (double[])valueObject;
                    double degrees = values[0];
                    double minutes = values[1];
                    double seconds = values[2];
                    // The comparison is exact and case-sensitive, so "e" or "E " yields a negative
                    // longitude.
                    this.GPSLongitude = (gpsReference == "E" ? 1.0 : -1.0) * (degrees + minutes / 60.0 + seconds / 3600.0);
                }
                // Read even when latitude or longitude were absent, but skipped if either of those
                // threw.
                if (reader.GetTagValue(ExifTags.GPSAltitude, out altitude))
                {
                    this.GPSAltitude = altitude;
                }
            }
            catch (Exception ex)
            {

            }
        }


        #region GPS classes

        /// <summary>
        /// Holds a fraction as a signed 32-bit numerator and denominator; the byte form puts the
        /// numerator in bytes 0 to 3 and the denominator in bytes 4 to 7, in the machine's byte
        /// order from BitConverter.
        /// </summary>
        public class Rational
        {
            public int _num;
            public int _denom;
            public byte[] bytes;

            /// <summary>
            /// Fills the byte form as well as the two numbers; for example (5, 1) gives 05 00 00 00
            /// 01 00 00 00 on a little-endian machine.
            /// </summary>
            public Rational(int numerator, int denominator)
            {
                _num = numerator;
                _denom = denominator;
                bytes = new byte[8];
                BitConverter.GetBytes(_num).CopyTo(bytes, 0);
                BitConverter.GetBytes(_denom).CopyTo(bytes, 4);
            }
            /// <summary>
            /// Reads the first eight bytes as numerator then denominator in machine byte order;
            /// fewer than eight bytes makes Array.Copy throw, and any extra bytes are ignored.
            /// </summary>
            public Rational(byte[] _bytes)
            {
                byte[] numeratorBytes = new byte[4];
                byte[] denominatorBytes = new byte[4];

                Array.Copy(_bytes, 0, numeratorBytes, 0, 4);
                Array.Copy(_bytes, 4, denominatorBytes, 0, 4);

                _num = BitConverter.ToInt32(numeratorBytes, 0);
                _denom = BitConverter.ToInt32(denominatorBytes, 0);
            }

            /// <summary>
            /// The division is done in doubles, so a zero denominator gives infinity or NaN instead
            /// of throwing; the result is rounded to five decimals, e.g. 1/3 gives 0.33333.
            /// </summary>
            public double ToDouble()
            {
                return Math.Round(Convert.ToDouble(_num) / Convert.ToDouble(_denom), 5);
            }
        }

        /// <summary>
        /// Packs an angle as three whole-number rationals for degrees, minutes and seconds, or
        /// unpacks such a 24-byte block; the sign of the angle is not kept.
        /// </summary>
        public class GPSRational
        {
            public Rational _degrees;
            public Rational _minutes;
            public Rational _seconds;
            public ulong[] ulongs;
            public byte[] bytes;
            double angleInDegrees;

            /// <summary>
            /// Worked through for -122.4194: the absolute value 122.4194 gives degrees 122,
            /// decMinutes 0.4194, minutes (int)25.164 = 25, decSeconds 0.4194 - 25/60 = 0.002733,
            /// and seconds (int)(9.84 + 0.5) = 10, so 122 degrees 25 minutes 10 seconds.
            /// </summary>
            public GPSRational(double angleInDeg)
            {
                angleInDeg = Math.Abs(angleInDeg);
                int degrees = (int)angleInDeg;
                double decMinutes = angleInDeg - degrees;
                int minutes = (int)(decMinutes * 60);
                double decSeconds = decMinutes - minutes / 60.0;
                // Adding 0.5 before truncating rounds the seconds to the nearest whole number,
                // while degrees and minutes are simply truncated.
                int seconds = (int)((decSeconds * 3600) + .5);

                int denominator = 1;
                _degrees = new Rational(degrees, denominator);
                _minutes = new Rational(minutes, denominator);
                _seconds = new Rational(seconds, denominator);

                // Rebuilt from the whole-number parts, so precision below one second is lost: the
                // example above gives 122 + 25/60 + 10/3600 = 122.419444 rather than 122.4194.
                angleInDegrees = _degrees.ToDouble() + _minutes.ToDouble() / 60 + _seconds.ToDouble() / 3600;

                // Three four-byte numerator and denominator pairs in the order degrees, minutes,
                // seconds, each with denominator 1 and in machine byte order.
                bytes = new byte[24];
                BitConverter.GetBytes(degrees).CopyTo(bytes, 0);
                BitConverter.GetBytes(denominator).CopyTo(bytes, 4);
                BitConverter.GetBytes(minutes).CopyTo(bytes, 8);
                BitConverter.GetBytes(denominator).CopyTo(bytes, 12);
                BitConverter.GetBytes(seconds).CopyTo(bytes, 16);
                BitConverter.GetBytes(denominator).CopyTo(bytes, 20);

                ulongs = new ulong[3] { 0x0000000100000000UL + (uint)degrees, 0x0000000100000000UL + (uint)minutes, 1000 * (0x0000000100000000UL + (uint)seconds) };
            }

            /// <summary>
            /// Reads degrees, minutes and seconds as consecutive 8-byte rationals; Array.Copy needs
            /// at least 24 bytes and the final CopyTo allows at most 24, so only an array of
            /// exactly 24 bytes succeeds.
            /// </summary>
            public GPSRational(byte[] _bytes)
            {
                byte[] degreeNum = new byte[8];
                byte[] minuteNum = new byte[8];
                byte[] secondNum = new byte[8];

                Array.Copy(_bytes, 0, degreeNum, 0, 8);
                Array.Copy(_bytes, 8, minuteNum, 0, 8);
                Array.Copy(_bytes, 16, secondNum, 0, 8);

                _degrees = new Rational(degreeNum);
                _minutes = new Rational(minuteNum);
                _seconds = new Rational(secondNum);

                // Unlike the double constructor, fractional parts survive here; for example,
                // seconds stored as 4630/100 add 46.3/3600.
                angleInDegrees = _degrees.ToDouble() + _minutes.ToDouble() / 60 + _seconds.ToDouble() / 3600;

                bytes = new byte[24];
                _bytes.CopyTo(bytes, 0);
            }
        }
        #endregion
    }

    /// <summary>
    /// Has only a parameterless constructor, so its readers are never called and its properties
    /// stay at their defaults unless set directly.
    /// </summary>
    public class ExifProperties_Old
    {
        public DateTime DateTaken { get; set; }

        public string ImageUniqueID { get; set; }

        public UInt32 XPixels { get; set; }

        public UInt32 YPixels { get; set; }

        public Double XResolution { get; set; }

        public Double YResolution { get; set; }

        public UInt16 BitsPerSample { get; set; }

        public UInt16 Compression { get; set; }

        public UInt16 ResolutionUnit { get; set; }

        public UInt16 ColorSpace { get; set; }

        public string Make { get; set; }

        public string Model { get; set; }

        public Double FNumber { get; set; }

        public Double ExposureTime { get; set; }

        public UInt16 ISOSpeed { get; set; } = 0;

        public Double ExposureBias { get; set; } = 0.0;

        public Double FocalLength { get; set; } = 0.0;

        public Double MaxAperture { get; set; } = 0;

        public Double Aperture { get; set; } = 0;

        public UInt16 MeteringMode { get; set; } = 0;

        public UInt16 FlashMode { get; set; } = 0;

        public UInt16 FocalLengthIn35mmFilm { get; set; } = 0;

        public UInt16 ExposureProgram { get; set; } = 0;

        public UInt16 LightSource { get; set; } = 0;

        public Double BrightnessValue { get; set; } = 0;

        public UInt16 WhiteBalance { get; set; } = 0;

        public double GPSLongitude { get; set; } = 0;

        public double GPSLatitude { get; set; } = 0;
        public double GPSAltitude { get; set; } = 0;

        public ExifProperties_Old()
        {
        }


        #region Readers
        /// <summary>
        /// Copies the same image tags as ExifProperties.ReadImageProperties, one at a time.
        /// </summary>
        private void ReadImageProperties(ExifReader reader)
        {
            string imageUniqueID;
            if (reader.GetTagValue(ExifTags.ImageUniqueID, out imageUniqueID))
            {
                this.ImageUniqueID = imageUniqueID;
            }

            UInt32 xPixels;
            if (reader.GetTagValue(ExifTags.PixelXDimension, out xPixels))
            {
                this.XPixels = xPixels;
            }

            UInt32 yPixels;
            if (reader.GetTagValue(ExifTags.PixelYDimension, out yPixels))
            {
                this.YPixels = yPixels;
            }

            Double xResolution;
            if (reader.GetTagValue(ExifTags.XResolution, out xResolution))
            {
                this.XResolution = xResolution;
            }

            Double yResolution;
            if (reader.GetTagValue(ExifTags.YResolution, out yResolution))
            {
                this.YResolution = yResolution;
            }

            UInt16 bitsPerSample;
            if (reader.GetTagValue(ExifTags.BitsPerSample, out bitsPerSample))
            {
                this.BitsPerSample = bitsPerSample;
            }

            UInt16 compression;
            if (reader.GetTagValue(ExifTags.Compression, out compression))
            {
                this.Compression = compression;
            }

            UInt16 resolutionUnit;
            if (reader.GetTagValue(ExifTags.ResolutionUnit, out resolutionUnit))
            {
                this.ResolutionUnit = resolutionUnit;
            }

            UInt16 colorSpace;
            if (reader.GetTagValue(ExifTags.ColorSpace, out colorSpace))
            {
                this.ColorSpace = colorSpace;
            }
        }

        /// <summary>
        /// Copies the same camera tags as ExifProperties.ReadCameraProperties, with no try block,
        /// so a throwing tag ends the method at that point.
        /// </summary>
        private void ReadCameraProperties(ExifReader reader)
        {
            string make;
            if (reader.GetTagValue(ExifTags.Make, out make))
            {
                this.Make = make;
            }

            string model;
            if (reader.GetTagValue(ExifTags.Model, out model))
            {
                this.Model = model;
            }

            Double fNumber;
            if (reader.GetTagValue(ExifTags.FNumber, out fNumber))
            {
                this.FNumber = fNumber;
            }

            Double exposureTime;
            if (reader.GetTagValue(ExifTags.ExposureTime, out exposureTime))
            {
                this.ExposureTime = exposureTime;
            }

            UInt16 isoSpeed;
            if (reader.GetTagValue(ExifTags.ISOSpeed, out isoSpeed))
            {
                this.ISOSpeed = isoSpeed;
            }

            Double exposureBias;
            if (reader.GetTagValue(ExifTags.ExposureBiasValue, out exposureBias))
            {
                this.ExposureBias = exposureBias;
            }

            Double focalLength;

            if (reader.GetTagValue(ExifTags.FocalLength, out focalLength))
            {
                this.FocalLength = focalLength;
            }

            Double aperture;
            if (reader.GetTagValue(ExifTags.ApertureValue, out aperture))
            {
                this.Aperture = aperture;
            }

            Double maxAperture;
            if (reader.GetTagValue(ExifTags.MaxApertureValue, out maxAperture))
            {
                this.MaxAperture = maxAperture;
            }

            UInt16 meteringMode;
            if (reader.GetTagValue(ExifTags.MeteringMode, out meteringMode))
            {
                this.MeteringMode = meteringMode;
            }

            UInt16 flashMode;
            if (reader.GetTagValue(ExifTags.Flash, out flashMode))
            {
                this.FlashMode = flashMode;
            }

            UInt16 focalLengthIn35mmFilm;
            if (reader.GetTagValue(ExifTags.FocalLengthIn35mmFilm, out focalLengthIn35mmFilm))
            {
                this.FocalLengthIn35mmFilm = focalLengthIn35mmFilm;
            }

            UInt16 exposureProgram;
            if (reader.GetTagValue(ExifTags.ExposureProgram, out exposureProgram))
            {
                this.ExposureProgram = exposureProgram;
            }

            UInt16 lightSource;
            if (reader.GetTagValue(ExifTags.LightSource, out lightSource))
            {
                this.LightSource = lightSource;
            }

            Double brightnessValue;
            if (reader.GetTagValue(ExifTags.BrightnessValue, out brightnessValue))
            {
                this.BrightnessValue = brightnessValue;
            }

            UInt16 whiteBalance;
            if (reader.GetTagValue(ExifTags.WhiteBalance, out whiteBalance))
            {
                this.WhiteBalance = whiteBalance;
            }
        }

        /// <summary>
        /// Splits the date by hand instead of using TryParseExact, so malformed input throws rather
        /// than being skipped.
        /// </summary>
        private void ReadGeneralProperties(ExifReader reader)
        {
            string dateString;
            if (reader.GetTagValue(ExifTags.DateTimeOriginal, out dateString))
            {
                // Splitting on colons and spaces turns "2019:12:31 23:59:58" into six parts: year,
                // month, day, hour, minute and second.
                string[] dateStringParts = dateString.Split(new[] { ':', ' ' });
                // A short string throws IndexOutOfRangeException, a non-numeric part or an extra
                // space throws FormatException, and an impossible date throws
                // ArgumentOutOfRangeException; none of these is caught here.
                this.DateTaken = new DateTime(int.Parse(dateStringParts[0]), int.Parse(dateStringParts[1]), int.Parse(dateStringParts[2]), int.Parse(dateStringParts[3]), int.Parse(dateStringParts[4]), int.Parse(dateStringParts[5]));
            }
        }

        private void ReadExposureProperties(ExifReader reader)
        {

        }

        /// <summary>
        /// Uses the same hemisphere sign rule and degree-minute-second sum as
        /// ExifProperties.ReadGPSProperties.
        /// </summary>
        private void ReadGPSProperties(ExifReader reader)
        {
            try
            {
                object valueObject;
                double altitude;
                string gpsReference;
                if (reader.GetTagValue(ExifTags.GPSLatitudeRef, out gpsReference) && reader.GetTagValue(ExifTags.GPSLatitude, out valueObject))
                {
                    var values = (double[])valueObject;
                    double degrees = values[0];
                    double minutes = values[1];
                    double seconds = values[2];
                    this.GPSLatitude = (gpsReference == "N" ? 1.0 : -1.0) * (degrees + minutes / 60.0 + seconds / 3600.0);
                }
                if (reader.GetTagValue(ExifTags.GPSLongitudeRef, out gpsReference) && reader.GetTagValue(ExifTags.GPSLongitude, out valueObject))
                {
                    var values = (double[])valueObject;
                    double degrees = values[0];
                    double minutes = values[1];
                    double seconds = values[2];
                    this.GPSLongitude = (gpsReference == "E" ? 1.0 : -1.0) * (degrees + minutes / 60.0 + seconds / 3600.0);
                }
                if (reader.GetTagValue(ExifTags.GPSAltitude, out altitude))
                {
                    this.GPSAltitude = altitude;
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region GPS classes

        /// <summary>
        /// Same numerator and denominator layout and rounding as ExifProperties.Rational.
        /// </summary>
        public class Rational
        {
            public int _num;
            public int _denom;
            public byte[] bytes;

            public Rational(int numerator, int denominator)
            {
                _num = numerator;
                _denom = denominator;
                bytes = new byte[8];
                BitConverter.GetBytes(_num).CopyTo(bytes, 0);
                BitConverter.GetBytes(_denom).CopyTo(bytes, 4);
            }
            public Rational(byte[] _bytes)
            {
                byte[] numeratorBytes = new byte[4];
                byte[] denominatorBytes = new byte[4];

                Array.Copy(_bytes, 0, numeratorBytes, 0, 4);
                Array.Copy(_bytes, 4, denominatorBytes, 0, 4);

                _num = BitConverter.ToInt32(numeratorBytes, 0);
                _denom = BitConverter.ToInt32(denominatorBytes, 0);
            }

            public double ToDouble()
            {
                return Math.Round(Convert.ToDouble(_num) / Convert.ToDouble(_denom), 5);
            }
        }

        /// <summary>
        /// Same 24-byte packing as ExifProperties.GPSRational, without the ulongs array.
        /// </summary>
        public class GPSRational
        {
            public Rational _degrees;
            public Rational _minutes;
            public Rational _seconds;
            public byte[] bytes;
            double angleInDegrees;

            public GPSRational(double angleInDeg)
            {
                angleInDeg = Math.Abs(angleInDeg);
                int degrees = (int)angleInDeg;
                double decMinutes = angleInDeg - degrees;
                // For 45.5 degrees: degrees 45, decMinutes 0.5, minutes 30, decSeconds 0, and
                // seconds (int)0.5 = 0.
                int minutes = (int)(decMinutes * 60);
                double decSeconds = decMinutes - minutes / 60.0;
                int seconds = (int)((decSeconds * 3600) + .5);

                int denominator = 1;
                _degrees = new Rational(degrees, denominator);
                _minutes = new Rational(minutes, denominator);
                _seconds = new Rational(seconds, denominator);

                angleInDegrees = _degrees.ToDouble() + _minutes.ToDouble() / 60 + _seconds.ToDouble() / 3600;

                bytes = new byte[24];
                BitConverter.GetBytes(degrees).CopyTo(bytes, 0);
                BitConverter.GetBytes(denominator).CopyTo(bytes, 4);
                BitConverter.GetBytes(minutes).CopyTo(bytes, 8);
                BitConverter.GetBytes(denominator).CopyTo(bytes, 12);
                BitConverter.GetBytes(seconds).CopyTo(bytes, 16);
                BitConverter.GetBytes(denominator).CopyTo(bytes, 20);
            }

            public GPSRational(byte[] _bytes)
            {
                byte[] degreeNum = new byte[8];
                byte[] minuteNum = new byte[8];
                byte[] secondNum = new byte[8];

                Array.Copy(_bytes, 0, degreeNum, 0, 8);
                Array.Copy(_bytes, 8, minuteNum, 0, 8);
                Array.Copy(_bytes, 16, secondNum, 0, 8);

                _degrees = new Rational(degreeNum);
                _minutes = new Rational(minuteNum);
                _seconds = new Rational(secondNum);

                angleInDegrees = _degrees.ToDouble() + _minutes.ToDouble() / 60 + _seconds.ToDouble() / 3600;

                bytes = new byte[24];
                _bytes.CopyTo(bytes, 0);

            }
        }
        #endregion
    }
}
