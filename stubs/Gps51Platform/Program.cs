// Stand-in for the GPS platform (GPS51), a vendor server that cannot be had here.
// It answers the protocol of the back end's Gps51Client (src/Earthwork/Gps51/Gps51Client.cs):
// POST /webapi?action={action} with a JSON body (camelCase), a JSON answer.
// Every answer is computed from the device reports in a JSON file, read at start and again
// whenever the file changes, so a test can rewrite it. Fences sent to it are kept in memory.
// Start: dotnet run --project stubs/Gps51Platform -- --urls http://127.0.0.1:5151 [--reports /absolute/path/reports.json]
// A report: deviceId, time (ISO 8601; without an offset it is local time), lon, lat, altitude (m),
// course (degrees), speed (km/h), fuel (litres), acc (ignition on), moving (0 stopped, 1 moving), alarm (bits).
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5151");
}
// Default: reports.json in the content root, which under `dotnet run --project` is this folder
// (dotnet run also makes it the working directory, against which a relative --reports resolves).
var reportFile = new ReportFile(Path.GetFullPath(builder.Configuration["reports"] ?? Path.Combine(builder.Environment.ContentRootPath, "reports.json")));
Console.WriteLine($"{reportFile.Get().Count} reports from {reportFile.Path}");
var fences = new Dictionary<int, JsonObject>();
var lastFenceId = 0;
var app = builder.Build();

app.MapPost("/webapi", async (string action, HttpRequest http) =>
{
    var body = await http.ReadFromJsonAsync<JsonObject>() ?? [];
    var query = body.Deserialize<Query>(JsonSerializerOptions.Web);
    var reports = reportFile.Get();
    // The reports of one device within [begin, end], oldest first.
    List<Report> Window(string deviceId, DateTimeOffset begin, DateTimeOffset end)
        => reports.Where(r => r.DeviceId == deviceId && r.Time >= begin && r.Time <= end).ToList();
    switch (action)
    {
        case "lastposition":
            // The newest report of each asked device, if newer than lastQueryPositionTime (Unix ms).
            return Results.Ok((query.DeviceIds ?? [])
                .Select(id => reports.LastOrDefault(r => r.DeviceId == id))
                .Where(r => r != null && r.Time.ToUnixTimeMilliseconds() > query.LastQueryPositionTime)
                .Select(r => new
                {
                    r.DeviceId, Callon = r.Lon, Callat = r.Lat, r.Altitude, r.Course, r.Speed,
                    Totaloil = r.Fuel, r.Moving, r.Alarm, ValidPositionTime = r.Time,
                }));
        case "tracks":
            return Results.Ok(new
            {
                Record = Window(query.DeviceId, query.BeginDate, query.EndDate).Select(r => new
                {
                    UpdateTime = r.Time.ToUnixTimeMilliseconds(), Callat = r.Lat, Callon = r.Lon, r.Speed,
                    Ad0 = (int)Math.Round(r.Fuel),
                }),
            });
        case "mileagedetail":
            // One record per local calendar day from the begin's day to the end's day, whole days:
            // distance in metres and time with ignition on in milliseconds.
            var firstDay = query.BeginDate.LocalDateTime.Date;
            var lastDay = query.EndDate.LocalDateTime.Date;
            if ((lastDay - firstDay).TotalDays > 366)
            {
                return Results.BadRequest(new { Cause = "window longer than a year" });
            }
            var days = new List<object>();
            for (var day = firstDay; day <= lastDay; day = day.AddDays(1))
            {
                var points = Window(query.DeviceId, new DateTimeOffset(day), new DateTimeOffset(day.AddDays(1)).AddTicks(-1));
                var pairs = points.Zip(points.Skip(1)).ToList();
                days.Add(new
                {
                    Day = day.ToString("yyyy-MM-dd"),
                    TotalDistance = Math.Round(pairs.Sum(p => Geo.Metres(p.First, p.Second)), 1),
                    TotalAcc = (long)pairs.Where(p => p.First.Acc).Sum(p => (p.Second.Time - p.First.Time).TotalMilliseconds),
                });
            }
            return Results.Ok(new { Records = days });
        case "reportoilmanhour":
            // Per device with reports in the window: distance in km and fuel used (first - last, not negative).
            return Results.Ok(new
            {
                Records = (query.DeviceIds ?? [])
                    .Select(id => (id, points: Window(id, query.BeginDate, query.EndDate)))
                    .Where(d => d.points.Count > 0)
                    .Select(d => new
                    {
                        DeviceId = d.id,
                        Summary = new
                        {
                            TotalDistance = Math.Round(d.points.Zip(d.points.Skip(1)).Sum(p => Geo.Metres(p.First, p.Second)) / 1000, 3),
                            TotalOil = Math.Round(Math.Max(0, d.points[0].Fuel - d.points[^1].Fuel), 3),
                        },
                    }),
            });
        case "addgeofence":
            lock (fences)
            {
                body["id"] = ++lastFenceId;
                fences[lastFenceId] = body;
                return Results.Ok(new { IsSuccessful = true, Record = new { Id = lastFenceId } });
            }
        case "editgeofence":
            lock (fences)
            {
                var id = (int?)body["id"] ?? 0;
                if (!fences.ContainsKey(id))
                {
                    return Results.Ok(new { IsSuccessful = false, Cause = $"no fence {id}" });
                }
                fences[id] = body;
                return Results.Ok(new { IsSuccessful = true });
            }
        case "geofences":
            // Not called by the back end: lets a test see the fences it was sent.
            lock (fences)
            {
                return Results.Ok(fences.Values.Select(f => f.DeepClone()).ToList());
            }
        default:
            return Results.BadRequest(new { Cause = $"unknown action {action}" });
    }
});

app.Run();

/// <summary>The fields of a request body that the queries read.</summary>
record Query(long LastQueryPositionTime, string DeviceId, List<string> DeviceIds, DateTimeOffset BeginDate, DateTimeOffset EndDate);

/// <summary>One report of a device, as in the reports file.</summary>
record Report(string DeviceId, DateTimeOffset Time, double Lon, double Lat, double Altitude, double Course, double Speed, double Fuel, bool Acc, int Moving, long Alarm);

/// <summary>The reports file, read again when its time or size changes; a file that does not parse keeps the last good reports.</summary>
class ReportFile(string path)
{
    public string Path => path;

    private (DateTime, long) _stamp;
    private List<Report> _reports = [];

    public List<Report> Get()
    {
        lock (this)
        {
            var info = new FileInfo(path);
            var stamp = (info.LastWriteTimeUtc, info.Exists ? info.Length : -1);
            if (stamp != _stamp)
            {
                try
                {
                    _reports = JsonSerializer.Deserialize<List<Report>>(File.ReadAllText(path), JsonSerializerOptions.Web).OrderBy(r => r.Time).ToList();
                    _stamp = stamp;
                }
                catch (Exception e) when (e is IOException or JsonException)
                {
                    Console.Error.WriteLine($"reports file {path}: {e.Message}");
                }
            }
            return _reports;
        }
    }
}

/// <summary>Great-circle distance.</summary>
static class Geo
{
    public static double Metres(Report a, Report b)
    {
        const double R = 6371008.8, Rad = Math.PI / 180;
        var dLat = (b.Lat - a.Lat) * Rad;
        var dLon = (b.Lon - a.Lon) * Rad;
        var h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(a.Lat * Rad) * Math.Cos(b.Lat * Rad) * Math.Pow(Math.Sin(dLon / 2), 2);
        return 2 * R * Math.Asin(Math.Sqrt(h));
    }
}
