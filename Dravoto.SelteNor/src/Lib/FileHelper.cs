/*
 * Implements IFileHelper by forwarding most calls to the platform's own IFileHelper, obtained from
 * DependencyService. Only three members do their own work: GetFiles strips each returned path to
 * its file name, ReadAllBytes copies a stream into a byte array, and CreateImageFile opens a new
 * file directly with System.IO.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dravoto.Models.Lib;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    class FileHelper : Dravoto.Models.Lib.IFileHelper
    {
        /// <summary>
        /// Resolved once when a FileHelper is constructed, so the platform implementation must be
        /// registered by then. Otherwise DependencyService.Get returns null and every forwarded
        /// call throws NullReferenceException.
        /// </summary>
        private IFileHelper fileHelper = Xamarin.Forms.DependencyService.Get<Dravoto.Models.Lib.IFileHelper>();

        public string GetLocalFilePath(string filename, string specialFolder = "", string subfolder = "")
        {
            return fileHelper.GetLocalFilePath(filename, specialFolder, subfolder);
        }

        public bool Exists(string filename)
        {
            return fileHelper.Exists(filename);
        }

        public void Delete(string filename)
        {
            fileHelper.Delete(filename);
        }

        public void Copy(string sourcePath, string targetPath)
        {
            fileHelper.Copy(sourcePath, targetPath);
        }

        public void Move(string sourcePath, string targetPath)
        {
            fileHelper.Move(sourcePath, targetPath);
        }

        public void WriteText(string filename, string text)
        {
            fileHelper.WriteText(filename, text);
        }

        public string ReadText(string filename)
        {
            return fileHelper.ReadText(filename);
        }

        public IEnumerable<string> GetFiles()
        {
            // Example: a platform path "/data/files/a.jpg" becomes "a.jpg". Files with the same
            // name in different folders would appear as duplicate entries.
            var files = new List<string>();
            var filePaths = fileHelper.GetFiles();
            foreach (var file in filePaths)
            {
                files.Add(Path.GetFileName(file)); // only return file name, not complete path
            }
            return files;
        }

        public void WriteStream(
            Stream stream,
            string filename,
            string specialFolder = "",
            string subfolder = "")
        {
            fileHelper.WriteStream(stream, filename, specialFolder, subfolder);
        }

        public Stream GetReadStream(string filename, string specialFolder = "", string subfolder = "")
        {
            return fileHelper.GetReadStream(filename, specialFolder, subfolder);
        }

        public Stream GetWriteStream(string filename, string specialFolder = "", string subfolder = "")
        {
            return fileHelper.GetWriteStream(filename, specialFolder, subfolder);
        }

        public byte[] ReadAllBytes(Stream input)
        {
            // Copies in 16 KiB chunks from the stream's current position until Read returns 0 at
            // end of stream. The input stream is left open for the caller to dispose.
            byte[] buffer = new byte[16*1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        public System.Uri GetUriFromFile(string path)
        {
            return fileHelper.GetUriFromFile(path);
        }

        public FileStream CreateImageFile(string path)
        {
            // FileMode.CreateNew throws IOException if the file already exists. The caller owns
            // the returned stream and must dispose it.
            return File.Open(path, FileMode.CreateNew, FileAccess.Write);
        }
    }
}
