/*
 * Contract for platform file access: resolving local paths, checking existence, deleting, copying,
 * moving, reading and writing text, listing files, and opening streams. The path and stream
 * methods take optional specialFolder and subfolder arguments, which each implementation resolves.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dravoto.Models.Lib
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename, string specialFolder = "", string subfolder = "");

        bool Exists(string filename);

        void Delete(string filename);

        void Copy(string sourcePath, string targetPath);

        void Move(string sourcePath, string targetPath);

        void WriteText(string filename, string text);

        string ReadText(string filename);

        /// <summary>
        /// Unlike the stream methods, GetFiles takes no folder or subfolder argument.
        /// </summary>
        IEnumerable<string> GetFiles();

        void WriteStream(Stream inStream, string outFilename, string specialFolder = "", string subfolder = "");

        Stream GetReadStream(string filename, string specialFolder = "", string subfolder = "");

        Stream GetWriteStream(string filename, string specialFolder = "", string subfolder = "");

        Uri GetUriFromFile(string path);
    }
}
