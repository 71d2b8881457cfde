/*
 * Records one capture event as public fields: device, photo code, position, orientation, free text
 * and EXIF data. It saves and loads these fields as XML through SerializeHelper, and the XmlRoot
 * attribute names the root element and its namespace for XML serialization.
 */
using System;
using SQLite;
using System.Xml.Serialization;
using Dravoto.Models.Lib;


namespace Dravoto.Models.Lib
{
    [System.Xml.Serialization.XmlRootAttribute("CaptureMetadata", Namespace = "http://www.photolog.example", IsNullable = false)]
    public class CaptureMetadata
    {

        public CaptureEventType EventType;

        public DateTime EventTimestamp;

        public DateTime EventUtcTimestamp;

        public string DeviceCode;

        public string PhotoCode;

        public string Title;

        public string Subject;

        public string Author;


        public double Longitude;

        public double Latitude;

        public double Altitude;

        public double Pitch;

        public double Yaw;

        public double Roll;

        public double CompassHeading;

        public string Notes;

        public string BarcodeContent;

        public string OtherContent;


        public ExifProperties ExifProperties;


        /// <summary>
        /// Writes only when the extension is ".xml" in any letter case; any other extension makes
        /// the call do nothing.
        /// </summary>
        public void SaveToFile(string filePath)
        {
            if (System.IO.Path.GetExtension(filePath).ToLower() == ".xml")
            {
                SerializeHelper.WriteToXmlFile<CaptureMetadata>(this, filePath);
            }

        }

        /// <summary>
        /// Returns null without reading the file when the extension is not ".xml".
        /// </summary>
        public static CaptureMetadata CreateFromFile(string filePath)
        {
            CaptureMetadata newObject = null;

            if (System.IO.Path.GetExtension(filePath).ToLower() == ".xml")
            {

                newObject = (CaptureMetadata)SerializeHelper.ReadFromXmlFile(typeof(CaptureMetadata), filePath);
            }


            return newObject;
        }

        public static CaptureMetadata CreateFromXmlString(string xml)
        {

            return (CaptureMetadata)SerializeHelper.CreateFromXmlString(typeof(CaptureMetadata), xml);

        }
    }
}
