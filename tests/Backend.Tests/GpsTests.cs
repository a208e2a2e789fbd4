/*
 * Checks the GPS background jobs end to end. Trucks are registered through the dump-truck API,
 * device reports are written through the fixture for its GPS platform, and a job is started by
 * publishing its topic through the fixture. Because the jobs run asynchronously, each test polls
 * with WaitForAsync until an effect shows in the API lists, in Redis keys or in the Redis streams
 * that hold published messages, and only then asserts. Devices and names carry a per-test prefix.
 * Where nothing should happen, a later marker message shows that the job has got past the case
 * under test.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using RenneVik.Earthwork;
using RenneVik.Earthwork.Response;
using StackExchange.Redis;
using Xunit;

namespace Backend.Tests;

/// <summary>The jobs that talk to the GPS platform (its stand-in fed by the fixture's reports file).</summary>
[Collection("app")]
public class GpsTests(EarthworkFixture app)
{
    const string Api = "api/earthwork";
    const string TruckLogWrite = "RenneVik.Earthwork.TruckLog:Write";
    readonly HttpClient _client = app.CreateClient();

    /// <summary>A moment of today between midnight and now (fraction 0..1), whole seconds.</summary>
    static DateTimeOffset Today(double fraction)
    {
        var now = DateTimeOffset.Now;
        var midnight = new DateTimeOffset(now.Date, now.Offset);
        // For example, at 12:00 with fraction 0.5, midnight plus floor(43200 × 0.5) seconds gives
        // 06:00. Fractions from 0 to 1 keep each report within today and not after now.
        return midnight.AddSeconds(Math.Floor((now - midnight).TotalSeconds * fraction));
    }

    /// <summary>
    /// The defaults describe a truck on the move: moving 1, speed 30, fuel 100 and ignition on.
    /// </summary>
    static object Report(string device, DateTimeOffset time, double lon, double lat, int moving = 1, double speed = 30, double fuel = 100, bool acc = true)
        => new { deviceId = device, time, lon, lat, altitude = 10, course = 90, speed, fuel, acc, moving, alarm = 0 };

    /// <summary>
    /// The number doubles as the asset number. The set response is not checked, so a failed set
    /// shows up only as a missing key in the list.
    /// </summary>
    async Task<long> TruckAsync(string number, string gpsNo)
    {
        await _client.PostAsJsonAsync($"{Api}/dump-truck/set", new { number, assetNo = number, gpsNo, cargoCapacity = 20, userId = 1 });
        return (await TrucksAsync())[number].GetProperty("id").GetInt64();
    }

    async Task<Dictionary<string, JsonElement>> TrucksAsync()
        => (await ListAsync("dump-truck")).ToDictionary(t => t.GetProperty("number").GetString());

    async Task<List<JsonElement>> ListAsync(string service)
        => (await (await _client.PostAsJsonAsync($"{Api}/{service}/list", new { })).Content.ReadFromJsonAsync<JsonElement>()).EnumerateArray().ToList();

    /// <summary>
    /// Static, so one Redis connection, opened on first use, serves every test instance of this
    /// class. Gps calls the fixture's GPS platform directly on its port.
    /// </summary>
    static ConnectionMultiplexer _redis;
    static readonly HttpClient Gps = new();

    async Task<IDatabase> RedisAsync() => (_redis ??= await ConnectionMultiplexer.ConnectAsync(app.RedisConnection)).GetDatabase();

    /// <summary>The bodies of the messages published on a topic (a Redis stream).</summary>
    async Task<List<JsonElement>> PublishedAsync(string topic)
        => (await (await RedisAsync()).StreamRangeAsync(topic)).Select(e => e["body"]).Where(b => b.HasValue)
            .Select(b => JsonDocument.Parse(b.ToString()).RootElement).ToList();

    /// <summary>
    /// Asks the GPS platform itself for its geofences, bypassing the app, so the tests see what a
    /// sync actually sent.
    /// </summary>
    async Task<List<JsonElement>> FencesAsync()
        => await (await Gps.PostAsJsonAsync($"http://127.0.0.1:{app.GpsPort}/webapi?action=geofences", new { })).Content.ReadFromJsonAsync<List<JsonElement>>();

    async Task<List<JsonElement>> TrackRowsAsync(string device)
        => (await ListAsync("vehicle-track-log")).Where(r => r.GetProperty("deviceId").GetString() == device).ToList();

    [Fact]
    public async Task LastPosition_updates_trucks_and_passes_stopped_ones_to_truck_log()
    {
        var stopped = await TruckAsync("GPS-LP-1", "GPS-LP-D1");
        var moving = await TruckAsync("GPS-LP-2", "GPS-LP-D2");
        await TruckAsync("GPS-LP-3", "GPS-LP-D3");
        // D1 ends stopped at 0.4 with fuel 150.5 after moving at 0.2, D2 is moving, and D3 has no
        // report. The assertions expect states 2, 1 and 0 for them, with positions taken from each
        // device's latest report.
        await app.WriteReportsAsync(
            Report("GPS-LP-D1", Today(0.2), 114.01, 22.01),
            Report("GPS-LP-D1", Today(0.4), 114.02, 22.02, moving: 0, speed: 0, fuel: 150.5),
            Report("GPS-LP-D2", Today(0.3), 114.03, 22.03, speed: 30, fuel: 200));

        await app.PublishAsync(EarthworkConst.Cap.TOPIC_DumpTruck_LastPosition);

        // Polls until the stopped truck reaches state 2, then reads all three trucks from one
        // later listing.
        await EarthworkFixture.WaitForAsync(async () => (await TrucksAsync())["GPS-LP-1"].GetProperty("state").GetInt32() == 2, "the positions");
        var trucks = await TrucksAsync();
        Assert.Equal("[114.02,22.02]", trucks["GPS-LP-1"].GetProperty("currentPosition").GetString());
        Assert.Equal(150.5m, trucks["GPS-LP-1"].GetProperty("currentTotaloil").GetDecimal());
        Assert.Equal(1, trucks["GPS-LP-2"].GetProperty("state").GetInt32());
        Assert.Equal(30, trucks["GPS-LP-2"].GetProperty("speed").GetDouble());
        Assert.Equal("[114.03,22.03]", trucks["GPS-LP-2"].GetProperty("currentPosition").GetString());
        Assert.Equal(0, trucks["GPS-LP-3"].GetProperty("state").GetInt32());

        List<JsonElement> logs = null;
        // Only the stopped truck is passed on to the truck log, keyed by its truck id, with
        // coordinates [lon, lat, altitude] from its last report. The moving truck's id must not
        // appear.
        await EarthworkFixture.WaitForAsync(async () => (logs = await PublishedAsync(TruckLogWrite)).Any(l => l.GetProperty("TruckKey").GetString() == stopped.ToString()), "the truck log");
        var log = logs.Single(l => l.GetProperty("TruckKey").GetString() == stopped.ToString());
        Assert.Equal([114.02, 22.02, 10], log.GetProperty("Location").GetProperty("coordinates").EnumerateArray().Select(c => c.GetDouble()));
        Assert.DoesNotContain(logs, l => l.GetProperty("TruckKey").GetString() == moving.ToString());
    }

    [Fact]
    public async Task LastPosition_marks_a_device_without_report_offline()
    {
        await TruckAsync("GPS-OFF-1", "GPS-OFF-D1");
        await app.WriteReportsAsync(Report("GPS-OFF-D1", Today(0.5), 114.2, 22.2));
        await app.PublishAsync(EarthworkConst.Cap.TOPIC_DumpTruck_LastPosition);
        await EarthworkFixture.WaitForAsync(async () => (await TrucksAsync())["GPS-OFF-1"].GetProperty("state").GetInt32() == 1, "online");

        // The next run sees a report only for another device, so GPS-OFF-D1 has none and must fall
        // back to state 0.
        await app.WriteReportsAsync(Report("GPS-OFF-OTHER", Today(0.5), 114.2, 22.2));
        await app.PublishAsync(EarthworkConst.Cap.TOPIC_DumpTruck_LastPosition);
        await EarthworkFixture.WaitForAsync(async () => (await TrucksAsync())["GPS-OFF-1"].GetProperty("state").GetInt32() == 0, "offline");
    }

    [Fact]
    public async Task MileageDetail_stores_each_trucks_distance_and_ignition_time()
    {
        await TruckAsync("GPS-MD-1", "GPS-MD-D1");
        await TruckAsync("GPS-MD-2", "GPS-MD-D2");
        DateTimeOffset t1 = Today(0.2), t2 = Today(0.4), t3 = Today(0.6);
        // Two steps of 0.01 degree of latitude north (1111.95 m each); ignition on for the first step only.
        await app.WriteReportsAsync(
            Report("GPS-MD-D1", t1, 114.0, 22.0),
            Report("GPS-MD-D1", t2, 114.0, 22.01, acc: false),
            Report("GPS-MD-D1", t3, 114.0, 22.02, acc: false));

        await app.PublishAsync(EarthworkConst.Cap.Gps51.TOPIC_DumpTruck_MileageDetail);

        await EarthworkFixture.WaitForAsync(async () => (await TrucksAsync())["GPS-MD-1"].GetProperty("totaldistance").GetDouble() > 0, "the mileage");
        var truck = (await TrucksAsync())["GPS-MD-1"];
        Assert.Equal(2223.9, truck.GetProperty("totaldistance").GetDouble(), 0.5);
        // Ignition was on only in the report at t1, so only the t1 to t2 step counts. With now at
        // 10:00, t1 is 02:00 and t2 is 04:00, giving 7,200,000 ms.
        Assert.Equal((long)(t2 - t1).TotalMilliseconds, truck.GetProperty("totalacc").GetInt64());
        // Each of the two trucks gets one AnalyzeMileageDetail message, including GPS-MD-2, which
        // has no reports at all.
        var messages = await PublishedAsync(EarthworkConst.Cap.Gps51.TOPIC_DumpTruck_AnalyzeMileageDetail);
        Assert.Single(messages, m => m.GetProperty("GpsNo").GetString() == "GPS-MD-D1");
        Assert.Single(messages, m => m.GetProperty("GpsNo").GetString() == "GPS-MD-D2");
    }

    [Fact]
    public async Task VehicleTrackLog_stores_todays_points_caches_the_last_time_and_passes_the_device_on()
    {
        const string device = "GPS-VT-D1";
        await TruckAsync("GPS-VT-1", device);
        DateTimeOffset[] times = [Today(0.2), Today(0.4), Today(0.6)];
        // The first report is a day old and must not be stored. The three from today carry fuel
        // 90, 89 and 88, which come back in the ad0 field.
        await app.WriteReportsAsync(
            Report(device, times[0].AddDays(-1), 114.3, 22.3),
            Report(device, times[0], 114.3, 22.3, fuel: 90),
            Report(device, times[1], 114.31, 22.3, fuel: 89),
            Report(device, times[2], 114.32, 22.3, fuel: 88));

        await app.PublishAsync("RenneVik.Earthwork.VehicleTrackLog:VehicleTrackLog");

        await EarthworkFixture.WaitForAsync(async () => (await PublishedAsync(EarthworkConst.Cap.TOPIC_HaulingLog_AnalyzeHauling)).Any(b => b.GetString() == device), "AnalyzeHauling");
        var rows = await TrackRowsAsync(device);
        // The stored times, in Unix milliseconds, must equal today's three report times exactly,
        // in any order.
        Assert.Equal(times.Select(t => t.ToUnixTimeMilliseconds()), rows.Select(r => r.GetProperty("updateTime").GetInt64()).Order());
        Assert.Equal([90, 89, 88], rows.OrderBy(r => r.GetProperty("updateTime").GetInt64()).Select(r => r.GetProperty("ad0").GetInt32()));
        // The device's Redis hash keeps the last stored time, here the report at 0.6.
        var cached = await (await RedisAsync()).HashGetAsync($"Gps51:VEHICLE_TRACK_KEY:{device}", "data");
        Assert.Equal(times[2], JsonSerializer.Deserialize<DateTimeOffset>(cached.ToString()));
        Assert.Single(await PublishedAsync(EarthworkConst.Cap.TOPIC_VehicleTrackLog_AnalyzeVehicleTrackLog), m => m.GetProperty("DeviceId").GetString() == device);
    }

    [Theory]
    [InlineData("EMPTY", 0.4, 0.4)]
    [InlineData("INVERTED", 0.6, 0.2)]
    [InlineData("NOPOINTS", 0.7, 0.9)]
    public async Task AnalyzeVehicleTrackLog_stores_nothing_for_an_empty_or_inverted_window(string name, double begin, double end)
    {
        string device = $"GPS-WIN-{name}", marker = $"GPS-WIN-{name}-MARK";
        // EMPTY begins and ends at 0.4, exactly on a report; INVERTED ends before it begins;
        // NOPOINTS lies after the last report at 0.6. In each case no row, cache key or
        // AnalyzeHauling message may appear.
        await app.WriteReportsAsync(
            Report(device, Today(0.2), 114.4, 22.4), Report(device, Today(0.4), 114.41, 22.4), Report(device, Today(0.6), 114.42, 22.4),
            Report(marker, Today(0.4), 114.5, 22.5));

        await app.PublishAsync(EarthworkConst.Cap.TOPIC_VehicleTrackLog_AnalyzeVehicleTrackLog,
            new AnalyzeVehicleTrackLogResponse { DeviceId = device, BeginDate = Today(begin).LocalDateTime, EndDate = Today(end).LocalDateTime });
        // The topic is handled in order: once the marker's point is stored, the window above has been handled.
        await app.PublishAsync(EarthworkConst.Cap.TOPIC_VehicleTrackLog_AnalyzeVehicleTrackLog,
            new AnalyzeVehicleTrackLogResponse { DeviceId = marker, BeginDate = Today(0.1).LocalDateTime, EndDate = DateTime.Now });
        // The marker's window, from 0.1 to now, covers its single report at 0.4, so exactly one
        // row shows that it was handled.
        await EarthworkFixture.WaitForAsync(async () => (await TrackRowsAsync(marker)).Count == 1, "the marker");

        Assert.Empty(await TrackRowsAsync(device));
        Assert.False(await (await RedisAsync()).KeyExistsAsync($"Gps51:VEHICLE_TRACK_KEY:{device}"));
        Assert.DoesNotContain(await PublishedAsync(EarthworkConst.Cap.TOPIC_HaulingLog_AnalyzeHauling), b => b.GetString() == device);
    }

    /// <summary>
    /// Publishes a four-corner square for a new work area and polls the area list until an area
    /// with that name appears. While none exists, FirstOrDefault gives a default JsonElement, whose
    /// kind is Undefined.
    /// </summary>
    async Task<long> AreaAsync(string name, long projectId)
    {
        await app.PublishAsync(EarthworkConst.Cap.TOPIC_WorkArea_Set, new
        {
            Name = name,
            ProjectId = projectId,
            FenceAreaItems = new[] { new { X = 114.6, Y = 22.6 }, new { X = 114.61, Y = 22.6 }, new { X = 114.61, Y = 22.61 }, new { X = 114.6, Y = 22.61 } },
        });
        JsonElement area = default;
        await EarthworkFixture.WaitForAsync(async () => (area = (await ListAsync("work-area")).FirstOrDefault(a => a.GetProperty("name").GetString() == name)).ValueKind != JsonValueKind.Undefined, name);
        return area.GetProperty("id").GetInt64();
    }

    /// <summary>
    /// Id 0 adds a category to the area, while passing an existing row's id changes that row. Polls
    /// until a row with this area and category is listed.
    /// </summary>
    async Task<JsonElement> CategoryAsync(long areaId, int category, long id = 0)
    {
        await app.PublishAsync(EarthworkConst.Cap.TOPIC_WorkAreaCategory_Set, new { Id = id, WAId = areaId, Category = category });
        JsonElement row = default;
        await EarthworkFixture.WaitForAsync(async () => (row = (await ListAsync("work-area-category")).FirstOrDefault(c => c.GetProperty("waId").GetInt64() == areaId && c.GetProperty("category").GetInt32() == category)).ValueKind != JsonValueKind.Undefined, "the category");
        return row;
    }

    [Fact]
    public async Task SyncGeoFence_adds_a_new_fence_then_edits_it()
    {
        var areaId = await AreaAsync("GPS-FENCE-1", 5501);
        var category = await CategoryAsync(areaId, 1);

        var added = await _client.PostAsync($"{Api}/work-area/sync-geo-fence?id={areaId}", null);
        Assert.True(await added.Content.ReadFromJsonAsync<bool>());
        var fence = Assert.Single(await FencesAsync(), f => f.GetProperty("name").GetString() == "GPS-FENCE-1");
        // Category 1 must show as fence category 2585 on the GPS platform, and category 2 later as
        // 2586. The four corners sent come back as five points.
        Assert.Equal(2585, fence.GetProperty("categoryId").GetInt32());
        Assert.Equal(5, fence.GetProperty("points").GetArrayLength());
        var fenceId = fence.GetProperty("id").GetInt32();
        var area = await _client.GetFromJsonAsync<JsonElement>($"{Api}/work-area/get?id={areaId}");
        // The fence's id is written back to the area as outId.
        Assert.Equal(fenceId, area.GetProperty("outId").GetInt32());

        // The area now has an OutId: a new category and a sync through the topic edit that fence.
        await CategoryAsync(areaId, 2, category.GetProperty("id").GetInt64());
        await app.PublishAsync(EarthworkConst.Cap.TOPIC_WorkArea_SyncGeoFence, areaId);
        await EarthworkFixture.WaitForAsync(async () => (await FencesAsync()).Single(f => f.GetProperty("id").GetInt32() == fenceId).GetProperty("categoryId").GetInt32() == 2586, "the edit");
        // There is still one fence of that name, so the second sync changed the fence rather than
        // adding another.
        Assert.Single(await FencesAsync(), f => f.GetProperty("name").GetString() == "GPS-FENCE-1");
    }

    [Fact]
    public async Task SyncGeoFence_refuses_an_area_without_category()
    {
        var areaId = await AreaAsync("GPS-FENCE-NOCAT", 5502);

        var response = await _client.PostAsync($"{Api}/work-area/sync-geo-fence?id={areaId}", null);

        // An area with no category fails with 500, sends no fence and leaves outId at 0.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.DoesNotContain(await FencesAsync(), f => f.GetProperty("name").GetString() == "GPS-FENCE-NOCAT");
        Assert.Equal(0, (await _client.GetFromJsonAsync<JsonElement>($"{Api}/work-area/get?id={areaId}")).GetProperty("outId").GetInt32());
    }

    [Fact]
    public async Task Forward_passes_a_named_alarm_through_the_topic_to_the_truck_log()
    {
        // TruckKey in this log is the device id itself, unlike the last-position job, which logs
        // by truck id.
        var response = await _client.PostAsJsonAsync($"{Api}/gps51/forward",
            new { deviceId = "GPS-FW-D1", lon = 114.7, lat = 22.7, altitude = 5, course = 180, validPositionTime = "2025-06-02T08:00:00+08:00", uniAlarm = 32 });
        Assert.True(await response.Content.ReadFromJsonAsync<bool>());

        JsonElement log = default;
        await EarthworkFixture.WaitForAsync(async () => (log = (await PublishedAsync(TruckLogWrite)).FirstOrDefault(l => l.GetProperty("TruckKey").GetString() == "GPS-FW-D1")).ValueKind != JsonValueKind.Undefined, "the truck log");
        // The log's Time is expected at midnight of the report's day, not at the full time with
        // its offset.
        Assert.Equal(new DateTime(2025, 6, 2, 0, 0, 0), log.GetProperty("Time").GetDateTime());
        Assert.Equal([114.7, 22.7, 5], log.GetProperty("Location").GetProperty("coordinates").EnumerateArray().Select(c => c.GetDouble()));
    }

    [Theory]
    [InlineData(1, true)]   // shock
    [InlineData(64, true)]  // overtime park
    [InlineData(66, true)]  // enter landmark with overtime park
    [InlineData(0, false)]
    [InlineData(128, false)]
    public async Task Receive51GpsForward_logs_only_the_named_alarms(long alarm, bool logged)
    {
        string device = $"GPS-AL-{alarm}", marker = $"GPS-AL-{alarm}-MARK";
        // The device under test is posted first, then a marker with alarm 1, which the first case
        // shows is logged. Once the marker's log appears, the device's log, if there is one, is
        // expected to be there too.
        foreach (var (id, uniAlarm) in new[] { (device, alarm), (marker, 1L) })
        {
            var response = await _client.PostAsJsonAsync($"{Api}/dump-truck/receive51-gps-forward",
                new { deviceId = id, lon = 114.8, lat = 22.8, validPositionTime = "2025-06-02T08:00:00", uniAlarm });
            Assert.True(await response.Content.ReadFromJsonAsync<bool>());
        }

        List<JsonElement> logs = null;
        await EarthworkFixture.WaitForAsync(async () => (logs = await PublishedAsync(TruckLogWrite)).Any(l => l.GetProperty("TruckKey").GetString() == marker), "the marker");
        Assert.Equal(logged, logs.Any(l => l.GetProperty("TruckKey").GetString() == device));
    }
}
