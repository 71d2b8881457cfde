/*
 * Exposes application settings as static properties, each read by key from one shared AppSettings
 * object held in ConfigSettings. Constructing an AppConfig stores its settings in that static
 * property, so every later read anywhere in the process sees the last instance's settings. Most
 * properties go through Config, which yields an empty string while no settings are set. Boolean
 * properties parse that text and fall back to false. File-system properties are built by
 * Path.Combine in layers: a volume root, then top-level folders under it, then photo folders under
 * the job folders root.
 */
using System;
using System.IO;

namespace Dravoto.Models.Lib
{
	public class AppConfig
	{
        /// <summary>
        /// Looks up a setting by property name through the AppSettings indexer. It returns "" when
        /// no settings object is set, and the indexer itself returns "" for unknown names or null
        /// values.
        /// </summary>
        private static string Config(string arg)
        {

            string value = "";

            if (ConfigSettings != null)
            {
                value = ConfigSettings[arg];
            }

            return value;
        }

        /// <summary>
        /// Shared by every static member, and replaced whenever an AppConfig is constructed or the
        /// property is set directly.
        /// </summary>
        public static AppSettings ConfigSettings { set; get; }

        public AppConfig(AppSettings settings)
        {
            ConfigSettings = settings;
        }


        /// <summary>
        /// Returns a boolean setting in normalized form and any other setting as raw text: a stored
        /// "true" or "TRUE" parses and comes back as "True", while "abc" fails the parse and is
        /// returned unchanged.
        /// </summary>
        public static string GetValue(string key)
        {
            string stringValue = "";
            bool? boolValue = AppConfig.GetBooleanValue(key);
            if (boolValue != null)
            {
                stringValue = boolValue.ToString();
            }
            else
            {
                stringValue = AppConfig.GetStringValue(key);
            }

            return stringValue;
        }

        /// <summary>
        /// Unlike Config, this indexes ConfigSettings directly, so settings must be set before the
        /// call.
        /// </summary>
        public static string GetStringValue(string key)
        {
            return ConfigSettings[key];
        }

        /// <summary>
        /// Yields null rather than false when the text is not a boolean, e.g. "" or "yes", so
        /// callers can tell a missing flag from a false one.
        /// </summary>
        public static bool? GetBooleanValue(string key)
        {
            bool? result = null;
            bool bresult = false;
            string value = ConfigSettings[key];

            if (Boolean.TryParse(value, out bresult))
            {
                result = bresult;
            }
            return result;
        }



        public static string SubscriberType
        {
            get
            {
                return Config("SubscriberType");
            }
        }

        public static bool DevicePushEnabled
        {
            get
            {
                // TryParse leaves the flag false on failure, so a missing, empty or unparseable
                // value reads as disabled; the same holds for HiResImageEnabled and HttpsOnly.
                bool isEnabled = false;
                bool.TryParse(Config("DevicePushEnabled"), out isEnabled);

                return isEnabled;
            }
        }

        public static bool HiResImageEnabled
        {
            get
            {
                bool isEnabled = false;
                bool.TryParse(Config("HiResImageEnabled"), out isEnabled);

                return isEnabled;
            }
        }

        public static bool HttpsOnly
        {
            get
            {
                bool httpsOnly = false;

                bool.TryParse(Config("HttpsOnly"), out httpsOnly);

                return httpsOnly;
            }
        }



        /// <summary>
        /// Reads the FileStoreVolume setting, not the FileStoreRoot or FileStoreVolumeDebug members
        /// of AppSettings. Every path property below starts from this value.
        /// </summary>
        public static string FileStoreRoot
        {
            get
            {
                return Config("FileStoreVolume");
            }
        }

        /// <summary>
        /// Path.Combine joins the root and the folder name, e.g. FileStoreVolume "/data" and
        /// JobFoldersFolder "jobs" give "/data/jobs". An empty folder setting yields the root
        /// itself, and a rooted folder setting replaces the root.
        /// </summary>
        public static string JobFoldersRoot
        {
            get
            {
                return Path.Combine(FileStoreRoot, Config("JobFoldersFolder"));
            }
        }

        public static string FileUploadsRoot
        {
            get
            {
                return Path.Combine(FileStoreRoot, Config("FileUploadsFolder"));
            }
        }

        public static string UploadFilesRoot
        {
            get
            {
                return Path.Combine(FileStoreRoot, Config("UploadFilesFolder"));

            }
        }


        public static string JobsWorkareaPath
        {
            get
            {
                return Path.Combine(FileStoreRoot, Config("JobsWorkareaFolder"));
            }
        }

        public static string FileUploadsQuarantine
        {
            get
            {
                return Path.Combine(FileStoreRoot, Config("FileUploadsQuarantineFolder"));
            }
        }

        public static string ImageAssetsPath
        {
            get
            {
                return Path.Combine(FileStoreRoot, Config("ImageAssetsFolder"));
            }
        }

