// Stands in for the web site's job database and file store: projects, job templates, jobs and their captures as JSON files in a data folder.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Dravoto.Models.JobModels;
using Dravoto.Models.PhotoLogModels;
using SkiaSharp;

namespace WebSite;

/// <summary>
/// Layout: Projects/{code}.json (a Project), Templates/{key}.json (the PhotoLog a job is cloned
/// from, with its Lexicon), Jobs/{code}/Job.json (the Job graph the app downloads, captures
/// included), Jobs/{code}/Uploads/ (files as received), Jobs/{code}/Photos/TileLg and LoRes.
/// </summary>
public class JobStore
{
    /// <summary>Plain JSON text, without escaping "+" or "&lt;" as the web encoder would.</summary>
    public static readonly JsonSerializerOptions Plain = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly JsonSerializerOptions Indented = new(Plain) { WriteIndented = true };
    readonly object _lock = new();

    public string Root { get; }

    public JobStore(string root)
    {
        Root = Path.GetFullPath(root);
        var sample = Path.Combine(AppContext.BaseDirectory, "Data");
        // An empty or new folder starts with the sample data shipped beside the app.
        if (!Directory.Exists(Path.Combine(Root, "Jobs")) && Directory.Exists(sample) && Path.GetFullPath(sample) != Root)
        {
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(Root, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
        Directory.CreateDirectory(Path.Combine(Root, "Jobs"));
    }

    /// <summary>The status a capture gets from the models' enum by name, so both sides use the same numbers.</summary>
    public static int Status(string name, int fallback) => Enum.TryParse<PhotoCaptureStatus>(name, out var s) ? (int)s : fallback;

    static readonly int[] NotReviewStatuses = new[] { "Unspecified", "NoteAdded", "Any", "Unknown", "NoChange" }
        .Select(n => Status(n, int.MinValue)).ToArray();

    static JsonObject Read(string path) => JsonNode.Parse(File.ReadAllText(path)).AsObject();

    static void Write(string path, JsonNode node)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, node.ToJsonString(Indented));
    }

    static string Str(JsonNode node, string name) => node?[name]?.GetValue<string>() ?? "";

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    static IEnumerable<JsonObject> Items(JsonNode node, string name) => (node?[name] as JsonArray ?? new JsonArray()).OfType<JsonObject>();

    string JobFile(string code) => Path.Combine(Root, "Jobs", code, "Job.json");

    public string JobFolder(string code) => Path.Combine(Root, "Jobs", code);

    #region Projects, templates and jobs

    public JsonArray Projects()
    {
        var list = new JsonArray();
        foreach (var file in Directory.GetFiles(Path.Combine(Root, "Projects"), "*.json").OrderBy(f => f))
        {
            var project = Read(file);
            list.Add(new JsonObject { ["Key"] = Str(project, "Code"), ["Value"] = Str(project, "Name") });
        }
        return list;
    }

    /// <summary>The project's templates (its JobTemplateLookupList).</summary>
    public JsonArray Templates(string projectCode)
    {
        var list = new JsonArray();
        var file = Path.Combine(Root, "Projects", projectCode + ".json");
        if (!File.Exists(file)) return null;
        foreach (var item in JobTemplateLookup.Parse(Str(Read(file), "JobTemplateLookupList_SerializedValue")))
        {
            list.Add(new JsonObject { ["Key"] = item.Key, ["Value"] = item.Value });
        }
        return list;
    }

    /// <summary>
    /// Finds a job by record locator (its code), else by site code and job reference.
    /// </summary>
    public JsonObject FindJob(string recordLocator, string jobRef, string siteCode)
    {
        lock (_lock)
        {
            if (!string.IsNullOrEmpty(recordLocator))
            {
                var file = Directory.GetDirectories(Path.Combine(Root, "Jobs")).Select(d => Path.Combine(d, "Job.json"))
                    .FirstOrDefault(f => Same(Path.GetFileName(Path.GetDirectoryName(f)), recordLocator) && File.Exists(f));
                return file == null ? null : Read(file);
            }
            if (string.IsNullOrEmpty(jobRef) || string.IsNullOrEmpty(siteCode)) return null;
            return AllJobs().FirstOrDefault(j => Same(Str(j, "CustomerJobCode"), jobRef) && Same(Str(j["Site"], "Code"), siteCode));
        }
    }

