/*
 * Holds the raw configuration values as public properties and lets callers read any of them as
 * text by property name. The indexer finds the property by reflection on the runtime type, so each
 * property name doubles as a setting key for AppConfig.
 */
using System.Reflection;


namespace Dravoto.Models.Lib
{
	public class AppSettings
	{
        #region Common
        public string SubscriberType { get; set; }
        public bool DevicePushEnabled { get; set; }
        public bool HiResImageEnabled { get; set; }
        /// <summary>
        /// Booleans come out of the indexer as "True" or "False", which bool.TryParse in AppConfig
        /// reads back.
        /// </summary>
        public bool HttpsOnly { get; set; }

        #endregion


        #region File Store

        /// <summary>
        /// FileStoreRoot and FileStoreVolumeDebug can be read through the indexer, but AppConfig's
        /// FileStoreRoot reads FileStoreVolume instead.
        /// </summary>
        public string FileStoreRoot { get; set; }
        public string FileStoreVolumeDebug { get; set; }
        public string FileStoreVolume { get; set; }
        public string JobFoldersFolder { get; set; }
        public string FileUploadsFolder { get; set; }
        public string UploadFilesFolder { get; set; }
        public string JobsWorkareaFolder { get; set; }
        public string FileUploadsQuarantineFolder { get; set; }
        public string ImageAssetsFolder { get; set; }
        public string ImportTemplatesFolder { get; set; }
        public string PhotosSubfolder { get; set; }

        #endregion



        #region Photo

        public string PhotoPhotosLocalRoot { get; set; }
        /// <summary>
        /// May contain a "{PhotoLog.Code}" placeholder that AppConfig.GetOutboxPath replaces;
        /// GetExportPath does the same for PhotoExportLocalPath.
        /// </summary>
        public string PhotoOutboxLocalPath { get; set; }
        public string PhotoExportLocalPath { get; set; }
        public string PhotoLoResImageLocalPath { get; set; }
        public string PhotoHiResImageLocalPath { get; set; }
        public string PhotoSlideImageLocalPath { get; set; }
        public string PhotoThumbnailImageLocalPath { get; set; }
        public string PhotoMetadataLocalPath { get; set; }
        public string ImportTemplatesUrlPath { get; set; }
        public string ContentImagesUrlPath { get; set; }
        public string PhotoFileName { get; set; }
        public string PhotoFileFilter { get; set; }
        public string PhotoSetFileFilter { get; set; }
        public string PhotoLogSectionFileFilter { get; set; }

        public string PhotoOutboxUrlPath { get; set; }
        public string PhotoHiResImageUrlPath { get; set; }
        public string PhotoLoResImageUrlPath { get; set; }
        public string PhotoSlideImageUrlPath { get; set; }
        public string PhotoThumbnailImageUrlPath { get; set; }
        #endregion


        #region PhotoExport
        public string PhotoExportExifCopyright { get; set; }
        #endregion


        #region Mail
        public string EMailServer { get; set; }
        public string EMailUser { get; set; }
        public string EMailSentFrom { get; set; }
        public string EMailKey { get; set; }
        #endregion




        #region Indexer

        /// <summary>
        /// Returns "" both for a name that matches no public property and for a property whose
        /// value is null. Matching is by exact name: this["HttpsOnly"] gives "True" when that flag
        /// is set, but this["httpsonly"] gives "".
        /// </summary>
        public string this[string index]
        {
            get
            {
                string value = "";
                var prop = this.GetType().GetRuntimeProperty(index);

                if (prop != null)
                {
                    value = prop.GetValue(this)?.ToString() ?? "";
                }
                return value;

            }
        }

        #endregion
    }
}
