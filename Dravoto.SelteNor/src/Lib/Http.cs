/*
 * Wraps HttpClient for form and content POSTs, string GETs and multipart file uploads. Each async
 * method makes its own HttpClient. The synchronous variants run the async method on the thread
 * pool and block on Result, so a failure surfaces as an AggregateException. The upload entry
 * points first refresh NetworkStatus and return "Network unavailable" when offline; otherwise they
 * pass paths to UploadFile or UploadFileAsync, which post each file as a multipart "file" part and
 * report success as an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dravoto.SelteNor.Lib
{
    /// <summary>
    /// Holds a 1024-byte read buffer, an empty text accumulator and slots for a request, its
    /// response and the response stream; the constructor leaves the request and the stream null.
    /// </summary>
    public class HttpRequestState
    {
        private const int BUFFER_SIZE = 1024;
        public byte[] BufferRead;

        public StringBuilder RequestData;

        public HttpWebRequest Request;
        public HttpWebResponse Response;
        public Stream StreamResponse;

        public HttpRequestState()
        {
            BufferRead = new byte[BUFFER_SIZE];
            RequestData = new StringBuilder("");
            Request = null;
            StreamResponse = null;
        }
    }

    public static class Http
    {
        private const int BUFFER_SIZE = 1024;

        #region POST

        #region Asynchronous
        /// <summary>
        /// Encodes the pairs as application/x-www-form-urlencoded content and sends them through
        /// PostAsync. The response is returned whether or not it succeeded, and an exception from
        /// the send passes to the caller.
        /// </summary>
        public static async Task<HttpResponseMessage> PostFormAsync(string uriString, List<KeyValuePair<string, string>> keyValues)
        {
            HttpResponseMessage response = null;
            using (HttpClient httpClient = new HttpClient())
            {
                var content = new FormUrlEncodedContent(keyValues);
                response = await PostAsync(uriString, content);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                }
            }
            return response;
        }
        #endregion

        #region Synchronous
        /// <summary>
        /// Synchronous method to send a POST form to the given URI.
        /// </summary>
        /// <param name="uriString">Target URL as a string.</param>
        /// <param name="keyValues">Key/Value pairs representing the parameters to send with this POST.</param>
        /// <returns>HttpResponseMessage from the response.</returns>
        public static HttpResponseMessage PostForm(string uriString, List<KeyValuePair<string, string>> keyValues)
        {
            // Task.Run moves the call off the caller's synchronization context before blocking on
            // Result, so the awaits inside do not need the blocked thread to resume.
            return Task.Run<HttpResponseMessage>(() =>
            {
                return PostFormAsync(uriString, keyValues);
            }).Result;
        }

        public static void PostForm(string uriString, Dictionary<string, string> keyValues)
        {

        }

        #endregion

        #endregion

        #region POST
        public static async Task<HttpResponseMessage> PostAsync(string url, HttpContent content)
        {
            // Returns whatever status the server sends; only transport failures throw.
            var httpClient = new HttpClient();
            return await httpClient.PostAsync(url, content);
        }

        public static HttpResponseMessage Post(string url, HttpContent content)
        {
            return Task<HttpResponseMessage>.Run(()=>PostAsync(url, content)).Result;
        }
        #endregion

        #region GET
        public static async Task<string> GetStringAsync(string url)
        {
            var httpClient = new HttpClient();
            // For a non-success status, GetStringAsync throws HttpRequestException instead of
            // returning a body.
            return await httpClient.GetStringAsync(url);
        }

        public static string GetString(string url)
        {
            return Task.Run<string>(() => GetStringAsync(url)).Result;
        }
        #endregion

        #region File Upload
        /// <summary>
        /// Posts the file to targetUrl itself through UploadFile. A null response (no stream, or a
        /// logged exception) and a non-success status both give the failure message; success gives
        /// an empty string.
        /// </summary>
        public static async Task<string> StartFileUpload(string targetUrl, string filePath)
        {
            string retVal = "";
            Lib.NetworkStatus.Refresh();
            if (Lib.NetworkStatus.Current.IsNetworkAvailable)
            {
                HttpResponseMessage response = await UploadFile(targetUrl, filePath);
                if(response == null || !response.IsSuccessStatusCode)
                {
                    retVal = $"file upload failed. File={filePath} Reponse({response?.StatusCode}) {response?.ReasonPhrase}";
                }
            }
            else
            {
                retVal = "Network unavailable";
            }
            return retVal;
        }

        private static async Task<HttpResponseMessage> UploadFile(string targetUrl, string filePath)
        {
            HttpResponseMessage returnValue = null;
            try
            {
                FileHelper fileHelper = new FileHelper();
                string fileName = Path.GetFileName(filePath);
                using (System.IO.Stream fs = fileHelper.GetReadStream(filePath))
                {
                    // A null stream skips the post and leaves the result null, which callers treat
                    // as a failure.
                    if (null != fs)
                    {
                        HttpClient httpClient = new HttpClient();
                        httpClient.Timeout = TimeSpan.FromSeconds(60);
                        // Rewind so that the upload starts at the first byte of the stream.
                        fs.Position = 0;
                        HttpContent fileStreamContent = new StreamContent(fs);
                        MultipartFormDataContent formData = new MultipartFormDataContent();
                        formData.Add(fileStreamContent, "file", fileName);

                        // If the post faults, or times out after 60 seconds, reading Result in the
                        // continuation throws; the awaited continuation then faults, and the catch
                        // logs it and returns null.
                        await httpClient.PostAsync(targetUrl, formData).ContinueWith(postTask => { returnValue = postTask.Result; });
                    }
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex);
            }

            return returnValue;
        }
        #endregion

        #region Multiple File Upload

        #region Async
        /// <summary>
        /// Returns an empty string when every upload succeeds, the failure when one fails, or
        /// "Network unavailable" when offline.
        /// </summary>
        public static async Task<string> StartUploadFilesAsync(string targetUrl, IEnumerable<string> filePaths)
        {
            string retVal = "";
            Lib.NetworkStatus.Refresh();
            if (Lib.NetworkStatus.Current.IsNetworkAvailable)
            {
                // UploadFilesAsync answers "OK" when every upload succeeds. That answer and an
                // empty result both map to an empty string, and anything else is returned with a
                // trailing newline.
                string result = await UploadFilesAsync(targetUrl, filePaths);
                if(!string.IsNullOrEmpty(result) && result != "OK")
                {
                    string errorMessage = result + "\n";
                    retVal += errorMessage;
                }
            }
            else
            {
                retVal = "Network unavailable";
            }
            return retVal;
        }

        /// <summary>
        /// Follows the same flow as StartFileUpload, but goes through UploadFileAsync, which posts
        /// to targetUrl followed by "/" and the file name.
        /// </summary>
        public static async Task<string> StartUploadFileAsync(string targetUrl, string filePath)
        {
            string retVal = "";
            Lib.NetworkStatus.Refresh();
            if (Lib.NetworkStatus.Current.IsNetworkAvailable)
            {
                HttpResponseMessage response = await UploadFileAsync(targetUrl, filePath);
                if (response == null || !response.IsSuccessStatusCode)
                {
                    retVal = $"file upload failed. File={filePath} Reponse({response?.StatusCode}) {response?.ReasonPhrase}";
                }
            }
            else
            {
                retVal = "Network unavailable";
            }
            return retVal;
        }
        #endregion

        #region Task Routines
        public static ManualResetEvent allDone = new ManualResetEvent(false);

        public async static Task<string> UploadFilesAsync(string targetUrl, IEnumerable<string> filePaths)
        {
            string returnValue = "OK";

            // The query is lazy; ToList calls UploadFileAsync for every path, so all uploads start
            // together before any is awaited. An empty list skips the loop and returns "OK".
            IEnumerable<Task<HttpResponseMessage>> uploadTasksQuery = from file in filePaths select UploadFileAsync(targetUrl, file);

            List<Task<HttpResponseMessage>> uploadTasks = uploadTasksQuery.ToList();
            int tasksTotal = uploadTasks.Count;
            // Waits for each upload in completion order; a failed, missing or faulted response
            // replaces "OK" with a failure, and the loop goes on until every upload has ended.
            while (uploadTasks.Count > 0)
            {
                Task<HttpResponseMessage> finishedTask;
                try
                {
                    finishedTask = await Task.WhenAny(uploadTasks);
                    uploadTasks.Remove(finishedTask);
                    HttpResponseMessage response = await finishedTask;
                    if (response == null || !response.IsSuccessStatusCode)
                    {
                        // Each failure overwrites returnValue, so only the last failure to finish
                        // is reported. For example, if files two and three both fail and three
                        // ends last, its message is returned.
                        returnValue = $"file upload failed. Reponse({response?.StatusCode}) {response?.ReasonPhrase}";
                    }
                }
                catch (Exception ex)
                {
                    returnValue = $"file upload failed. {ex.Message}";
                }
            }
            return returnValue;
        }

        public static async Task<HttpResponseMessage> UploadFileAsync(string targetUrl, string filePath)
        {
            HttpResponseMessage returnValue = null;
            try
            {
                FileHelper fileHelper = new FileHelper();
                string fileName = Path.GetFileName(filePath);
                // The post goes to targetUrl plus "/" and the file name, so a path ending in a.jpg
                // posts to targetUrl/a.jpg. A malformed result throws UriFormatException, which
                // the catch logs before null is returned.
                Uri postUri = new Uri($"{targetUrl}/{fileName}");
                using (System.IO.Stream fs = fileHelper.GetReadStream(filePath))
                {
                    if (null != fs)
                    {
                        HttpClient httpClient = new HttpClient();
                        httpClient.Timeout = TimeSpan.FromSeconds(60);
                        fs.Position = 0;
                        HttpContent fileStreamContent = new StreamContent(fs);
                        MultipartFormDataContent formData = new MultipartFormDataContent();
                        formData.Add(fileStreamContent, "file", fileName);

                        await httpClient.PostAsync(postUri, formData).ContinueWith(postTask => { returnValue = postTask.Result; });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so callers see only a null response.
                App.LogException(ex);
            }

            return returnValue;
        }
        #endregion

        #endregion
    }
}
