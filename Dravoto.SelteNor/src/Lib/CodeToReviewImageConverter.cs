/*
 * Resolves a capture code to a low-resolution image for review. It tries the image cache first,
 * then thumbnail files in the Transfer folders. If neither has the image, it returns a blank icon
 * and starts a background cache fetch, using the capture's IsImageLoading flag to mark the fetch
 * as running. A non-empty parameter or a non-string value always gives the blank icon.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Globalization;

using Xamarin.Forms;

using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.Pages;
using Dravoto.SelteNor.Data;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.Lib
{
    public class CodeToReviewImageConverter : IValueConverter
    {
        private const string BlankIconId = "Dravoto.SelteNor.Images.blank.dark.rest.png";

        public static CodeToReviewImageConverter    Instance
        {
            get; private set;
        }

        static CodeToReviewImageConverter()
        {
            Instance = new CodeToReviewImageConverter();
        }

        public object   Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource img = ImageSource.FromResource(BlankIconId, (Assembly)null);

            string param = "";

            if (parameter != null)
            {
                param = parameter as string;
            }

            if (value is string)
            {
                string  code = (string)value;

                if (string.IsNullOrEmpty(param))
                {
                    // Check if in cache
                    if (ImageCache.HasLocalCopy(code, ImageCache.Resolution.LoRes))
                    {
                        img = ImageCache.Fetch(code, ImageCache.Resolution.LoRes);
                    }
                    else
                    {
                        FileHelper  helper = new FileHelper();
                        // Thumbnail names come from the code, so code ABC gives ABC.jpg.thumb.jpg;
                        // the Sent folder is checked before Outbox.
                        string      filename = code + ".jpg.thumb.jpg";
                        string      localFilePath = helper.GetLocalFilePath(filename, "Transfer", "Sent");

                        if ( !helper.Exists(localFilePath))
                        {
                            localFilePath = helper.GetLocalFilePath(filename, "Transfer", "Outbox");
                        }

                        if ( helper.Exists(localFilePath))
                        {
                            img = ImageSource.FromFile(localFilePath);
                        }
                        else
                        {
                            // Finds the capture by code in the current photo log; with no match,
                            // no fetch starts and the blank icon stays.
                            ViewPhotoCapture    cap = App.ViewPhotoLog.AllPhotoCaptures.Find(e => { return e.Code == code; });

                            // The IsImageLoading check keeps repeated conversions of the same
                            // capture from starting a second fetch while one is still running.
                            if (cap != null && !cap.IsImageLoading)
                            {
                                cap.IsImageLoading = true;

                                Task.Run(() =>
                                {
                                    // Runs off the calling thread; the fetched image is not used
                                    // here, and this Convert call still returns the blank icon.
                                    ImageCache.Fetch(code, ImageCache.Resolution.LoRes);

                                    // Clearing the flag lets a later conversion start another
                                    // fetch if the image is still unavailable.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        cap.IsImageLoading = false;
                                    });
                                });
                            }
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
