/*
 * Keeps a local file cache of job photos in two sizes and downloads missing ones from the web
 * root. GetLocalFilePath and GetFileUrl map a filename and Resolution to the local cache path and
 * the matching server URL. PrefetchAsync, FetchAsync and Fetch download into that path only when
 * no local file exists, and the fetch methods then return an ImageSource for the file. Downloads
 * swallow their errors, so a failed fetch shows up as a null ImageSource. CreateTile and
 * GenerateScaledImageFile build tiles locally by resizing through a platform IImageResizer.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    public static class ImageCache
    {
        public enum Resolution { Tile, LoRes }

        public enum Priority { Normal, High }

        /// <summary>
        /// Tiles go under Photos/Cache/Tiles and low-res copies under Photos/Cache/LoRes;
        /// FileHelper chooses the root folder.
        /// </summary>
        public static string GetLocalFilePath(string filename, Resolution res)
        {
            FileHelper fileHelper = new FileHelper();

            string path = "";
            switch (res)
            {
                case Resolution.Tile:
                    path = @"Cache/Tiles";
                    break;
                case Resolution.LoRes:
                    path = @"Cache/LoRes";
                    break;
            }

            return fileHelper.GetLocalFilePath(filename, "Photos", path);
        }

        /// <summary>
        /// Builds WebRootURL/Content/Jobs/{job}/Photos/{TileLg or LoRes}/{filename}; a filename
        /// shorter than eight characters makes Substring throw.
        /// </summary>
        public static string GetFileUrl(string filename, Resolution res)
        {
            string path = "";
            string job = "";

            // Filenames are JOBNUM_LILO_SEQ.ext
            //      JOBNUM=XXXX-9999, LILO=PP or DT, SEQ=001L.  Take the Unique job ID from the first 8 chars.
            job = filename.Substring(0, 8);

            switch (res)
            {
                case Resolution.Tile:
                    path = @"TileLg";
                    break;
                case Resolution.LoRes:
                    path = @"LoRes";
                    break;
            }

            return $"{App.WebRootURL}/Content/Jobs/{job}/Photos/{path}/{filename}";
        }

        /// <summary>
        /// Errors are swallowed, so callers learn of a failure only by finding no file at
        /// localPath.
        /// </summary>
        private async static Task DownloadAsync(Uri imageUri, string localPath)
        {
            var httpClient = new HttpClient();
            httpClient.MaxResponseContentBufferSize = 256000;

            FileStream fileStream = null;
            try
            {
                using (var imageStream = await httpClient.GetStreamAsync(imageUri))
                {
                    // Create local copy
                    string localPathDirectory = Path.GetDirectoryName(localPath);
                    if (!Directory.Exists(localPathDirectory))
                    {
                        Directory.CreateDirectory(localPathDirectory);
                    }
                    fileStream = new FileStream(localPath, FileMode.OpenOrCreate, FileAccess.Write);
                    // ReadWriteStream closes both streams, so the file is complete and released
                    // once it returns.
                    ReadWriteStream(imageStream, fileStream);
                }
            }
            catch (Exception)
            {
                // A download that fails partway leaves no partial file to be taken for the image.
                if (fileStream != null)
                {
                    fileStream.Close();
                    File.Delete(localPath);
                }
            }
        }

        public async static Task PrefetchAsync(string filename, Resolution res)
        {
            // The check is case-sensitive, so "a.JPG" becomes "a.JPG.jpg".
            if(!filename.EndsWith(".jpg"))
            {
                filename += ".jpg";
            }

            FileHelper fileHelper = new FileHelper();
            string localPath = GetLocalFilePath(filename, res);
            string remotePath = GetFileUrl(filename, res);
            // An existing local file is kept as it is; only a missing one is downloaded.
            if (!fileHelper.Exists(localPath))
            {
                await DownloadAsync(new Uri(remotePath), localPath);
            }
        }

        /// <summary>
        /// Fetches a copy that is not cached yet; the download starts at once, whatever the priority.
        /// </summary>
        public static Task RequestImageAsync(string filename, Resolution res, Priority priority)
        {
            return PrefetchAsync(filename, res);
        }

        public async static Task<ImageSource> FetchAsync(string filename, Resolution res)
        {
            ImageSource returnValue = null;

            if (!filename.EndsWith(".jpg"))
            {
                filename += ".jpg";
            }

            string localPath = GetLocalFilePath(filename, res);
            if (!HasLocalCopy(filename, res))
            {
                await DownloadAsync(new Uri(GetFileUrl(filename, res)), localPath);
            }

            FileHelper fileHelper = new FileHelper();
            // After a failed download no file exists here, so null is returned.
            if(fileHelper.Exists(localPath))
            {
                returnValue = ImageSource.FromFile(localPath);
            }

            return returnValue;
        }

        public static ImageSource Fetch(string filename, Resolution res)
        {
            // Blocks the caller until any download finishes; an exception thrown inside, such as
            // from GetFileUrl, surfaces as an AggregateException from Result.
            return Task.Run<ImageSource>(async () =>
            {
                ImageSource returnValue = null;

                if (!filename.EndsWith(".jpg"))
                {
                    filename += ".jpg";
                }

                if (HasLocalCopy(filename, res))
                {
                    string localPath = GetLocalFilePath(filename, res);
                    FileHelper fileHelper = new FileHelper();
                    if (fileHelper.Exists(localPath))
                    {
                        returnValue = ImageSource.FromFile(localPath);
                    }
                }
                else
                {
                    returnValue = await FetchAsync(filename, res);
                }

                return returnValue;
            }).Result;
        }

        /// <summary>
        /// Uses the same .jpg normalization and path as the fetch methods, so all of them agree on
        /// which cache file stands for an image.
        /// </summary>
        public static bool HasLocalCopy(string filename, Resolution res)
        {
            if (!filename.EndsWith(".jpg"))
            {

                filename += ".jpg";
            }

            FileHelper fileHelper = new FileHelper();
            string localPath = GetLocalFilePath(filename, res);
            return fileHelper.Exists(localPath);
        }

        private static void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            // Copies in 256-byte chunks until Read returns 0, then closes both streams, so neither
            // can be used afterwards.
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);

            // This is a read/write loop that will run until we
            // run out of bytes to read.
            while (bytesRead > 0)
            {
                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length);
            }
            readStream.Close();
            writeStream.Close();
        }

        public static void CreateTile(string path)
        {
            FileHelper fileHelper = new FileHelper();
            // The tile keeps the input's file name, with ".jpg.thumb.jpg" cut back to ".jpg":
            // a.jpg.thumb.jpg becomes a.jpg under Photos/Cache/Tiles, the folder GetLocalFilePath
            // uses for Tile.
            string outputFile = fileHelper.GetLocalFilePath(Path.GetFileName(path), "Photos", @"Cache/Tiles").Replace(".jpg.thumb.jpg", ".jpg");
            GenerateScaledImageFile(path, outputFile, new Size(150, 150));
        }

        /// <summary>
        /// Reads the whole input file, resizes the bytes with the platform IImageResizer from
        /// DependencyService and writes the result to outputFile. The resizer decides what the
        /// default size of 0 by 0 means.
        /// </summary>
        public static void GenerateScaledImageFile(string inputFile, string outputFile, Size resolution = new Size())
        {
            Xamarin.Forms.Image img = new Xamarin.Forms.Image();
            img.Source = inputFile;

            FileHelper fileHelper = new FileHelper();
            using (FileStream inputStream = File.OpenRead(inputFile))
            {
                byte[] imageData = fileHelper.ReadAllBytes(inputStream);

                byte[] newImageData = DependencyService.Get<IImageResizer>().ResizeImage(imageData, resolution.Width, resolution.Height);
                using (MemoryStream outputStream = new MemoryStream(newImageData))
                {
                    fileHelper.WriteStream(outputStream, outputFile);
                    outputStream.Close();
                }
                inputStream.Close();
            }
        }

    }

}
