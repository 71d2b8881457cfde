/*
 * Resolves a code to a tile-sized image, with the converter parameter choosing the mode. With no
 * parameter, the code is a capture, and its tile file under Photos/Cache/Tiles is used when
 * present. CaptureTile fetches the capture's tile through the image cache. A parameter starting
 * with PhotoTile treats the code as a photo and uses its last character to pick one of the photo's
 * three newest captures. Camera placeholder resources stand in when there is no file or capture;
 * any other parameter or a non-string value gives the blank icon.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;

using Xamarin.Forms;

using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.Pages;
using Dravoto.SelteNor.Data;

namespace Dravoto.SelteNor.Lib
{
    public class CodeToTileImageConverter : IValueConverter
    {
        private const string BlankIconId = "Dravoto.SelteNor.Images.blank.dark.rest.png";
        private const string CameraInverseTileId = "Dravoto.SelteNor.Images.CameraNormalInverse.png";
        private const string CameraNormalTileId = "Dravoto.SelteNor.Images.CameraNormal.png";
        private const string CameraSeriesTileId = "Dravoto.SelteNor.Images.CameraSeries.png";

        public static CodeToTileImageConverter  Instance
        {
            get; private set;
        }

        static CodeToTileImageConverter()
        {
            Instance = new CodeToTileImageConverter();
        }

        public object   Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource     img = ImageSource.FromResource(BlankIconId, (Assembly)null);
            string          param = "";

            if (parameter != null)
            {
                param = parameter as string;
            }

            if (value is string)
            {
                string      code = (string)value;

                if (string.IsNullOrEmpty(param))
                {
                    // An empty FileName skips the disk check and shows the plain camera tile.
                    if (!string.IsNullOrEmpty(CapturesRepository.Get(code).FileName))
                    {
                        FileHelper  helper = new FileHelper();
                        string      imgPath = helper.GetLocalFilePath(code + ".jpg", "Photos", "Cache/Tiles");
                        if (helper.Exists(imgPath))
                        {
                            img = ImageSource.FromFile(imgPath);
                        }
                        else
                        {
                            img = ImageSource.FromResource(CameraNormalTileId);
                        }
                    }
                    else
                    {
                        img = ImageSource.FromResource(CameraNormalTileId);
                    }
                }
                else
                {
                    if (param.StartsWith("PhotoTile"))
                    {
                        // The code is a photo code here; dbPhoto is used without a null check, so
                        // the lookup must find a photo.
                        Photo   dbPhoto = PhotosRepository.Get(code);

                        // A photo whose CaptureCount is zero skips the capture search and gets the
                        // series or normal camera tile, chosen by IsSeries.
                        if (dbPhoto.CaptureCount > 0)
                        {
                            // The last character of the parameter selects the slot, so a parameter
                            // ending in 0 takes the third-newest capture.
                            char        c = param[param.Length - 1];
                            // Captures are matched by ParentId and kept in list order, so the last
                            // entries count as the newest.
                            List<PhotoCapture>  captures = App.CurrentPhotoLog.AllPhotoCaptures.FindAll(e => { return e.ParentId == dbPhoto.Id; });
                            PhotoCapture        first = null;
                            PhotoCapture        second = null;
                            PhotoCapture        third = null;

                            // Find the latest captures linked to the photo
                            if (captures.Count > 0)
                            {
                                // With fewer than three captures, the missing slots repeat the
                                // newest: for captures [A, B], first is B, second is A and third
                                // falls back to B.
                                first = captures[captures.Count - 1];
                                second = first;
                                third = first;

                                if (captures.Count > 1) { second = captures[captures.Count - 2]; }
                                if (captures.Count > 2) { third = captures[captures.Count - 3]; } else { third = first; }

                                // '0' shows the third-newest capture, '1' the second-newest, and
                                // '2' or any other character the newest.
                                switch (c)
                                {
                                    case '0':
                                        img = ImageCache.Fetch(third.Code, ImageCache.Resolution.Tile);
                                        break;
                                    case '1':
                                        img = ImageCache.Fetch(second.Code, ImageCache.Resolution.Tile);
                                        break;
                                    case '2':
                                    default:
                                        img = ImageCache.Fetch(first.Code, ImageCache.Resolution.Tile);
                                        break;
                                }
                            }
                            else
                            {
                                // Reached when CaptureCount is positive but the current photo log
                                // holds no matching capture; it gives the same placeholder as a
                                // zero count.
                                img = ImageSource.FromResource(dbPhoto.IsSeries ? CameraSeriesTileId : CameraNormalTileId, (Assembly)null);
                            }
                        }
                        else
                        {
                            img = ImageSource.FromResource(dbPhoto.IsSeries ? CameraSeriesTileId : CameraNormalTileId, (Assembly)null);
                        }
                    }
                    else if (param == "CaptureTile")
                    {
                        // CaptureTile reads the tile through the image cache rather than the file
                        // path used with no parameter, and again only when FileName is set.
                        if (!string.IsNullOrEmpty(CapturesRepository.Get(code).FileName))
                        {
                            img = ImageCache.Fetch(code, ImageCache.Resolution.Tile);
                        }
                        else
                        {
                            img = ImageSource.FromResource(CameraNormalTileId, (Assembly)null);
                        }
                    }
                }
            }

            return img;
        }
        public object   ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
