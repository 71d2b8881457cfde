/*
 * Calls the job, capture and device-registration web services over HTTP and turns their replies
 * into model objects. Most requests follow the same path. A relative ActionPath is resolved
 * against the static WebRootUrl, or KeymasterRootUrl for registration. The arguments become form
 * fields, and PostResponse posts them and deserializes the JSON reply, giving null on a
 * non-success status. Overloads that take loose strings pack them into the nested request-args
 * classes and pass them to the overload taking the args object. Root URLs are held in static
 * fields, so a change made through any instance or static property affects every client.
 */
using Dravoto.Models.JobModels;
using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.Lib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Dravoto.SelteNor.Resources;
using Xamarin.Essentials;
using Dravoto.Models.Lib;

namespace Dravoto.SelteNor.Services
{
    internal class CmdCentralWSClient : IWebServiceClient
    {
        #region Fields

        /// <summary>
        /// Set from AppResources when the type is first used. The instance property RootUrl and the
        /// static WebRootUrl both read and write this one field.
        /// </summary>
        private static string _rootUrl = AppResources.WebRootUrl;
        private static string _keymasterRootUrl = AppResources.KeymasterRootUrl;
        private static string _pubmasterRootUrl = AppResources.PubmasterRootUrl;

        #endregion

        #region Properties

        public string RootUrl // IWebServiceClient
        {
            get { return _rootUrl; }
            set { _rootUrl = value; }
        }

        public static string WebRootUrl // a bit hacky that it's a public property for use outside this class
        {
            get { return _rootUrl; }
            set { _rootUrl = value; }
        }

        /// <summary>
        /// There is no setter, so registration always goes to the resource value read at type
        /// initialisation.
        /// </summary>
        public static string KeymasterRootUrl
        {
            get { return _keymasterRootUrl; }
        }

        public static string PubmasterRootUrl
        {
            get { return _pubmasterRootUrl; }
            set { _pubmasterRootUrl = value; }
        }
        #endregion

        #region WebServiceClient methods

        /// <summary>
        /// HttpClient.GetStringAsync throws HttpRequestException on a non-success status. Callers
        /// such as GetVersion therefore see a failure as an exception rather than as an empty
        /// result.
        /// </summary>
        private async Task<string> GetStringAsync(Uri uri)
        {
            var httpClient = new HttpClient();
            return await httpClient.GetStringAsync(uri);
        }

        /// <summary>
        /// Unlike GetStringAsync, this does not throw on a non-success status. The body is read
        /// only on success and an empty string is returned otherwise, so an empty reply and a
        /// failed request look the same to the caller.
        /// </summary>
        private async Task<string> PostAsyncForString(Uri uri, HttpContent content)
        {
            string responseText = "";
            var httpClient = new HttpClient();
            var response = await httpClient.PostAsync(uri.ToString(), content);
            if (response.IsSuccessStatusCode)
            {
                responseText = await response.Content.ReadAsStringAsync();
            }
            return responseText;
        }

        /// <summary>
        /// Sends postData as a form-url-encoded body, with an Accept header asking for JSON. The
        /// body is read in every case but parsed into T only for a 2xx status. Any other status
        /// yields null, which the public methods pass on to their callers.
        /// </summary>
        private async Task<T> PostResponse<T>(Uri uri, List<KeyValuePair<string, string>> postData) where T : class
        {
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            var content = new FormUrlEncodedContent(postData);
            var response = await httpClient.PostAsync(uri, content); // throws HttpRequestException
            var jsonResponse = response.Content.ReadAsStringAsync().Result;
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<T>(jsonResponse);
            }
            return null; // not great
        }

