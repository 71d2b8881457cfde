/*
 * Holds app-wide flags and three settings bundles, and saves or loads them with a format chosen
 * from the file extension. Save and Load work as a pair. Only a path ending in .xml, compared
 * case-insensitively, is written or read through SerializeHelper. A .txt path or any other
 * extension is accepted but does nothing.
 */
using System;
using System.Xml.Serialization;

using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.Pages.PageSettings;
using Dravoto.SelteNor.Lib.Extensions;
using Dravoto.Models.Lib;

namespace Dravoto.SelteNor.Lib
{
    [XmlRoot("AppState", IsNullable = false)]
    public class AppState
    {
        public bool CanUploadHighResolution;
        public bool CanCreateJob;
        public bool IsPushEnabled;

        public ResumeBundle     ResumeBundle;
        public UIBundle         UIBundle;
        public RegisterBundle   RegisterBundle;

        public void Save(string filePath)
        {
            switch (System.IO.Path.GetExtension(filePath).ToLower())
            {
                case ".xml":
                    SerializeHelper.WriteToXmlFile(this, filePath);
                    break;
                case ".txt":
                    break;
            }
        }
        public static AppState Load(string filePath)
        {
            // Stays null unless the path ends in .xml, so callers get null for .txt or any other
            // extension.
            AppState state = null;
            switch (System.IO.Path.GetExtension(filePath).ToLower())
            {
                case ".xml":
                    state = (AppState)SerializeHelper.ReadFromXmlFile(typeof(AppState), filePath);
                    break;
                case ".txt":
                    break;
            }

            return state;
        }
    }
}
