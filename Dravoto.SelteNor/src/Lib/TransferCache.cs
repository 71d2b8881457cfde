/*
 * Keeps a local outbox of files waiting to be sent and a sent folder where they go after upload.
 * Files are moved into the outbox; an upload run then walks the outbox and sends each file through
 * CmdCentralWSClient. Files the service accepts are moved into Sent, and progress goes to an
 * optional IProgress reporter and to the FileUploaded event. A flag stops a second run from
 * starting while one is active. Static counters and file lists are shared between the upload run
 * and the summary members, and they are refreshed by rescanning the outbox.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Linq;
using Dravoto.SelteNor.Services;
using Xamarin.Forms;
using System.Web;
using Xamarin.Essentials;

namespace Dravoto.SelteNor.Lib
{
    /// <summary>
    /// Event data naming the path of a file just handled; the parameterless constructor leaves
    /// Filepath null.
    /// </summary>
    public class FileUploadedEventArgs : EventArgs
    {
        public FileUploadedEventArgs() { }

        public FileUploadedEventArgs(string filepath) { Filepath = filepath; }

        public string Filepath { get; private set; }
    }

    internal static class TransferCache
    {
        public const string OutboxDirectory = "Transfer/Outbox";
        public const string SentDirectory = "Transfer/Sent";

        /// <summary>
        /// Shared helper used to build the outbox and sent paths.
        /// </summary>
        private static FileHelper _fileHelper = new FileHelper();

        /// <summary>
        /// Raised once for each existing file of an outbox run, carrying the path the file had in
        /// the outbox before any move to Sent.
        /// </summary>
        public static event FileUploadedEventHandler FileUploaded = null;

        public static void NotifyFileUploaded(string filepath) => FileUploaded?.Invoke(new FileUploadedEventArgs(filepath));

        /// <summary>
        /// Stored by the parameterless StartUploadOutboxFilesAsync overload and used by the run
        /// that follows; calling the pattern overload directly reuses whichever reporter was stored
        /// last, and a null reporter turns reports off.
        /// </summary>
        private static IProgress<UploadBytesProgress> _progressReporter;
        #region --- Outbox file management ------------------------

        private static string[] OutboxPhotoFiles { get; set; }
        private static string[] OutboxMetadataFiles { get; set; }
        private static string[] OutboxHiresFiles { get; set; }

        /// <summary>
        /// Sum of the xml, thumbnail and jpeg files found by the last RefreshOutboxFilesLists in
        /// the outbox root, not a count of every file there.
        /// </summary>
        public static long OutboxFileCount { get; private set; }

        private static long OutboxPhotoBytes { get; set; }
        private static long OutboxMetadataBytes { get; set; }
        private static long OutboxHiresBytes { get; set; }
        private static long OutboxTotalBytes { get; set; }

        private static DateTime UploadStartTime { get; set; }
        private static long UploadedFileCount { get; set; }
        private static long UploadedFileBytes { get; set; }
        private static long UploadTotalBytes { get; set; }
        /// <summary>
        /// Fraction from 0 to 1 of the current run's bytes sent so far, not a value out of 100.
        /// </summary>
        public static double UploadedPercentage { get; set; }

        public static string OutboxFilesSummary
        {
            get
            {
                // Rescans the outbox on every read, so the summary matches the current files but
                // costs three directory listings each time.
                RefreshOutboxFilesLists();

                return GetFormattedFilesSummary(
                     OutboxPhotoFiles,
                     OutboxHiresFiles,
                     OutboxMetadataFiles,
                     OutboxPhotoBytes,
                     OutboxHiresBytes,
                     OutboxMetadataBytes);
            }
        }

        public static string OutboxPath => GetOutboxPath();

        public static string GetOutboxPath(string subfolder = "")
        {
            return _fileHelper.GetLocalFilePath("", OutboxDirectory, subfolder);
        }

        public static string GetSentPath(string subfolder = "")
        {
            return _fileHelper.GetLocalFilePath("", SentDirectory, subfolder);
        }

        /// <summary>
        /// Move file to outbox (local file storage)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="subfolder"></param>
        public static void MoveFileToOutbox(string path, string subfolder = "")
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found", path);
            }
            var destName = Path.Combine(GetOutboxPath(subfolder), Path.GetFileName(path));

            // Name clashes get a counter suffix: if report.xml already exists, report(0).xml is
            // tried, then report(1).xml, until a free name is found.
            var i = 0;
            while (File.Exists(destName))
            {
                destName = Path.Combine(GetOutboxPath(subfolder), $"{Path.GetFileNameWithoutExtension(path)}({i}){Path.GetExtension(path)}");
                i++;
            }
            // A failed move is only written to debug output, so the caller is not told that the
            // file did not reach the outbox.
            try
            {
                File.Move(path, destName);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("TransferCache.MoveFileToOutbox " + ex.Message);
                Debug.WriteLine("path: " + path);
                Debug.WriteLine("destName: " + destName);
            }
        }

        /// <summary>
        /// A null or empty service result means success, and only then is the file moved to the
        /// subfolder of Sent, which is created when missing. Any other result leaves it in the
        /// outbox for a later run. File.Move throws if that folder already holds that name.
        /// </summary>
        public static async Task<string> StartFileUploadAsync(string path, string subfolder = "")
        {
            // A new client is created for every file sent.
            var wsClient = new CmdCentralWSClient();
            var result = await wsClient.StartUploadFileAsync(path);
            if (string.IsNullOrEmpty(result))
            {
                var destName = Path.Combine(GetSentPath(subfolder), Path.GetFileName(path));
                Directory.CreateDirectory(Path.GetDirectoryName(destName));
                File.Move(path, destName);
            }
            return result;
        }

        public static async Task StartUploadOutboxFilesAsync(IProgress<UploadBytesProgress> progressReporter = null)
        {
            Debug.WriteLine("TransferCache.StartUploadOutboxFilesAsync");
            _progressReporter = progressReporter;
            await StartUploadOutboxFilesAsync("*", SearchOption.AllDirectories);
        }

        /// <summary>
        /// True when background task to transfer files is in progress.
        /// </summary>
        public static bool TransferInProgress => _uploadInProgress;

        /// <summary>
        /// Read and written on different threads, and volatile makes each read see the latest
        /// write; it is set and cleared only by the pattern overload below.
        /// </summary>
        volatile static bool _uploadInProgress = false;
        public static async Task StartUploadOutboxFilesAsync(string searchPattern, SearchOption searchOption)
        {
            // A call made while a run is active returns at once, without uploading anything and
            // without waiting for that run to end.
            if (_uploadInProgress)
            {
                Debug.WriteLine("TransferCache.StartUploadOutboxFilesAsync: Upload In Progress");
                return;
            }    

            _uploadInProgress = true;
            try
            {
                // The outbox counts are refreshed before the loop. The progress values below divide
                // by UploadTotalBytes, the bytes of the files this run sends, which rescans of the
                // outbox during the run do not change.
                RefreshOutboxFilesLists();

                UploadStartTime = DateTime.Now;
                UploadedFileCount = 0;
                UploadedFileBytes = 0;
                UploadedPercentage = 0.0;

                // Lists every file under the outbox that matches the pattern, including files in
                // subfolders when AllDirectories is given, not just the three kinds counted by
                // RefreshOutboxFilesLists.
                var files = Directory.GetFiles(OutboxPath, searchPattern, searchOption);
                UploadTotalBytes = files.Sum(f => new FileInfo(f).Length);
                foreach (var file in files)
                {
                    var fileLen = 0L;
                    FileInfo fileInfo = new FileInfo(file);
                    // A file that has disappeared since the listing is skipped and is neither
                    // counted, reported nor announced.
                    if (fileInfo.Exists)
                    {
                        fileLen = fileInfo.Length;
                        // The returned result is not checked here, so the file is counted as uploaded
                        // either way. A file in a subfolder of the outbox goes to the same subfolder
                        // of Sent.
                        await StartFileUploadAsync(file, Path.GetDirectoryName(file).Substring(OutboxPath.Length).TrimStart(Path.DirectorySeparatorChar));

                        UploadedFileCount++;
                        UploadedFileBytes += fileLen;
                        // E.g. after a 300-byte file out of a 1,200-byte run, this is 0.25.
                        UploadedPercentage = ((double)UploadedFileBytes) / UploadTotalBytes;

                        if (_progressReporter != null)
                        {
                            var progress = new UploadBytesProgress(file, UploadedFileBytes, UploadTotalBytes);
                            _progressReporter.Report(progress);
                        }

                        NotifyFileUploaded(file);
                    }
                }
            }
            finally
            {
                // Cleared when a run fails too, so a later call uploads again; the exception goes on
                // to the caller.
                _uploadInProgress = false;
            }
        }

        /// <summary>
        /// The rate is bytes per elapsed second divided by 1024, e.g. 512,000 bytes in 10 seconds
        /// shows 50kB/sec. Only the minutes and seconds parts of the elapsed time are shown, so
        /// whole hours drop out. Format 1 leaves out the total, and any format other than 1 uses
        /// format 0.
        /// </summary>
        private static string GetFormattedProgressSummary(long uploadedBytes, long totalBytes, TimeSpan elapsed, int format)
        {
            var kilobytesPerSecond = (uploadedBytes / elapsed.TotalSeconds) / 1024; // 1024 bytes = 1kilobyte
            var pct = ((double)uploadedBytes) / ((double)totalBytes);

            var s = "";
            switch (format)
            {
                case 0:
                default:
                    s = $"{uploadedBytes:#,##0} of {totalBytes:#,##0} bytes" +
                        $"\n{elapsed.Minutes:0}:{elapsed.Seconds:00}" +
                        $" ({kilobytesPerSecond:#,##0}kB/sec)";
                    break;
                case 1:
                    s = $"{uploadedBytes:#,##0} bytes" +
                        $"\n{elapsed.Minutes:0}:{elapsed.Seconds:00} ({kilobytesPerSecond:#,##0}kB/sec)";
                    break;
            }

            return s;
        }

        /// <summary>
        /// Uses the counters of the current or last run, with elapsed time measured from that run's
        /// start until now, so the time keeps growing after the run ends.
        /// </summary>
        public static string GetFormattedProgressSummary(int format = 0)
        {
            var elapsed = DateTime.Now - UploadStartTime;
            return GetFormattedProgressSummary(UploadedFileBytes, UploadTotalBytes, elapsed, format);
        }

        /// <summary>
        /// When high-resolution upload is allowed, low-res, high-res and data files are listed
        /// separately with 20-wide byte columns; otherwise high-res files are left out of both the
        /// lines and the totals, and the byte columns are 15 wide.
        /// </summary>
        public static string GetFormattedFilesSummary(string[] photoFiles, string[] hiresFiles, string[] metadataFiles,
                                                      long photoBytes, long hiresBytes, long metadataBytes)
        {
            var s = "";

            if (App.CanUploadHighResolution)
            {
                var total_n = photoFiles.Length + hiresFiles.Length + metadataFiles.Length;
                var total_b = photoBytes + hiresBytes + metadataBytes;

                s = $"{photoFiles.Count(),6} Lo-res photos {photoBytes,20:#,##0} bytes" +
                    $"\n{hiresFiles.Count(),6} Hi-res photos {hiresBytes,20:#,##0} bytes" +
                    $"\n{metadataFiles.Count(),6} Data file(s) {metadataBytes,20:#,##0} bytes" +
                    $"\n{total_n,6} Total file(s) {total_b,20:#,##0} Total bytes";
            }
            else
            {
                var total_n = photoFiles.Length + metadataFiles.Length;
                var total_b = photoBytes + metadataBytes;

                s = $"{photoFiles.Count(),6} Photo(s)      {photoBytes,15:#,##0} bytes" +
                    $"\n{metadataFiles.Count(),6} Data file(s)  {metadataBytes,15:#,##0} bytes" +
                    $"\n{total_n,6} Total file(s) {total_b,15:#,##0} total bytes";
            }

            return s;
        }

        /// <summary>
        /// Enumerate job files into an array and calculate total file size of all files.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="jobCode"></param>
        /// <param name="fileExtension"></param>
        /// <param name="files"></param>
        /// <param name="fileBytes"></param>
        public static void EnumerateJobFiles(string directory, string jobCode, string fileExtension, out string[] files, out long fileBytes)
        {
            // An empty extension becomes ".*", and a missing leading dot is added, so "xml" and
            // ".xml" both give ".xml".
            if (string.IsNullOrEmpty(fileExtension))
            {
                fileExtension = "*";
            }
            if (!fileExtension.StartsWith("."))
            {
                fileExtension = "." + fileExtension;
            }

            // E.g. job code "A12" with ".xml" gives "A12*.xml"; an empty job code matches any name
            // with that ending.
            var fileMask = $"{jobCode}*{fileExtension}";

            // Ensure directory exists.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            DirectoryInfo dir = new DirectoryInfo(directory);
            // Only the top level of the directory is searched, not its subfolders.
            FileInfo[] fileInfo = dir.GetFiles(fileMask);

            fileBytes = 0;

            files = new string[fileInfo.Length];
            var n = 0;
            foreach (FileInfo fi in fileInfo)
            {
                files[n++] = fi.FullName;
                fileBytes += fi.Length;
            }
        }

        internal static void RefreshOutboxFilesLists()
        {
            // Counts are reset first, so repeated calls do not add up across refreshes.
            OutboxTotalBytes = 0;
            OutboxFileCount = 0;
            var tgtDir = GetOutboxPath();

            EnumerateJobFiles(tgtDir, "", ".xml", out var metaFiles, out var metaBytes);
            OutboxMetadataFiles = metaFiles;
            OutboxMetadataBytes = metaBytes;
            OutboxFileCount += metaFiles.Count();
            OutboxTotalBytes += metaBytes;

            // Only names ending in .jpg.thumb.jpg count as low-res photos, so a plain .jpg file
            // lands in none of the three lists.
            EnumerateJobFiles(tgtDir, "", ".jpg.thumb.jpg", out var photoFiles, out var photoBytes);
            OutboxPhotoFiles = photoFiles;
            OutboxPhotoBytes = photoBytes;
            OutboxFileCount += photoFiles.Count();
            OutboxTotalBytes += photoBytes;

            EnumerateJobFiles(tgtDir, "", ".jpeg", out var hiresFiles, out var hiresBytes);
            OutboxHiresFiles = hiresFiles;
            OutboxHiresBytes = hiresBytes;
            OutboxFileCount += hiresFiles.Count();
            OutboxTotalBytes += hiresBytes;
        }

        /// <summary>
        /// Checks if a file exists in transfer system (either in outbox or sent)
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool Exists(string filename)
        {
            // Sent is checked first and Outbox second; the result is true when the file is in
            // either one.
            var fhelper = new FileHelper();
            var path = fhelper.GetLocalFilePath(filename, "Transfer", "Sent");
            if (!fhelper.Exists(path))
            {
                path = fhelper.GetLocalFilePath(filename, "Transfer", "Outbox");
            }
            return fhelper.Exists(path);
        }

        /// <summary>
        /// Returns image file from transfer system (either in outbox or sent)
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static ImageSource GetImage(string filename)
        {
            // Null when the file is in neither folder; a copy in Sent takes precedence over one in
            // Outbox.
            ImageSource result = null;

            var fhelper = new FileHelper();
            var path = fhelper.GetLocalFilePath(filename, "Transfer", "Sent");
            if (!fhelper.Exists(path))
            {
                path = fhelper.GetLocalFilePath(filename, "Transfer", "Outbox");
            }
            if (fhelper.Exists(path))
            {
                result = ImageSource.FromFile(path);
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// Progress of an upload run after one file, giving the bytes sent so far across the run
    /// against the run's total.
    /// </summary>
    public class UploadBytesProgress
    {
        public UploadBytesProgress(string filename, long bytesSent, long totalBytes)
        {
            Filename = filename;
            BytesSent = bytesSent;
            TotalBytes = totalBytes;
        }

        public long TotalBytes { get; private set; }
        public long BytesSent { get; private set; }
        /// <summary>
        /// Fraction from 0 to 1; with a zero total, float division gives NaN rather than throwing.
        /// </summary>
        public float PercentComplete { get{ return (float)BytesSent / (float)TotalBytes; } }
        public string Filename { get; private set; }
        /// <summary>
        /// True once the bytes sent reach exactly the total that the run measured at its start.
        /// </summary>
        public bool IsFinished { get { return BytesSent == TotalBytes; } }
    }
}