        /// <summary>
        /// The server answers with a single PhotoLog rather than a Job, so the reply is wrapped:
        /// one Job holding one JobFolder holding that PhotoLog, with Name and Code copied onto both
        /// containers. Returns null when the post gets a non-success status.
        /// </summary>
        public async Task<Job> CreateJobAsync(CreateJobRequestArgs args)
        {
            Job response = null;
            var uri = new Uri(new Uri(WebRootUrl), ActionPath.CreateJob);

            // Form keys differ from the argument names: TemplateName is sent as JobTemplateName,
            // JobCode as Code, JobName as Name and JobRef as CustomerJobCode.
            var postData = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("JobTemplateName", args.TemplateName),
                new KeyValuePair<string, string>("Code", args.JobCode),
                new KeyValuePair<string, string>("Name", args.JobName),
                new KeyValuePair<string, string>("CustomerJobCode", args.JobRef),
                new KeyValuePair<string, string>("SiteCode", args.SiteCode),
                new KeyValuePair<string, string>("SiteName", args.SiteName)
            };

            var projectCode = args.ProjectCode;

            // The literal placeholder "{search}" is sent as an empty ProjectCode. For example,
            // "{search}" posts ProjectCode= with no value, while "P01" posts ProjectCode=P01.
            if (projectCode == "{search}")
            {
                projectCode = "";
            }
                
            postData.Add(new KeyValuePair<string, string>("ProjectCode", projectCode));

            var jsonResponse = await PostResponse<PhotoLog>(uri, postData);