    IEnumerable<JsonObject> AllJobs() => Directory.GetDirectories(Path.Combine(Root, "Jobs"))
        .Select(d => Path.Combine(d, "Job.json")).Where(File.Exists).Select(Read);

    /// <summary>
    /// Makes a job from a template: a photo log code of 8 characters (the one asked for when it is
    /// free, else a new one) that every section, set and photo code starts with. Returns the log.
    /// </summary>
    public JsonObject CreateJob(string templateName, string code, string name, string jobRef, string siteCode, string siteName, string projectCode)
    {
        var templateFile = Path.Combine(Root, "Templates", templateName + ".json");
        if (string.IsNullOrEmpty(templateName) || !File.Exists(templateFile)) return null;

        lock (_lock)
        {
            var log = Read(templateFile);
            var templateCode = Str(log, "Code");
            if (code == null || !Regex.IsMatch(code, "^[A-Za-z0-9]{8}$") || Directory.Exists(JobFolder(code)))
            {
                do code = string.Concat(Enumerable.Range(0, 8).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[Random.Shared.Next(32)]));
                while (Directory.Exists(JobFolder(code)));
            }
            if (string.IsNullOrEmpty(name) || name == "{auto}")
            {
                name = $"{Str(log, "Name")} {jobRef}".Trim();
            }

            string Recode(string childCode) => childCode.StartsWith(templateCode) ? code + childCode.Substring(templateCode.Length) : code + "." + childCode;
            log["Code"] = code;
            log["Name"] = name;
            foreach (var section in Items(log, "PhotoLogSections"))
            {
                section["Code"] = Recode(Str(section, "Code"));
                foreach (var set in Items(section, "PhotoSets"))
                {
                    set["Code"] = Recode(Str(set, "Code"));
                    foreach (var photo in Items(set, "Photos"))
                    {
                        photo["Code"] = Recode(Str(photo, "Code"));
                        photo["PhotoCaptures"] = new JsonArray();
                        photo["CaptureCount"] = 0;
                    }
                }
            }

            var job = new JsonObject
            {
                ["Code"] = code,
                ["Name"] = name,
                ["JobStatus"] = (int)JobStatus.Ready,
                ["CreatedUtcDate"] = DateTime.UtcNow,
                ["TemplateName"] = templateName,
                ["Notes"] = "",
                ["CustomerJobCode"] = jobRef ?? "",
                ["ProjectCode"] = projectCode ?? "",
                ["Site"] = new JsonObject
                {
                    ["Code"] = siteCode ?? "",
                    ["Name"] = siteName ?? "",
                    // The app reads a site's coordinates without a null check: an unknown place is 0, 0.
                    ["Address"] = new JsonObject { ["Name"] = siteName ?? "", ["Latitude"] = 0.0, ["Longitude"] = 0.0 },
                },
                ["JobFolders"] = new JsonArray(new JsonObject { ["Code"] = code, ["Name"] = name, ["PhotoLogs"] = new JsonArray(log.DeepClone()) }),
            };
            Write(JobFile(code), job);
            return log;
        }
    }

    #endregion

    #region Captures

    static IEnumerable<(JsonObject section, JsonObject set, JsonObject photo)> Photos(JsonObject job) =>
        from folder in Items(job, "JobFolders")
        from log in Items(folder, "PhotoLogs")
        from section in Items(log, "PhotoLogSections")
        from set in Items(section, "PhotoSets")
        from photo in Items(set, "Photos")
        select (section, set, photo);

    /// <summary>The capture summaries of a job, or null when there is no such job.</summary>
    public JsonArray CaptureList(string jobCode)
    {
        lock (_lock)
        {
            var file = JobFile(jobCode);
            if (!File.Exists(file)) return null;
            var list = new JsonArray();
            foreach (var (section, set, photo) in Photos(Read(file)))
            {
                foreach (var capture in Items(photo, "PhotoCaptures"))
                {
                    list.Add(Summary(section, set, photo, capture));
                }
            }
            return list;
        }
    }

    /// <summary>
    /// The app's PhotoCaptureSummary; CapturedDate in the "/Date(ms+hhmm)/" form it parses.
    /// </summary>
    static JsonObject Summary(JsonObject section, JsonObject set, JsonObject photo, JsonObject capture)
    {
        string date = null;
        DateTime? utc = null;
        if (DateTimeOffset.TryParse(Str(capture, "CapturedDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var captured))
        {
            var offset = captured.Offset;
            date = $"/Date({captured.ToUnixTimeMilliseconds()}{(offset < TimeSpan.Zero ? "-" : "+")}{offset.Duration():hhmm})/";
            utc = captured.UtcDateTime;
        }
        return new JsonObject
        {
            ["Code"] = Str(capture, "Code"),
            ["CapturedDate"] = date,
            ["CapturedUtcDate"] = utc,
            ["FileName"] = Str(capture, "FileName"),
            ["Status"] = capture["ReviewStatus"]?.GetValue<int>() ?? 0,
            ["ShortName"] = Str(photo, "Name"),
            ["LongName"] = $"{Str(set, "Name")} {Str(photo, "Name")}",
            ["FullName"] = $"{Str(section, "Name")} / {Str(set, "Name")} / {Str(photo, "Name")}",
            ["GroupName"] = Str(set, "Name"),
            ["SectionName"] = Str(section, "Name"),
            ["ExportRotate"] = capture["ExportRotate"]?.GetValue<int>() ?? 0,
            ["Notes"] = Str(capture, "Notes"),
        };
    }

    /// <summary>
    /// Runs change on the capture (made first when create is set and its photo exists) and saves
    /// the job. Returns the capture's summary, or null when the job, photo or capture is unknown.
    /// </summary>
    public JsonObject ChangeCapture(string captureCode, bool create, Action<JsonObject> change)
    {
        var underscore = captureCode.LastIndexOf('_');
        if (captureCode.Length < 8 || underscore < 3) return null;
        var photoCode = captureCode.Remove(underscore - 3);

        lock (_lock)
        {
            var file = JobFile(captureCode.Substring(0, 8));
            if (!File.Exists(file)) return null;
            var job = Read(file);
            foreach (var (section, set, photo) in Photos(job).Where(p => Str(p.photo, "Code") == photoCode))
            {
                var captures = photo["PhotoCaptures"] as JsonArray ?? (JsonArray)(photo["PhotoCaptures"] = new JsonArray());
                var capture = captures.OfType<JsonObject>().FirstOrDefault(c => Str(c, "Code") == captureCode);
                if (capture == null)
                {
                    if (!create) return null;
                    capture = new JsonObject
                    {
                        ["Code"] = captureCode,
                        ["Notes"] = "",
                        ["MarkupData"] = "",
                        ["FileName"] = "",
                        ["ReviewStatus"] = Status("AwaitingReview", 0),
                        ["CapturedDate"] = null,
                        ["Latitude"] = 0.0,
                        ["Longitude"] = 0.0,
                        ["ExportRotate"] = 0,
                    };
                    captures.Add(capture);
                    photo["CaptureCount"] = captures.Count;
                }
                change(capture);
                Write(file, job);
                return Summary(section, set, photo, capture);
            }
            return null;
        }
    }

    /// <summary>
    /// Appends a note in the notes format (text&lt;by:source;date:yyMMddHHmmss[;status:n]&gt;)
    /// through the models' own PhotoCapture.AddNote, and returns the stamped note.
    /// </summary>
    public static string AddNote(JsonObject capture, int status, string note, string by, DateTime clientTime)
    {
        if (string.IsNullOrEmpty(note)) return "";
        var entity = new PhotoCapture { Notes = Str(capture, "Notes") };
        var stamped = "";
        // The notes parsers read a status of at most two characters.
        entity.AddNote(status >= -9 && status <= 99 ? status : 0, note, "", by, DateTime.UtcNow, clientTime, ref stamped);
        capture["Notes"] = entity.Notes;
        return stamped;
    }

    /// <summary>Whether a status sent by the app is a review status to record (not "no change" or an event).</summary>
    public static bool IsReviewStatus(int status) => !NotReviewStatuses.Contains(status);

    #endregion

    #region Uploads

    /// <summary>
    /// The capture code a file is named after: {code}.jpg.thumb.jpg, {code}.jpeg, {code}.xml or
    /// {code}[NNNN].xml, with the "(n)" the outbox adds to a repeated name.
    /// </summary>
    public static string CaptureCodeOf(string fileName)
    {
        var name = Regex.Replace(fileName, @"\(\d+\)(?=\.[^.]+$)", "");
        var match = Regex.Match(name, @"^(?<code>.+?)(\[\d+\])?(\.jpg\.thumb\.jpg|\.jpeg|\.jpg|\.xml)$", RegexOptions.IgnoreCase);
        return match.Success ? match.Groups["code"].Value : null;
    }

    /// <summary>
    /// Keeps an uploaded file under its job (the first 8 characters of its name). An image gets
    /// its tile and low-resolution copies and its capture; metadata XML fills the capture's date,
    /// place and notes. Returns false when the job is unknown.
    /// </summary>
    public bool StoreUpload(string fileName, byte[] bytes, out bool isImage)
    {
        isImage = false;
        if (fileName.Length < 8 || fileName.Contains("..")) return false;
        var folder = JobFolder(fileName.Substring(0, 8));
        if (!File.Exists(Path.Combine(folder, "Job.json"))) return false;

        Directory.CreateDirectory(Path.Combine(folder, "Uploads"));
        File.WriteAllBytes(Path.Combine(folder, "Uploads", fileName), bytes);

        var code = CaptureCodeOf(fileName);
        if (code == null) return true;

        if (fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
        {
            StoreMetadata(code, bytes);
        }
        else
        {
            isImage = true;
            WriteScaled(bytes, Path.Combine(folder, "Photos", "TileLg", code + ".jpg"), 300);
            WriteScaled(bytes, Path.Combine(folder, "Photos", "LoRes", code + ".jpg"), 1024);
            ChangeCapture(code, true, capture => capture["FileName"] = code + ".jpg");
        }
        return true;
    }

    /// <summary>Reads the app's CaptureMetadata XML (namespace http://www.photolog.example).</summary>
    void StoreMetadata(string code, byte[] bytes)
    {
        System.Xml.Linq.XElement root;
        try { root = System.Xml.Linq.XDocument.Load(new MemoryStream(bytes)).Root; }
        catch (System.Xml.XmlException) { return; }
        string Value(string name) => root.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? "";
        double Number(string name) => double.TryParse(Value(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

        var eventType = Value("EventType");
        var dated = DateTimeOffset.TryParse(Value("EventTimestamp"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var local)
            & DateTime.TryParse(Value("EventUtcTimestamp"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var utc);
        // The local time is written without its offset; the UTC time gives it back.
        var captured = new DateTimeOffset(local.DateTime, TimeSpan.FromMinutes(Math.Round((local.DateTime - utc).TotalMinutes)));

        ChangeCapture(code, eventType != "NoteAdded", capture =>
        {
            if (eventType != "NoteAdded" && dated)
            {
                capture["CapturedDate"] = captured.ToString("o", CultureInfo.InvariantCulture);
                capture["Latitude"] = Number("Latitude");
                capture["Longitude"] = Number("Longitude");
            }
            var note = Value("Notes");
            var by = string.IsNullOrEmpty(Value("DeviceCode")) ? "appuser" : Value("DeviceCode");
            // A file sent twice adds its note once.
            if (!string.IsNullOrEmpty(note) && !Str(capture, "Notes").Contains($"{note}<by:{by};date:{captured.DateTime:yyMMddHHmmss}"))
            {
                AddNote(capture, 0, note, by, captured.DateTime);
            }
        });
    }

    /// <summary>Writes a JPEG no larger than maxSide on its longer side; bytes that don't decode are kept as they are.</summary>
    static void WriteScaled(byte[] bytes, string path, int maxSide)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using var bitmap = SKBitmap.Decode(bytes);
        if (bitmap == null)
        {
            File.WriteAllBytes(path, bytes);
            return;
        }
        var scale = Math.Min(1.0, (double)maxSide / Math.Max(bitmap.Width, bitmap.Height));
        using var scaled = bitmap.Resize(new SKImageInfo(Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale))), SKFilterQuality.Medium);
        using var image = SKImage.FromBitmap(scaled);
        using var data = image.Encode(SKEncodedImageFormat.Jpeg, 80);
        File.WriteAllBytes(path, data.ToArray());
    }

    #endregion
}
