// Stands in for the app's web site on loopback: the web service calls, the job images, the review hub, a reviewer's review call and the Keymaster registration service (which always refuses).
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Dravoto.Models.PhotoLogModels;

namespace WebSite;

public class Program
{
    public const string DefaultUrl = "http://localhost:5080/";

    /// <summary>
    /// dotnet run --project stubs/WebSite [-- --urls http://127.0.0.1:5080 --DataFolder path];
    /// the URL also comes from ASPNETCORE_URLS and the data folder from DataFolder.
    /// </summary>
    public static void Main(string[] args) => Build(args, null, null).Run();

    /// <summary>Starts the site in-process on url with its data in dataFolder (filled with the sample when new); stop it with StopAsync.</summary>
    public static WebApplication Start(string url, string dataFolder)
    {
        var app = Build(Array.Empty<string>(), url, dataFolder);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    static WebApplication Build(string[] args, string url, string dataFolder)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url ?? builder.Configuration["urls"] ?? DefaultUrl);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var store = new JobStore(dataFolder ?? builder.Configuration["DataFolder"] ?? Path.Combine(AppContext.BaseDirectory, "Data"));
        var hub = new ReviewHub();

        var app = builder.Build();
        // The app joins image paths onto a root that ends in "/", giving "//Content/...".
        app.Use((context, next) =>
        {
            context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value ?? "", "/{2,}", "/"));
            return next(context);
        });
        app.UseRouting();
        hub.Map(app);
        MapWebService(app, store, hub);
        return app;
    }

    static IResult Json(JsonNode node) => node == null ? Results.NotFound() : Results.Text(node.ToJsonString(JobStore.Plain), "application/json");

    static void MapWebService(WebApplication app, JobStore store, ReviewHub hub)
    {
        // AvailableProjectsUrl, AvailableTemplatesUrl (+ "/" + project code)
        app.MapGet("/api/Projects", () => Json(store.Projects()));
        app.MapGet("/api/Templates/{projectCode}", (string projectCode) => Json(store.Templates(projectCode)));

        // CreateJobUrl: answers the new job's PhotoLog
        app.MapPost("/api/Jobs/Create", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            return Json(store.CreateJob(form["JobTemplateName"], form["Code"], form["Name"], form["CustomerJobCode"], form["SiteCode"], form["SiteName"], form["ProjectCode"]));
        });

        // DownloadJobUrl: the whole Job graph
        app.MapPost("/api/Jobs/Download", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            return Json(store.FindJob(form["RecordLocator"], form["JobRef"], form["SiteCode"]));
        });

        // GetCaptureListUrl (+ "/" + job code)
        app.MapGet("/api/Captures/{jobCode}", (string jobCode) => Json(store.CaptureList(jobCode)));

        // UploadFileUrl (+ "/" + file name): multipart, one part named "file"
        app.MapPost("/api/Upload/{fileName}", async (string fileName, HttpRequest request) =>
        {
            if (!request.HasFormContentType) return Results.BadRequest();
            var file = (await request.ReadFormAsync()).Files["file"];
            if (file == null) return Results.BadRequest();
            using var bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            if (!store.StoreUpload(fileName, bytes.ToArray(), out var isImage)) return Results.NotFound();
            if (isImage)
            {
                hub.Send("ImageReceived", JobStore.CaptureCodeOf(fileName));
            }
            return Results.Text("\"OK\"", "application/json");
        });

        // UpdateCaptureUrl: the app's note or status on a capture, pushed back over the hub
        app.MapPost("/api/Capture/Update", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            string code = form["Id"];
            var record = int.TryParse(form["Status"], out var status) && JobStore.IsReviewStatus(status);
            if (!DateTimeOffset.TryParse(form["ClientTime"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var clientTime))
            {
                clientTime = DateTimeOffset.Now;
            }
            return Review(store, hub, code ?? "", record ? status : null, form["NewNote"], form["OverlayMetadata"], "appuser", clientTime.DateTime)
                ? Results.Text("\"OK\"", "application/json")
                : Results.NotFound();
        });

        // A reviewer's call on the web site's review screen: Action=accept|reject, or Status=n; Note; Markup
        app.MapPost("/review/{captureCode}", async (string captureCode, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            int? status = form["Action"].ToString().ToLowerInvariant() switch
            {
                "accept" => JobStore.Status("ReviewAccepted", (int)PhotoCaptureStatus.Accepted),
                "reject" => JobStore.Status("ReviewRejected", (int)PhotoCaptureStatus.Rejected),
                _ => int.TryParse(form["Status"], out var n) ? n : null,
            };
            return Review(store, hub, captureCode, status, form["Note"], form["Markup"], "reviewer", DateTime.Now)
                ? Json(store.CaptureList(captureCode.Substring(0, 8))?.OfType<JsonObject>().FirstOrDefault(c => (string)c["Code"] == captureCode))
                : Results.NotFound();
        });

        // Jobs' images as ImageCache asks for them
        app.MapGet("/Content/Jobs/{job}/Photos/{size:regex(^(TileLg|LoRes)$)}/{file}", (string job, string size, string file) =>
        {
            var path = Path.Combine(store.JobFolder(job), "Photos", size, file);
            return job.Contains("..") || file.Contains("..") || !File.Exists(path) ? Results.NotFound() : Results.File(path, "image/jpeg");
        });

        // RegisterDeviceUrl: the Keymaster subscription check. This stand-in has no subscriptions, so it refuses every device.
        app.MapPost("/api/Device/Register", () => Results.Json(new { Message = "This device is not registered to a subscription." }, statusCode: StatusCodes.Status403Forbidden));
    }

    /// <summary>
    /// Records a status, note or markup on a capture and pushes UpdateReceived(id,
    /// status, newNote, overlayMetadata, exportRotate, formattedNotes, allNotes) to the hub's
    /// clients. False when the capture is unknown.
    /// </summary>
    static bool Review(JobStore store, ReviewHub hub, string code, int? status, string note, string markup, string by, DateTime time)
    {
        var stamped = "";
        var markupData = "";
        var summary = store.ChangeCapture(code, false, capture =>
        {
            if (status.HasValue) capture["ReviewStatus"] = status.Value;
            stamped = JobStore.AddNote(capture, status ?? 0, note, by, time);
            if (!string.IsNullOrEmpty(markup)) capture["MarkupData"] = markup;
            markupData = capture["MarkupData"]?.ToString() ?? "";
        });
        if (summary == null) return false;

        var notes = (string)summary["Notes"];
        hub.Send("UpdateReceived", code, (int)summary["Status"], stamped, markupData, (int)summary["ExportRotate"], PhotoCapture.PrettyFormatNotes(notes), notes);
        return true;
    }
}