            if (jsonResponse != null)
            {
                // transform a photolog into a job/jobfolder
                Job job = new Job
                {
                    Name = jsonResponse.Name,
                    Code = jsonResponse.Code,
                };
                JobFolder jobFolder = new JobFolder
                {
                    Name = jsonResponse.Name,
                    Code = jsonResponse.Code,
                };
                jobFolder.PhotoLogs.Add(jsonResponse);
                job.JobFolders.Add(jobFolder);
                response = job;
            }
            return response;
        }

        public async Task<Job> CreateJobAsync(string projectCode, string templateName, string jobCode, string jobName, string jobRef, string siteCode, string siteName)
        {
            var args = new CreateJobRequestArgs
            {
                ProjectCode = projectCode,
                TemplateName = templateName,
                JobCode = jobCode,
                JobName = jobName,                              
                JobRef = jobRef,
                SiteCode = siteCode,
                SiteName = siteName,
            };
            return await CreateJobAsync(args);
        }

        /// <summary>
        /// jobRef and siteCode default to empty strings, which are still posted as empty form
        /// fields.
        /// </summary>
        public async Task<Job> QueryJobInfoAsync(string recordLocator, string jobRef = "", string siteCode = "")
        {
            var args = new QueryJobInfoRequestArgs
            {
                RecordLocator = recordLocator,
                JobRef = jobRef,
                SiteCode = siteCode,
            };

            return await QueryJobInfoAsync(args);
        }

        public async Task<Job> QueryJobInfoAsync(QueryJobInfoRequestArgs args)
        {
            // The record locator is posted under the key Code here, whereas DownloadJobAsync sends
            // the same value under RecordLocator.
            var uri = new Uri(new Uri(WebRootUrl), ActionPath.QueryJobInfo);

            var postData = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Code", args.RecordLocator),
                new KeyValuePair<string, string>("JobRef", args.JobRef),
                new KeyValuePair<string, string>("SiteCode", args.SiteCode),
            };

            // The reply is deserialized straight into a Job. Null means the server returned a
            // non-success status.
            return await PostResponse<Job>(uri, postData);
        }

        /// <summary>
        /// Unlike CreateJobAsync, the reply is taken as a complete Job with its folders, so no
        /// wrapping is done. Null is returned on a non-success status.
        /// </summary>
        public async Task<Job> DownloadJobAsync(DownloadJobRequestArgs args)
        {
            Job response = null;
            var uri = new Uri(new Uri(WebRootUrl), ActionPath.DownloadJob);

            var postData = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("RecordLocator", args.RecordLocator),
                new KeyValuePair<string, string>("JobRef", args.JobRef),
                new KeyValuePair<string, string>("SiteCode", args.SiteCode)
            };

            
            var jsonResponse = await PostResponse<Job>(uri, postData);

            if (jsonResponse != null)
            {
                response = jsonResponse;
            }
            return response;
        }

        /// <summary>
        /// Posts the same request as DownloadJobAsync but reads the reply as one PhotoLog. It wraps
        /// that log in a Job and JobFolder exactly as CreateJobAsync does, so the caller gets a Job
        /// with a single folder holding a single log.
        /// </summary>
        public async Task<Job> DownloadJobAsync_old(DownloadJobRequestArgs args)
        {
            Job response = null;
            var uri = new Uri(new Uri(WebRootUrl), ActionPath.DownloadJob);

            var postData = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("RecordLocator", args.RecordLocator),
                new KeyValuePair<string, string>("JobRef", args.JobRef),
                new KeyValuePair<string, string>("SiteCode", args.SiteCode)
            };

            var jsonResponse = await PostResponse<PhotoLog>(uri, postData);

            if (jsonResponse != null)
            {
                // transform a photolog into a job/jobfolder 
                Job job = new Job
                {
                    Name = jsonResponse.Name,
                    Code = jsonResponse.Code,
                };
                JobFolder jobFolder = new JobFolder
                {
                    Name = jsonResponse.Name,
                    Code = jsonResponse.Code,
                };
                jobFolder.PhotoLogs.Add(jsonResponse);
                job.JobFolders.Add(jobFolder);
                response = job;
            }
            return response;

        }

        public async Task<Job> DownloadJobAsync(string recordLocator, string jobRef, string siteCode)
        {
            var args = new DownloadJobRequestArgs
            {
                RecordLocator = recordLocator,
                JobRef = jobRef,
                SiteCode = siteCode,
            };
            return await DownloadJobAsync(args);
        }

        /// <summary>
        /// The capture is identified by args.Code, which is sent under the key Id. NewStatus is
        /// posted as its integer text, and the timestamp in round-trip format, which keeps the
        /// local offset. The reply body is parsed as JSON into a string, so a JSON string literal
        /// such as "done" comes back as its inner text done. A non-success status gives null.
        /// </summary>
        public async Task<string> PostCaptureUpdateAsync(CaptureUpdateRequestArgs args)
        {
            var uri = new Uri(new Uri(WebRootUrl), ActionPath.UpdateCapture);

            var postData = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Id", args.Code),
                new KeyValuePair<string, string>("NewNote", args.NewNote),
                new KeyValuePair<string, string>("Status", args.NewStatus.ToString()),
                new KeyValuePair<string, string>("OverlayMetadata", args.OverlayMetadata),
                new KeyValuePair<string, string>("ClientTime", args.Timestamp.ToString("o")), // e.g. "2020-06-15T22:41:03.3838114+10:00"
            };

            return await PostResponse<string>(uri, postData);
        }

        /// <summary>
        /// newStatus is cast to its int value. Timestamp is read from the device clock at the
        /// moment of this call, not when the capture was taken.
        /// </summary>
        public async Task<string> PostCaptureUpdateAsync(string code, string newNote, PhotoCaptureStatus newStatus = PhotoCaptureStatus.Unspecified, string overlayMetadata = "")
        {                       
            var args = new CaptureUpdateRequestArgs
            {
                Code = code,
                NewNote = newNote,
                NewStatus = (int)newStatus,
                OverlayMetadata = overlayMetadata,
                Timestamp = DateTime.Now,
            };

            return await PostCaptureUpdateAsync(args); // we need to send the message as form, so that we can use the following request params at the server: HttpContext.Current.Request.Params[]
        }

        /// <summary>
        /// Resolves the upload endpoint and hands the file to the Http helper, returning whatever
        /// string that helper returns.
        /// </summary>
        public async Task<string> StartUploadFileAsync(string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            var uri = new Uri(new Uri(WebRootUrl), ActionPath.UploadFile);
            return await Http.StartUploadFileAsync(uri.ToString(), filePath);
        }

        /// <summary>
        /// After the upload, files are moved only if the helper returned null or empty, which this
        /// code treats as success, and only if sentFolder is non-empty. The destination is
        /// sentFolder, plus sentSubfolder when one is given. Otherwise the files stay where they
        /// are, and in every case the helper's result is returned unchanged.
        /// </summary>
        public async Task<string> StartUploadFilesAsync(IEnumerable<string> filePaths, string sentFolder, string sentSubfolder = "")
        {
            var uri = new Uri(new Uri(WebRootUrl), ActionPath.UploadFile);

            var result = await Http.StartUploadFilesAsync(uri.ToString(), filePaths);

            // success logic based on StartUploadFilesAsync implementation
            
            if (string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(sentFolder))
            {
                // try to move files locally...
                FileHelper fileHelper = new FileHelper();
                // filePaths is enumerated a second time here, so it must yield the same paths it
                // yielded for the upload. Each file keeps its file name and only its folder
                // changes: a path ending in IMG1.jpg moves to the local path FileHelper builds for
                // IMG1.jpg under sentFolder.
                foreach (var filePath in filePaths)
                {
                    var movedFilePath = fileHelper.GetLocalFilePath(Path.GetFileName(filePath), sentFolder, sentSubfolder);

                    fileHelper.Move(filePath, movedFilePath);
                }
            }

            return result;
        }

        #endregion

        #region Filtering Server communication

        #region Returns JSON as string

        private async Task<string> GetAvailableProjectsListAsJson()
        {
            var uri = new Uri(new Uri(WebRootUrl), ActionPath.GetAvailableProjects);
            return await GetStringAsync(uri);
        }

        /// <summary>
        /// projectCode becomes an extra path segment after the templates path. For example,
        /// projectCode P01 gives the templates path followed by /P01.
        /// </summary>
        private async Task<string> GetJobTemplatesListAsJson(string projectCode)
        {
            var uri = new Uri(new Uri(WebRootUrl), ActionPath.GetAvailableTemplates + "/" + projectCode);
            return await GetStringAsync(uri);
        }

        public async Task<string> GetVersion()
        {
            var uri = new Uri(new Uri(WebRootUrl), ActionPath.GetVersion);
            return await GetStringAsync(uri);
        }

        /// <summary>
        /// Fetches the project list as JSON and deserializes it into lookup items. Network and
        /// status errors raised by GetStringAsync propagate to the caller.
        /// </summary>
        public async Task<List<LookupItem>> GetAvailableProjectsLookupList()
        {
            var listOfAvailableProjects = SerializeHelper.JsonDeserialize<List<LookupItem>>(await GetAvailableProjectsListAsJson());
            return listOfAvailableProjects;
        }

        public async Task<List<LookupItem>> GetJobTemplatesLookupList(string projectCode)
        {
            var listOfAvailableJobTemplates = SerializeHelper.JsonDeserialize<List<LookupItem>>(await GetJobTemplatesListAsJson(projectCode));
            return listOfAvailableJobTemplates;
        }

        /// <summary>
        /// Unlike the other fetches, a failed request or parse is logged rather than thrown, and
        /// the method returns the empty list. The same empty list is returned without any request
        /// when App.IsNetworkAvailable is false. A reply of JSON null would make the result null.
        /// </summary>
        public async Task<List<PhotoCaptureSummary>> GetCaptureListAsync(string jobCode)
        {
            var captureList = new List<PhotoCaptureSummary>();

            if (App.IsNetworkAvailable)
            {
                var uri = new Uri(new Uri(WebRootUrl), ActionPath.GetCaptureList + "/" + jobCode);

                using (var client = new HttpClient())
                {
                    try
                    {
                        // uri.AbsoluteUri passes the fully escaped form of the combined address.
                        captureList = JsonConvert.DeserializeObject<List<PhotoCaptureSummary>>(await client.GetStringAsync(uri.AbsoluteUri));
                    }
                    catch (Exception ex)
                    {
                        App.LogException(ex);
                    }
                }
            }
            return captureList;
        }
        #endregion

        #endregion

        #region Keymaster Server communication

        public int SleepDuration { get; set; }

        public CmdCentralWSClient()
        {
            SleepDuration = 1;
        }

        /// <summary>
        /// Task.Delay reads SleepDuration as milliseconds, so the constructor's default of 1 gives
        /// a 1 ms pause.
        /// </summary>
        Task Sleep() => Task.Delay(SleepDuration);

        /// <summary>Register the device with the company subscriber which will grant access to the device</summary>
        /// <param name="subscriberCode">The company that wants to register this device</param>
        /// <param name="emailAddress">The emailAddress associated with the user that is authorised to sign off as a verifier on jobs</param>
        /// <param name="deviceName">The unique nickname given to this device</param>
        public async Task<RegisterDeviceResponse> RegisterDeviceAsync(string subscriberCode, string emailAddress, string deviceName = "")
        {
            // A null or empty deviceName falls back to the name the operating system reports for
            // this device.
            if (string.IsNullOrEmpty(deviceName))
            {
                deviceName = Xamarin.Essentials.DeviceInfo.Name;
            }

            // Capture device info
            var manufacturer = Xamarin.Essentials.DeviceInfo.Manufacturer;
            var model = Xamarin.Essentials.DeviceInfo.Model;
            var version = Xamarin.Essentials.DeviceInfo.VersionString;
            var platform = Xamarin.Essentials.DeviceInfo.Platform;
            var idiom = Xamarin.Essentials.DeviceInfo.Idiom;
            var deviceType = Xamarin.Essentials.DeviceInfo.DeviceType;

            // A fresh GUID is generated on every call, so registering the same device twice sends
            // two different DeviceUniqueId values.
            var deviceUniqueId = Guid.NewGuid().ToString();

            var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            var width = displayInfo.Width;
            var height = displayInfo.Height;
            var density = displayInfo.Density;

            var lastKnownLocation = Geolocator.LastKnownLocation;

            // Some values go into fields with different names: the platform, such as iOS or
            // Android, goes into HardwareVersion, and the OS version string into FirmwareVersion.
            // AccessToken, AvailableResolutions and TotalMemory are not set here.
            var args = new RegisterDeviceRequestArgs
            {
                SubscriberCode = subscriberCode,
                EmailAddress = emailAddress,
                DeviceName = deviceName,
                Manufacturer = manufacturer,
                Model = model,
                HardwareVersion = platform.ToString(),
                FirmwareVersion = version, // e.g. "13.4"
                ScreenHeight = height.ToString("0"),
                ScreenWidth = width.ToString("0"),
                DeviceUniqueId = deviceUniqueId,
                DeviceLocalTime = DateTime.Now.ToString("s", DateTimeFormatInfo.InvariantInfo), // e.g. "2020-06-25T12:14:19"
                Latitude = lastKnownLocation.Latitude.ToString("0.000000"),
                Longitude = lastKnownLocation.Longitude.ToString("0.000000"),
            };

            return await RegisterDeviceAsync(args);
        }

        /// <summary>
        /// Posts to the Keymaster root rather than WebRootUrl. The JSON reply fills a
        /// RegisterDeviceResponse, or the result is null on a non-success status.
        /// </summary>
        public async Task<RegisterDeviceResponse> RegisterDeviceAsync(RegisterDeviceRequestArgs args)
        {
            var uri = new Uri(new Uri(KeymasterRootUrl), ActionPath.RegisterDevice);

            var postData = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("SubscriberCode", args.SubscriberCode),
                new KeyValuePair<string, string>("DeviceName", args.DeviceName),
                new KeyValuePair<string, string>("EmailAddress", args.EmailAddress),
                new KeyValuePair<string, string>("AccessToken", args.AccessToken), // leave as empty string
                new KeyValuePair<string, string>("DeviceUniqueId", args.DeviceUniqueId),
                new KeyValuePair<string, string>("Manufacturer", args.Manufacturer),
                new KeyValuePair<string, string>("Model", args.Model),
                new KeyValuePair<string, string>("HardwareVersion", args.HardwareVersion),
                new KeyValuePair<string, string>("FirmwareVersion", args.FirmwareVersion), // e.g. "13.4"
                new KeyValuePair<string, string>("ScreenHeight", args.ScreenHeight), // e.g. "2224"
                new KeyValuePair<string, string>("ScreenWidth", args.ScreenWidth), // e.g. "1668"
                new KeyValuePair<string, string>("AvailableResolutions", args.AvailableResolutions), // leave as empty string
                new KeyValuePair<string, string>("TotalMemory", args.TotalMemory), // leave as empty string
                new KeyValuePair<string, string>("DeviceLocalTime", args.DeviceLocalTime), // e.g. "2020-06-25T12:14:19"
                new KeyValuePair<string, string>("Longitude", args.Longitude),
                new KeyValuePair<string, string>("Latitude", args.Latitude),
            };

            return await PostResponse<RegisterDeviceResponse>(uri, postData);
        }
        #endregion

        #region Classes

        /// <summary>
        /// Relative endpoint paths, each read from AppResources when ActionPath is first used. They
        /// are resolved against a root with the Uri(Uri, string) constructor, so a root without a
        /// trailing slash loses its last path segment in the combined address.
        /// </summary>
        public class ActionPath
        {
            public static readonly string GetVersion = AppResources.VersionUrl;
            public static readonly string GetAvailableProjects = AppResources.AvailableProjectsUrl;
            public static readonly string GetAvailableTemplates = AppResources.AvailableTemplatesUrl;
            public static readonly string CreateJob = AppResources.CreateJobUrl;
            public static readonly string DownloadJob = AppResources.DownloadJobUrl;
            public static readonly string UploadFile = AppResources.UploadFileUrl;
            public static readonly string GetCaptureList = AppResources.GetCaptureListUrl;
            public static readonly string RegisterDevice = AppResources.RegisterDeviceUrl;
            public static readonly string UpdateCapture = AppResources.UpdateCaptureUrl;
            public static readonly string QueryJobInfo = AppResources.QueryJobInfoUrl;            
        }

        /// <summary>
        /// Field names do not all match the form keys; CreateJobAsync maps them to the keys the
        /// server expects.
        /// </summary>
        public class CreateJobRequestArgs
        {
            public string ProjectCode;
            public string TemplateName;
            public string JobCode;
            public string JobName; // the "Name" of the Job to be created
            public string JobRef;
            public string SiteCode;
            public string SiteName;
        }

        /// <summary>
        /// QueryJobInfoAsync posts RecordLocator under the key Code.
        /// </summary>
        public class QueryJobInfoRequestArgs
        {
            public string RecordLocator;
            public string JobRef;
            public string SiteCode;
        }

        public class DownloadJobRequestArgs
        {
            public string RecordLocator;
            public string JobRef;
            public string SiteCode;
        }

        /// <summary>
        /// Code is posted under the key Id.
        /// </summary>
        public class CaptureUpdateRequestArgs
        {
            public string Code; // photologCode
            public string NewNote;
            public int NewStatus; // we can't use enum due to Json deserialization errors between different frameworks (on the app and db side)
            public string OverlayMetadata;
            public DateTime Timestamp;
        }

        /// <summary>
        /// RegisterDeviceAsync(args) posts each field under a form key of the same name. Fields
        /// left unset are passed as null.
        /// </summary>
        public class RegisterDeviceRequestArgs
        {
            public string SubscriberCode;
            public string DeviceName;
            public string EmailAddress;
            public string AccessToken;
            public string DeviceUniqueId;
            public string Manufacturer;
            public string Model;
            public string HardwareVersion;
            public string FirmwareVersion;
            public string ScreenHeight;
            public string ScreenWidth;
            public string AvailableResolutions;
            public string TotalMemory;
            public string DeviceLocalTime;
            public string Longitude;
            public string Latitude;
        }

        /// <summary>
        /// Json.NET fills these fields from the registration reply by matching JSON property names.
        /// </summary>
        public class RegisterDeviceResponse
        {
            public string SiteUrl;
            public string Token;
            public string SubscriberName;
            public string DeviceCode;
            public string DeviceName;
        }
        #endregion
    }
}
