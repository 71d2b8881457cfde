using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace Dravoto.Models.Lib
{
    /// <summary>
    /// The EXIF tags that ExifProperties reads: the directory (IFD) in the high word, the tag number
    /// in the low word.
    /// </summary>
    public enum ExifTags
    {
        Make = (IFD.IFD0 << 16) | 0x010F,
        Model = (IFD.IFD0 << 16) | 0x0110,
        BitsPerSample = (IFD.IFD0 << 16) | 0x0102,
        Compression = (IFD.IFD0 << 16) | 0x0103,
        XResolution = (IFD.IFD0 << 16) | 0x011A,
        YResolution = (IFD.IFD0 << 16) | 0x011B,
        ResolutionUnit = (IFD.IFD0 << 16) | 0x0128,
        ExposureTime = (IFD.EXIF << 16) | 0x829A,
        FNumber = (IFD.EXIF << 16) | 0x829D,
        ExposureProgram = (IFD.EXIF << 16) | 0x8822,
        // The ISO speed as cameras write it (ISOSpeedRatings, a SHORT).
        ISOSpeed = (IFD.EXIF << 16) | 0x8827,
        DateTimeOriginal = (IFD.EXIF << 16) | 0x9003,
        ApertureValue = (IFD.EXIF << 16) | 0x9202,
        BrightnessValue = (IFD.EXIF << 16) | 0x9203,
        ExposureBiasValue = (IFD.EXIF << 16) | 0x9204,
        MaxApertureValue = (IFD.EXIF << 16) | 0x9205,
        MeteringMode = (IFD.EXIF << 16) | 0x9207,
        LightSource = (IFD.EXIF << 16) | 0x9208,
        Flash = (IFD.EXIF << 16) | 0x9209,
        FocalLength = (IFD.EXIF << 16) | 0x920A,
        ColorSpace = (IFD.EXIF << 16) | 0xA001,
        PixelXDimension = (IFD.EXIF << 16) | 0xA002,
        PixelYDimension = (IFD.EXIF << 16) | 0xA003,
        WhiteBalance = (IFD.EXIF << 16) | 0xA403,
        FocalLengthIn35mmFilm = (IFD.EXIF << 16) | 0xA405,
        ImageUniqueID = (IFD.EXIF << 16) | 0xA420,
        GPSLatitudeRef = (IFD.GPS << 16) | 0x0001,
        GPSLatitude = (IFD.GPS << 16) | 0x0002,
        GPSLongitudeRef = (IFD.GPS << 16) | 0x0003,
        GPSLongitude = (IFD.GPS << 16) | 0x0004,
        GPSAltitude = (IFD.GPS << 16) | 0x0006
    }

    /// <summary>
    /// Reads the EXIF tags of a JPEG stream with MetadataExtractor; disposing it closes the stream.
    /// </summary>
    public sealed class ExifReader : IDisposable
    {
        private readonly Stream _stream;
        private readonly IReadOnlyList<MetadataExtractor.Directory> _directories;

        public ExifReader(Stream stream)
        {
            _stream = stream;
            _directories = ImageMetadataReader.ReadMetadata(stream);
        }

        /// <summary>
        /// False and default(T) when the tag is absent; a value that can't be had as T throws.
        /// Rationals read as double, and an array of rationals (GPS degrees, minutes, seconds) as
        /// double[].
        /// </summary>
        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            result = default(T);
            var tagType = (int)tag & 0xFFFF;
            MetadataExtractor.Directory directory;
            switch ((IFD)((int)tag >> 16))
            {
                case IFD.IFD0: directory = _directories.OfType<ExifIfd0Directory>().FirstOrDefault(); break;
                case IFD.EXIF: directory = _directories.OfType<ExifSubIfdDirectory>().FirstOrDefault(); break;
                default: directory = _directories.OfType<GpsDirectory>().FirstOrDefault(); break;
            }
            if (directory == null || !directory.ContainsTag(tagType))
            {
                return false;
            }
            object value = directory.GetObject(tagType);
            if (value is Rational rational)
            {
                value = rational.ToDouble();
            }
            else if (value is Rational[] rationals)
            {
                value = rationals.Select(r => r.ToDouble()).ToArray();
            }
            else if (value is StringValue || value is byte[])
            {
                value = directory.GetString(tagType)?.TrimEnd('\0');
            }
            result = value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T));
            return true;
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