        public static string ImportTemplatesFolder
        {
            get
            {
                return Path.Combine(FileStoreRoot, Config("ImportTemplatesFolder"));
            }
        }




        /// <summary>
        /// Photo paths sit one level deeper, under JobFoldersRoot, e.g. "/data/jobs" joined with
        /// PhotoPhotosLocalRoot. Each read recomputes the whole chain from the current settings.
        /// </summary>
        public static string PhotoPhotosLocalRoot
        {
            get
            {
                return Path.Combine(JobFoldersRoot, Config("PhotoPhotosLocalRoot"));
            }
        }

        /// <summary>
        /// Returned with any "{PhotoLog.Code}" placeholder left in place; GetOutboxPath substitutes
        /// it.
        /// </summary>
        public static string PhotoOutboxLocalPath
        {
            get
            {
                return Path.Combine(JobFoldersRoot, Config("PhotoOutboxLocalPath"));
            }
        }


        public static string PhotoExportLocalPath
        {
            get
            {
                return Path.Combine(JobFoldersRoot, Config("PhotoExportLocalPath"));
            }
        }


        public static string PhotoLoResImageLocalPath
        {
            get
            {
                return Path.Combine(JobFoldersRoot, Config("PhotoLoResImageLocalPath"));
            }
        }

        public static string PhotoHiResImageLocalPath
        {
            get
        {
                return Path.Combine(JobFoldersRoot, Config("PhotoHiResImageLocalPath"));
        }
        }


        public static string PhotoSlideImageLocalPath
        {
            get
            {
                return Path.Combine(JobFoldersRoot, Config("PhotoSlideImageLocalPath"));
            }
        }


        public static string PhotoThumbnailImageLocalPath
        {
            get
            {
                return Path.Combine(JobFoldersRoot, Config("PhotoThumbnailImageLocalPath"));
            }
        }




        public static string PhotoMetadataLocalPath
        {
            get
            {
                return Path.Combine(JobFoldersRoot, Config("PhotoMetadataLocalPath"));
            }
        }




        /// <summary>
        /// URL-path settings are returned as stored, without being combined with any root.
        /// </summary>
        public static string ImportTemplatesUrlPath
        {
            get
            {
                return Config("ImportTemplatesUrlPath");
            }
        }


        public static string ContentImagesUrlPath
        {
            get
            {
                return Config("ContentImagesUrlPath");
            }
        }


        public static string PhotoFileName
        {
            get
            {
                return Config("PhotoFileName");
            }
        }


        public static string PhotoFileFilter
        {
            get
            {
                return Config("PhotoFileFilter");
            }
        }

        public static string PhotoSetFileFilter
        {
            get
            {
                return Config("PhotoSetFileFilter");
            }
        }

        public static string PhotoLogSectionFileFilter
        {
            get
            {
                return Config("PhotoLogSectionFileFilter");
            }
        }



        public static string PhotoOutboxUrlPath
        {
            get
            {
                return Config("PhotoOutboxUrlPath");
            }
        }

        public static string PhotoHiResImageUrlPath
        {
            get
            {
                return Config("PhotoHiResImageUrlPath");
            }
        }


        public static string PhotoLoResImageUrlPath
        {
            get
            {
                return Config("PhotoLoResImageUrlPath");
            }
        }

        public static string PhotoSlideImageUrlPath
        {
            get
            {
                return Config("PhotoSlideImageUrlPath");
            }
        }


        public static string PhotoThumbnailImageUrlPath
        {
            get
            {
                return Config("PhotoThumbnailImageUrlPath");
            }
        }




        public static string PhotoExportExifCopyright
        {
            get
            {
                return Config("PhotoExportExifCopyright");
            }
        }


        public static string EMailServer
        {
            get
            {
                return Config("EMailServer");
            }
        }

        public static string EMailUser
        {
            get
            {
                return Config("EMailUser");
            }
        }

        public static string EMailSentFrom
        {
            get
            {
                return Config("EMailSentFrom");
            }
        }

        public static string EMailKey
        {
            get
            {
                return Config("EMailKey");
            }
        }





        /// <summary>
        /// Substitutes folderCode for every "{PhotoLog.Code}" in the configured outbox path before
        /// combining. For example, the setting "{PhotoLog.Code}/outbox" with folderCode "J42" gives
        /// JobFoldersRoot joined with "J42/outbox".
        /// </summary>
        public static string GetOutboxPath(string folderCode)
        {
            return Path.Combine(JobFoldersRoot, Config("PhotoOutboxLocalPath").Replace("{PhotoLog.Code}", folderCode));
        }




        /// <summary>
        /// Applies the same substitution as GetOutboxPath to the PhotoExportLocalPath setting.
        /// </summary>
        public static string GetExportPath(string folderCode)
        {
            return Path.Combine(JobFoldersRoot, Config("PhotoExportLocalPath").Replace("{PhotoLog.Code}", folderCode));
        }

    }

}
