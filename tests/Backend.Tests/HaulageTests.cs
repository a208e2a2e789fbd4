/*
 * Integration tests run against the app in EarthworkFixture. Truck positions go in over HTTP or
 * through the platform forward endpoint, and the tests read back the area visits, the trips with
 * their category, confirmation, volume and duration, and the per-area daily stats. Each test
 * builds its own project, two fenced areas and a truck through SiteAsync, using ids from a shared
 * counter. Because the list endpoints return every row, the helpers filter client-side by those
 * ids. Effects of published CAP messages arrive asynchronously, so tests poll with WaitForAsync
 * before asserting.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Geometries;
using RenneVik.Caching;
using RenneVik.Earthwork;
using Xunit;

namespace Backend.Tests;

/// <summary>
/// Area visits, trips and statistics: a truck's positions become visits (TruckLog), two valid visits a trip
/// (HaulingLog), its track, distance and fuel are analysed, and the day's WorkAreaStats are refreshed.
/// Work area A spans 114.01..114.02 E, B 114.04..114.05 E (22.51..22.52 N); O, M and E lie outside both.
/// </summary>
[Collection("app")]
public class HaulageTests(EarthworkFixture app)
{
    /// <summary>
    /// Work-area category values, which are distinct from the trip categories 0..2. The tests
    /// expect a trip from a Bulk area to a FirstHaul area to get trip category 1 and one to a
    /// BackHaul area to get category 2. The stats rows carry these area values, such as up area 1
    /// and down area 4 for category 2.
    /// </summary>
    const int Bulk = 1, FirstHaul = 2, BackHaul = 4;
    /// <summary>
    /// One hour after midnight, so offsets up to +35 minutes stay on today. The track test's -85
    /// and -90 minute points fall on the previous evening.
    /// </summary>
    static readonly DateTime T0 = DateTime.Today.AddHours(1);
    /// <summary>
    /// The first id handed out by Next is 6_000_001.
    /// </summary>
    static long _seq = 6_000_000;
    /// <summary>
    /// A and B sit at the centres of their 0.01° squares. O, M and E lie at latitude 22.50, below
    /// both squares' 22.51 edge, so they count as outside.
    /// </summary>
    static readonly Dictionary<char, (double Lon, double Lat)> Places = new()
    {
        ['O'] = (114.000, 22.500), ['A'] = (114.015, 22.515), ['M'] = (114.030, 22.500), ['B'] = (114.045, 22.515), ['E'] = (114.060, 22.500),
    };
    /// <summary>
    /// Each step is a place letter followed by minutes after T0. This route enters A at 5, leaves
    /// it at M 15, enters B at 25 and leaves at E 35, giving two closed visits in different areas.
    /// </summary>
    const string Route = "O0 A5 M15 B25 E35";
    readonly HttpClient _http = app.CreateClient();

    /// <summary>
    /// Site holds the ids that SiteAsync created (0 for A and B when no areas were made), the
    /// truck's number, which doubles as the name tag, and its GPS number.
    /// </summary>
    record Site(long Project, long A, long B, long Truck, string Number, string Gps);

    /// <summary>
    /// Atomic increment, so each call returns a fresh value even if tests run concurrently.
    /// </summary>
    static long Next() => Interlocked.Increment(ref _seq);

    [Fact]
    public async Task Positions_over_http_become_visits_a_trip_and_the_days_stats()
    {
        var s = await SiteAsync([Bulk], [FirstHaul]);
        await DriveAsync(s, Route);

        Assert.Equal(new[] { "A 5-15", "B 25-35" }, await VisitsAsync(s));
        var trip = Assert.Single(await TripsAsync(s));
        Assert.Equal(1, trip.GetProperty("category").GetInt32());
        Assert.True(trip.GetProperty("isComfirm").GetBoolean());
        // The trip's volume is the truck's cargo capacity set in SiteAsync.
        Assert.Equal(18.5m, trip.GetProperty("volume").GetDecimal());
        // 1800 seconds is minutes 5 to 35, from entering A to leaving B.
        Assert.Equal(1800, trip.GetProperty("duration").GetInt64());
        // Each end area gets one row for today under its own category, with the whole trip volume.
        Assert.Equal(new[] { $"{s.A} {Bulk} 18.50", $"{s.B} {FirstHaul} 18.50" }, await StatsAsync(s.A, s.B));
        // The project's fences are cached (GeoJSON through the NTS converters) under the project id.
        var fences = await app.Services.GetRequiredService<ICache>().RetrieveAsync<Dictionary<long, Polygon>>($"RenneVik.Earthwork.GeoFenceArea:{s.Project}");
        Assert.Equal(new[] { s.A, s.B }.Order(), fences.Keys.Order());
    }

    [Fact]
    public async Task Positions_forwarded_by_the_platform_become_visits_and_a_trip()
    {
        // Area B is BackHaul, so the expected trip category is 2.
        var s = await SiteAsync([Bulk], [BackHaul]);
        // Alarm bits: 2 enter landmark, 4 exit landmark, 64 overtime park are kept; a message without one is dropped.
        foreach (var (place, minute, alarm) in new[] { ('O', 0, 2), ('A', 5, 2), ('M', 12, 0), ('M', 15, 4), ('B', 25, 64), ('E', 35, 4) })
        {
            // The M position at minute 12 has alarm 0 and is dropped, so A's exit is expected at
            // 15 rather than 12.
            var forward = await _http.PostAsJsonAsync("api/earthwork/gps51/forward", new
            {
                deviceId = s.Gps, lon = Places[place].Lon, lat = Places[place].Lat, altitude = 10, course = 90,
                validPositionTime = T0.AddMinutes(minute), uniAlarm = alarm,
            });
            // Every message is answered with true, including the one that is dropped.
            Assert.True(await forward.Content.ReadFromJsonAsync<bool>());
        }

        // Forwarded positions are processed asynchronously, so the test waits for the trip before
        // reading visits.
        await EarthworkFixture.WaitForAsync(async () => (await TripsAsync(s)).Length == 1, "the forwarded trip");
        Assert.Equal(new[] { "A 5-15", "B 25-35" }, await VisitsAsync(s));
        Assert.Equal(2, (await TripsAsync(s))[0].GetProperty("category").GetInt32());
    }

    [Fact]
    public async Task AnalyzeHauling_turns_the_devices_track_points_into_the_trips_track()
    {
        // Only a truck is needed here; the trip is written directly rather than built from visits.
        var s = await SiteAsync([], [], areas: false);
        // The trip began before midnight.
        var id = await TripAsync(new { truckId = s.Truck, upInTime = T0.AddMinutes(-85), downOutTime = T0.AddMinutes(35), volume = 10, isValid = true });
        // The -90 minute point lies before the load-in time of -85 and must not appear in the
        // track.
        foreach (var (minute, lon) in new[] { (-90, 114.00), (-85, 114.01), (20, 114.03), (35, 114.05) })
            await PostAsync("vehicle-track-log/set", new { deviceId = s.Gps, updateTime = new DateTimeOffset(T0.AddMinutes(minute)).ToUnixTimeMilliseconds(), callon = lon, callat = 22.5 });

        // The message body is just the GPS number of the device whose points are analysed.
        await app.PublishAsync(EarthworkConst.Cap.TOPIC_HaulingLog_AnalyzeHauling, s.Gps);

        // isFinish signals that the track has been written.
        await EarthworkFixture.WaitForAsync(async () => (await GetTripAsync(id)).GetProperty("isFinish").GetBoolean(), "the analysed track");
        var track = (await GetTripAsync(id)).GetProperty("tracks");
        Assert.Equal("LineString", track.GetProperty("type").GetString());
        // Only the points within the trip's window (load-in to unload-out) make the line.
        Assert.Equal(new[] { 114.01, 114.03, 114.05 }, track.GetProperty("coordinates").EnumerateArray().Select(c => c[0].GetDouble()).Order());
    }

    [Fact]
    public async Task AnalyzeOilManHourByTime_stores_the_platforms_distance_and_fuel_and_refreshes_stats()
    {
        // The GPS number matches no truck, and up is unique, so TripAsync finds the trip by its
        // upAreaId.
        var (gps, up, down) = ($"HAULG{Next()}", Next(), Next());
        var id = await TripAsync(new { upAreaId = up, downAreaId = down, category = 1, upInTime = T0.AddMinutes(5), downOutTime = T0.AddMinutes(35), volume = 10 });
        // 0.01 degree of latitude is 1.112 km: two steps inside the window, one more after it.
        await app.WriteReportsAsync(
            Report(gps, 5, 22.50, 100), Report(gps, 20, 22.51, 99), Report(gps, 35, 22.52, 97.5), Report(gps, 50, 22.60, 90));

        // The window sent here matches the trip's load-in and unload-out, so the minute-50 report,
        // at 22.60 with fuel 90, falls outside it.
        await app.PublishAsync(EarthworkConst.Cap.TOPIC_HaulingLog_AnalyzeOilManHourByTime,
            new { Id = id, GpsNo = gps, UpInTime = T0.AddMinutes(5), DownOutTime = T0.AddMinutes(35) });

        await EarthworkFixture.WaitForAsync(async () => (await GetTripAsync(id)).GetProperty("distance").GetDecimal() > 0, "distance and fuel");
        var trip = await GetTripAsync(id);
        // 2 × 1.112 km = 2.224 km, stored as 2.22.
        Assert.Equal(2.22m, trip.GetProperty("distance").GetDecimal());
        // Fuel goes from 100 at minute 5 to 97.5 at minute 35, which is 2.5.
        Assert.Equal(2.5m, trip.GetProperty("totaloil").GetDecimal());
        // The refreshed row of the up area carries the trip's mileage.
        var stats = await ListAsync("work-area-stats", x => x.GetProperty("waId").GetInt64() == up);
        Assert.Equal(2.22m, Assert.Single(stats).GetProperty("totalMileage").GetDecimal());
    }

    [Fact]
    public async Task Set_category_corrects_and_confirms_the_trip_and_refreshes_stats()
    {
        var (up, down) = (Next(), Next());
        // A trip stored with category 0 and no confirmation, ready to be corrected.
        var id = await TripAsync(new { upAreaId = up, downAreaId = down, category = 0, isComfirm = false, upInTime = T0.AddMinutes(5), downOutTime = T0.AddMinutes(35), volume = 12 });

        // key is the trip id and value is the new category.
        Assert.True((await PostAsync("hauling-log/set-category", new { key = id, value = 2 })).GetBoolean());

        var trip = await GetTripAsync(id);
        Assert.Equal(2, trip.GetProperty("category").GetInt32());
        Assert.True(trip.GetProperty("isComfirm").GetBoolean());
        // Category 2 means Bulk at the up area and BackHaul at the down area, each with the volume
        // of 12.
        Assert.Equal(new[] { $"{up} {Bulk} 12.00", $"{down} {BackHaul} 12.00" }, await StatsAsync(up, down));
    }

    [Theory]
    [InlineData(1, 0)] // UnKnown is no correction
    [InlineData(0, 2)] // no trip has a key of 0 or below
    [InlineData(-3, 1)]
    public async Task Set_category_refuses_unknown_and_a_bad_key(long key, int category)
    {
        // The raw client is used here because PostAsync would fail the test on a non-success
        // status.
        var response = await _http.PostAsJsonAsync("api/earthwork/hauling-log/set-category", new { key, value = category });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("Error", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }

    [Fact]
    public async Task Stats_refresh_over_http_rebuilds_the_days_rows()
    {
        var (up, down) = (Next(), Next());
        // Stored through hauling-log set, which is expected to write no stats rows until the
        // refresh.
        await TripAsync(new { upAreaId = up, downAreaId = down, category = 1, upInTime = T0, downOutTime = T0.AddMinutes(30), volume = 7, distance = 1.5 });
        Assert.Empty(await StatsAsync(up, down));

        // The refresh takes the day as yyyy-MM-dd and answers true.
        Assert.True(await _http.GetFromJsonAsync<bool>($"api/earthwork/work-area-stats/refresh?date={DateTime.Today:yyyy-MM-dd}"));

        Assert.Equal(new[] { $"{up} {Bulk} 7.00", $"{down} {FirstHaul} 7.00" }, await StatsAsync(up, down));
        var row = await ListAsync("work-area-stats", x => x.GetProperty("waId").GetInt64() == up);
        // totalMileage comes from the trip's stored distance of 1.5.
        Assert.Equal(1.5m, row[0].GetProperty("totalMileage").GetDecimal());
    }

    [Theory]
    [InlineData("O0 A5 M15 A10 A20", "A 5-15,A 20-open", true)] // back into the area just left: a second visit, not before the exit
    [InlineData("A10 A5 M3 M20", "A 5-20", true)] // an earlier position inside moves the entry; an earlier one outside is ignored
    [InlineData("O0 M10 E20", "", true)] // outside every area: no visit
    [InlineData("A5 M15", "", false)] // the truck's project has no work areas
    public async Task Visit_rules(string positions, string visits, bool areas)
    {
        // The areas flag controls whether the project gets any work areas at all.
        var s = await SiteAsync([Bulk], [FirstHaul], areas);
        await DriveAsync(s, positions);
        // An empty expectation splits into no entries, which matches a truck with no visits.
        Assert.Equal(visits.Split(',', StringSplitOptions.RemoveEmptyEntries), await VisitsAsync(s));
        // None of these position sets yields two visits in different areas, so no trip is made.
        Assert.Empty(await TripsAsync(s));
    }

    [Fact]
    public async Task A_truck_whose_last_area_was_disabled_still_opens_visits_elsewhere()
    {
        var s = await SiteAsync([Bulk], [FirstHaul]);
        await DriveAsync(s, "A5");
        // A is disabled while its visit is still open.
        Assert.True((await PostAsync("work-area/disabled", new { key = s.A, value = true })).GetBoolean());
        await DriveAsync(s, "M15 B25");
        // The M position at 15 does not close A's visit after A is disabled, yet B still opens a
        // visit at 25.
        Assert.Equal(new[] { "A 5-open", "B 25-open" }, await VisitsAsync(s));
    }

    [Theory]
    [InlineData(new[] { Bulk }, new[] { FirstHaul }, 1, true)] // loading -> fill: FirstHaul
    [InlineData(new[] { Bulk }, new[] { BackHaul }, 2, true)] // loading -> dump: BackHaul
    [InlineData(new[] { FirstHaul }, new[] { BackHaul }, 0, true)] // anything else: UnKnown
    [InlineData(new[] { Bulk, FirstHaul }, new[] { Bulk, FirstHaul }, 1, false)] // both ends loading and fill: unconfirmed
    public async Task Trip_category_rules(int[] up, int[] down, int category, bool confirmed)
    {
        // Each area gets the listed categories, and the trip is driven along the standard route.
        var s = await SiteAsync(up, down);
        await DriveAsync(s, Route);
        var trip = Assert.Single(await TripsAsync(s));
        Assert.Equal(category, trip.GetProperty("category").GetInt32());
        Assert.Equal(confirmed, trip.GetProperty("isComfirm").GetBoolean());
    }

    /// <summary>A project with work areas A and B (WorkArea and WorkAreaCategory Set topics) and a truck of 18.5 m³.</summary>
    async Task<Site> SiteAsync(int[] categoriesA, int[] categoriesB, bool areas = true)
    {
        // The project id also names the areas, the truck and its GPS number, keeping this test's
        // rows apart.
        var project = Next();
        var tag = $"HAUL-{project}";
        long a = 0, b = 0;
        if (areas)
        {
            // Each area is a 0.01° square from lon to lon + 0.01 and from 22.51 to 22.52.
            foreach (var (name, lon) in new[] { ("A", 114.01), ("B", 114.04) })
                await app.PublishAsync(EarthworkConst.Cap.TOPIC_WorkArea_Set, new
                {
                    Name = tag + name, ProjectId = project, OwnerId = 1,
                    FenceAreaItems = new[] { new { X = lon, Y = 22.51 }, new { X = lon + 0.01, Y = 22.51 }, new { X = lon + 0.01, Y = 22.52 }, new { X = lon, Y = 22.52 } },
                });
            // Work areas are stored asynchronously from the topic, so the test waits until both
            // are listed.
            await EarthworkFixture.WaitForAsync(async () => (await ListAsync("work-area", x => x.GetProperty("projectId").GetInt64() == project)).Length == 2, "the work areas");
            // Areas are told apart by name, which is the tag followed by A or B.
            var ids = (await ListAsync("work-area", x => x.GetProperty("projectId").GetInt64() == project))
                .ToDictionary(x => x.GetProperty("name").GetString(), x => x.GetProperty("id").GetInt64());
            (a, b) = (ids[tag + "A"], ids[tag + "B"]);
            // One (area, category) pair per listed category. With both lists empty, the count is 0
            // and the wait below succeeds at once.
            var categories = categoriesA.Select(c => (a, c)).Concat(categoriesB.Select(c => (b, c))).ToList();
            foreach (var (area, category) in categories)
                await app.PublishAsync(EarthworkConst.Cap.TOPIC_WorkAreaCategory_Set, new { WAId = area, Category = category });
            // Waits until the number of category rows for A or B equals the number published.
            await EarthworkFixture.WaitForAsync(async () => (await ListAsync("work-area-category", x => x.GetProperty("waId").GetInt64() is var w && (w == a || w == b))).Length == categories.Count, "the area categories");
        }
        // The 18.5 capacity becomes the trip volume the tests expect.
        Assert.True((await PostAsync("dump-truck/set", new { number = tag, assetNo = tag, gpsNo = $"HAULG{project}", cargoCapacity = 18.5, projectId = project, userId = 1 })).GetBoolean());
        // The truck's number equals the tag, so exactly one row is expected.
        var truck = (await ListAsync("dump-truck", x => x.GetProperty("number").GetString() == tag)).Single().GetProperty("id").GetInt64();
        return new Site(project, a, b, truck, tag, $"HAULG{project}");
    }

    /// <summary>Sends positions such as "O0 A5" (place, minutes after T0) over HTTP, in that order.</summary>
    async Task DriveAsync(Site s, string positions)
    {
        // Steps are posted in string order, not time order, which the visit rules about earlier
        // positions depend on.
        foreach (var step in positions.Split(' '))
        {
            var (lon, lat) = Places[step[0]];
            // The location is a GeoJSON point written as [lon, lat].
            Assert.True((await PostAsync("truck-log/write", new
            {
                truckKey = s.Number, location = new { type = "Point", coordinates = new[] { lon, lat } }, time = T0.AddMinutes(int.Parse(step[1..])),
            })).GetBoolean());
        }
    }

    /// <summary>The truck's visits as "area in-out" in minutes after T0, oldest first; an open visit ends in "-open".</summary>
    async Task<string[]> VisitsAsync(Site s) => (await ListAsync("truck-log", x => x.GetProperty("truckId").GetInt64() == s.Truck))
        .Select(x => (area: x.GetProperty("areaId").GetInt64() == s.A ? "A" : "B", @in: x.GetProperty("inTime").GetDateTime(), @out: x.GetProperty("outTime").GetDateTime()))
        .OrderBy(v => v.@in)
        .Select(v => $"{v.area} {(v.@in - T0).TotalMinutes}-{(v.@out.Year < 1900 ? "open" : (v.@out - T0).TotalMinutes)}").ToArray();

    /// <summary>
    /// Trips are matched by truck id, which is unique to the test's site.
    /// </summary>
    async Task<JsonElement[]> TripsAsync(Site s) => await ListAsync("hauling-log", x => x.GetProperty("truckId").GetInt64() == s.Truck);

    /// <summary>Today's stats rows of the areas as "area category volume".</summary>
    async Task<string[]> StatsAsync(params long[] areas) => (await ListAsync("work-area-stats",
            x => areas.Contains(x.GetProperty("waId").GetInt64()) && x.GetProperty("statDate").GetDateTime() == DateTime.Today))
        .Select(x => $"{x.GetProperty("waId")} {x.GetProperty("category")} {x.GetProperty("totalVolume").GetDecimal():0.00}").Order().ToArray();

    /// <summary>Stores a trip through hauling-log set and returns its id (found by its unique up area or truck).</summary>
    async Task<long> TripAsync(object trip)
    {
        Assert.True((await PostAsync("hauling-log/set", trip)).GetBoolean());
        // Reads the anonymous object back as JSON to find which key it carries. Property names
        // keep their written camelCase.
        var fields = JsonSerializer.SerializeToElement(trip);
        // truckId is preferred; otherwise upAreaId is used. Each caller makes its chosen value
        // unique, so Single below holds.
        var key = fields.TryGetProperty("truckId", out var truck) ? ("truckId", truck.GetInt64()) : ("upAreaId", fields.GetProperty("upAreaId").GetInt64());
        return (await ListAsync("hauling-log", x => x.GetProperty(key.Item1).GetInt64() == key.Item2)).Single().GetProperty("id").GetInt64();
    }

    /// <summary>
    /// Returns the full stored trip, including the track, distance, fuel and the isFinish flag.
    /// </summary>
    async Task<JsonElement> GetTripAsync(long id) => await _http.GetFromJsonAsync<JsonElement>($"api/earthwork/hauling-log/get?id={id}");

    /// <summary>
    /// The list endpoint is posted an empty filter and returns all rows; the pick function narrows
    /// them here.
    /// </summary>
    async Task<JsonElement[]> ListAsync(string api, Func<JsonElement, bool> pick) => (await PostAsync($"{api}/list", new { })).EnumerateArray().Where(pick).ToArray();

    async Task<JsonElement> PostAsync(string path, object body)
    {
        var response = await _http.PostAsJsonAsync($"api/earthwork/{path}", body);
        // On failure, the message carries the path, status code and response body.
        Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        // Callers read either a bool result or an array from this element.
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// A platform report at a fixed longitude and speed. Only the time, latitude and fuel vary,
    /// which feed the distance and fuel analysis.
    /// </summary>
    static object Report(string gps, int minute, double lat, double fuel) => new
    {
        deviceId = gps, time = T0.AddMinutes(minute), lon = 114.0, lat, altitude = 0, course = 0, speed = 30, fuel, acc = true, moving = 1, alarm = 0,
    };
}
