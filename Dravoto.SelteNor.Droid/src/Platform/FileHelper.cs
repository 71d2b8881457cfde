/*
 * File-system helper registered with DependencyService for shared code. The text and listing calls
 * work in the personal documents folder. The stream, path and Exif methods work under the
 * app-specific external files directory, optionally inside a named folder and subfolder. Copy,
 * Move and WriteStream create the target's directory first, and WriteStream and Dump copy through
 * ReadWriteStream, which closes both streams when it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Dravoto.Models.Lib;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Droid.Platform;

using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Net;

using Java.IO;


[assembly: Xamarin.Forms.Dependency(typeof(FileHelper))]
namespace Dravoto.SelteNor.Droid.Platform
{

    class FileHelper : IFileHelper
    {
        public bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public void Delete(string path)
        {
            System.IO.File.Delete(path);
        }

        public void Copy(string sourcePath, string targetPath)
        {
            // The directory is the full path cut at targetPath's last separator, so /data/x/a.jpg
            // gives /data/x. A path with no separator makes LastIndexOf return -1, and Substring
            // then throws ArgumentOutOfRangeException.
            var targetDirectory = Path.GetFullPath(targetPath).Substring(0, targetPath.LastIndexOf(Path.DirectorySeparatorChar));
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            // This overload does not overwrite, so an existing target file throws IOException.
            System.IO.File.Copy(sourcePath, targetPath);
        }

        public void Move(string sourcePath, string targetPath)
        {
            var targetDirectory = Path.GetFullPath(targetPath).Substring(0, targetPath.LastIndexOf(Path.DirectorySeparatorChar));
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            System.IO.File.Move(sourcePath, targetPath);
        }


        public void WriteText(string filename, string text)
        {
            var path = GetFilePath(filename);
            System.IO.File.WriteAllText(path, text);
        }

        public string ReadText(string filename)
        {
            var path = GetFilePath(filename);
            return System.IO.File.ReadAllText(path);
        }

        public IEnumerable<string> GetFiles()
        {
            // Returns the full paths of the files in the documents folder, not bare file names.
            return Directory.GetFiles(GetDocsPath());
        }

        private string GetFilePath(string filename)
        {
            return Path.Combine(GetDocsPath(), filename);
        }

        private string GetDocsPath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// Path.Combine skips empty segments, so ("a.log", "Logs", "") gives the external files
        /// directory, then Logs, then a.log.
        /// </summary>
        public string GetLocalFilePath(string filename, string specialFolder = "", string subfolder = "")
        {
            string path = MainActivity.Instance.ApplicationContext.GetExternalFilesDir(null).AbsolutePath;
            return Path.Combine(path, specialFolder, subfolder, filename);
        }

        public void WriteStream(System.IO.Stream inStream, string outFilename, string specialFolder = "", string subfolder = "")
        {
            string localPath = GetLocalFilePath(outFilename, specialFolder, subfolder);
            try
            {
                var targetDirectory = Path.GetFullPath(localPath).Substring(0, localPath.LastIndexOf(Path.DirectorySeparatorChar));
                if (!Directory.Exists(targetDirectory))
                {
                    Directory.CreateDirectory(targetDirectory);
                }

                // Create truncates an existing file, so a shorter stream leaves none of its old bytes.
                var output = new System.IO.FileStream(localPath, System.IO.FileMode.Create, FileAccess.Write);
                // ReadWriteStream closes both inStream and output, so the caller's stream is
                // already closed when this method returns.
                ReadWriteStream(inStream, output);
                output.Close();

                // The check is case-sensitive, so .JPG files get no Exif tags. For .jpg files, two
                // fixed tags are written back into the saved file.
                if (localPath.EndsWith(".jpg"))
                {
                    var exif = new ExifInterface(localPath);
                    exif.SetAttribute("ImageDescription", "Trial And Error");
                    exif.SetAttribute("Make", "Samsung");
                    exif.SaveAttributes();
                }
            }
            catch (System.Exception ex)
            {
                var message = ex.Message;
                // Exceptions reach the caller unchanged.
                throw;
            }
        }

        public System.IO.Stream GetReadStream(string filename, string specialFolder = "", string subfolder = "")
        {
            var localPath = GetLocalFilePath(filename, specialFolder, subfolder);

            // FileMode.Open throws FileNotFoundException when the file is missing, and the caller
            // owns the returned stream and must dispose it.
            return new System.IO.FileStream(localPath, System.IO.FileMode.Open, FileAccess.Read);
        }

        public System.IO.Stream GetWriteStream(string filename, string specialFolder = "", string subfolder = "")
        {
            var localPath = GetLocalFilePath(filename, specialFolder, subfolder);

            // Unlike WriteStream, this does not create the folder, so a missing folder makes the
            // constructor throw. An existing file is truncated.
            return new System.IO.FileStream(localPath, System.IO.FileMode.Create, FileAccess.Write);
        }

        private void ReadWriteStream(System.IO.Stream readStream, System.IO.Stream writeStream)
        {
            // Copies in 256-byte chunks until Read returns 0, so a 600-byte source is written as
            // 256, 256 and 88 bytes.
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);
            // write the required bytes
            while (bytesRead > 0)
            {
                writeStream.Write(buffer, 0, bytesRead);

                bytesRead = readStream.Read(buffer, 0, Length);
            }
            readStream.Close();
            writeStream.Close();
        }


        public System.Uri GetUriFromFile(string path)
        {
            var uri = Android.Net.Uri.FromFile(new Java.IO.File(path));
            // Only the path part of the Android Uri is kept in the returned System.Uri.
            return new System.Uri(uri.Path);
        }

        public void Dump(string sourcePath, string targetPath)
        {
            // Get the Downloads directory.
            var baseFolder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);

            // Without a target file name, use the source file name in the Downloads directory.
            if (string.IsNullOrEmpty(Path.GetFileName(targetPath)))
            {
                // An empty targetPath and one ending in a separator both land here, and any
                // directory in targetPath is replaced by Downloads. For example, "/x/" with source
                // /a/b.jpg gives Downloads/b.jpg.
                targetPath = Path.Combine(baseFolder.Path, Path.GetFileName(sourcePath));
            }

            // Copy the source to the target.
            if (System.IO.File.Exists(sourcePath))
            {
                // A missing source does nothing, and errors while opening or copying are caught
                // here and not reported to the caller.
                try
                {
                    var input = new System.IO.FileStream(sourcePath, System.IO.FileMode.Open, FileAccess.Read);
                    var output = new System.IO.FileStream(targetPath, System.IO.FileMode.Create, FileAccess.Write);
                    ReadWriteStream(input, output);
                }
                catch (System.Exception ex)
                {
                    var message = ex.Message;
                }
            }
        }
    }
}
