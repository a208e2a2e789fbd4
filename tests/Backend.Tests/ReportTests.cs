/*
 * Checks the report, statistics and spreadsheet export endpoints against one shared data set. The
 * first test to call Data starts SeedAsync, which publishes the areas and categories, waits for
 * them to appear, adds a truck and posts the trips; later calls await the same cached task, so
 * seeding runs once per process. Helpers build date and category filter bodies, pick one area's
 * row from the work-area page and parse exported workbooks into header-keyed rows. Most tests then
 * compare endpoint results with totals worked out from the seeded trips.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MiniExcelLibs;
using Xunit;

namespace Backend.Tests;

/// <summary>
/// Reports and exports over areas, categories and finished trips made here: area RPT-Load (Bulk) loads,
/// RPT-Dump (FirstHaul and BackHaul) unloads; trips 2025-03-10 FirstHaul (20 m3, 3.5 km, 5 L),
/// 2025-03-11 BackHaul (30, 4, 6), 2025-02-20 FirstHaul (10, 1, 2) and one today still to analyse (15, 2.5, 3).
/// </summary>
[Collection("app")]
public class ReportTests(EarthworkFixture app)
{
    const string Api = "api/earthwork";
    /// <summary>
    /// The truck is created with this GPS number, and the trajectory test posts track points and
    /// triggers analysis under the same device id.
    /// </summary>
    const string Gps = "RPT-GPS-1";
    /// <summary>
    /// Ids of the four seeded areas; None gets no category and NoStat is excluded from statistics.
    /// </summary>
    record Seed(long Load, long Dump, long None, long NoStat);
    /// <summary>
    /// Static because xUnit makes a new class instance per test; a seeding failure stays cached as
    /// a faulted task, so every later test fails the same way.
    /// </summary>
    static Task<Seed> _seed;
    static readonly object Gate = new();

    /// <summary>
    /// The lock ensures only one SeedAsync is started even if tests call Data at once.
    /// </summary>
    Task<Seed> Data() { lock (Gate) return _seed ??= SeedAsync(); }

    async Task<Seed> SeedAsync()
    {
        var client = app.CreateClient();
        double x = 100.0;
        foreach (var (name, noStat) in new[] { ("RPT-Load", false), ("RPT-Dump", false), ("RPT-None", false), ("RPT-NoStat", true) })
        {
            await app.PublishAsync("RenneVik.Earthwork.WorkArea:Set", new
            {
                Name = name, AreaName = name == "RPT-Load" ? "RPT-North" : "RPT-South", ProjectId = 70701, IsDisabledStatistics = noStat,
                FenceAreaItems = new[] { new { X = x, Y = 10.0 }, new { X = x + 0.01, Y = 10.0 }, new { X = x + 0.01, Y = 10.01 }, new { X = x, Y = 10.01 } }
            });
            // Each fence is a 0.01-degree square and the next starts 0.02 further east, so Load
            // covers 100.00 to 100.01 and Dump covers 100.02 to 100.03.
            x += 0.02;
        }
        Dictionary<string, long> areas = [];
        await EarthworkFixture.WaitForAsync(async () =>
        {
            areas = (await Post(client, "work-area/list", new { })).EnumerateArray()
                .Where(a => a.GetProperty("name").GetString().StartsWith("RPT-"))
                .ToDictionary(a => a.GetProperty("name").GetString(), a => a.GetProperty("id").GetInt64());
            // The publish is asynchronous, so polling continues until all four names are listed;
            // ToDictionary throws if a name is listed twice.
            return areas.Count == 4;
        }, "the work areas");
        var seed = new Seed(areas["RPT-Load"], areas["RPT-Dump"], areas["RPT-None"], areas["RPT-NoStat"]);
        // Load gets category 1, Dump gets 2 and 4, NoStat gets 1, and None gets none.
        foreach (var (area, category) in new[] { (seed.Load, 1), (seed.Dump, 2), (seed.Dump, 4), (seed.NoStat, 1) })
            await app.PublishAsync("RenneVik.Earthwork.WorkAreaCategory:Set", new { WAId = area, Category = category });
        // Four category rows are expected for those three areas, since Dump has two.
        await EarthworkFixture.WaitForAsync(async () => (await Post(client, "work-area-category/list", new { })).EnumerateArray()
            .Count(c => c.GetProperty("waId").GetInt64() is var id && (id == seed.Load || id == seed.Dump || id == seed.NoStat)) == 4, "the categories");

        await Post(client, "dump-truck/set", new { number = "RPT-T1", assetNo = "RPT-AS1", gpsNo = Gps, cargoCapacity = 20, userId = 1 });
        var truck = (await Post(client, "dump-truck/list", new { })).EnumerateArray()
            .Single(t => t.GetProperty("number").GetString() == "RPT-T1").GetProperty("id").GetInt64();
        // Today's trip starts at 01:00, so its track points at 01:05 to 01:25 fall within the
        // trip's up and down times.
        var today = DateTime.Today.AddHours(1);
        foreach (var (category, start, volume, distance, oil, finished) in new[]
        {
            (1, new DateTime(2025, 3, 10, 8, 0, 0), 20m, 3.5m, 5m, true), (2, new DateTime(2025, 3, 11, 8, 0, 0), 30m, 4m, 6m, true),
            (1, new DateTime(2025, 2, 20, 8, 0, 0), 10m, 1m, 2m, true), (1, today, 15m, 2.5m, 3m, false),
        })
            Assert.True((await Post(client, "hauling-log/set", new
            {
                truckId = truck, category, isFinish = finished, upAreaId = seed.Load, downAreaId = seed.Dump, volume, distance, totaloil = oil,
                upInTime = start, upOutTime = start.AddMinutes(10), downInTime = start.AddMinutes(30), downOutTime = start.AddMinutes(40),
            })).GetBoolean());
        // Every trip loads at Load and unloads at Dump; trip categories are 1 for the FirstHaul
        // trips and 2 for the BackHaul trip.
        return seed;
    }

    static async Task<JsonElement> Post(HttpClient client, string path, object body)
    {
        var response = await client.PostAsJsonAsync($"{Api}/{path}", body);
        // The status is not checked here, so an error response is parsed like any other body.
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    static object Range(string min, string max, int type = 0, int[] category = null)
        => new { page = 1, size = 500, type, minDate = min, maxDate = max, category = category ?? [-1024] };

    async Task<JsonElement> PageItem(long area, object request)
        => (await Post(app.CreateClient(), "work-area/work-area-page", request)).GetProperty("items").EnumerateArray()
            .Single(i => i.GetProperty("id").GetInt64() == area);

    async Task<List<IDictionary<string, object>>> Sheet(string path, object request)
    {
        var response = await app.CreateClient().PostAsJsonAsync($"{Api}/{path}", request);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        using var stream = new MemoryStream(await response.Content.ReadAsByteArrayAsync());
        // MiniExcel reads the first row as headers, so each row is a dictionary keyed by column
        // heading.
        return [.. MiniExcel.Query(stream, useHeaderRow: true).Cast<IDictionary<string, object>>()];
    }

    [Fact]
    public async Task Work_area_stat_gives_totals_daily_oil_and_volume_and_volume_per_category()
    {
        var seed = await Data();
        // Type 0 over all of March picks the two finished March trips that unload at Dump.
        var stat = await Post(app.CreateClient(), "work-area/work-area-stat", new { workAreaId = seed.Dump, type = 0, minDate = "2025-03-01", maxDate = "2025-03-31" });
        // Mileage 3.5 + 4 = 7.5 and oil 5 + 6 = 11; the February trip and today's trip are outside
        // the range.
        Assert.Equal(7.5m, stat.GetProperty("totalMileage").GetDecimal());
        Assert.Equal(11m, stat.GetProperty("totaloil").GetDecimal());
        Assert.Equal(new[] { "2025-03-10T00:00:00=5.00", "2025-03-11T00:00:00=6.00" }, stat.GetProperty("oilItems").EnumerateArray().Select(i => $"{i.GetProperty("value")}={i.GetProperty("text")}"));
        Assert.Equal(new[] { "2025-03-10T00:00:00=20.00", "2025-03-11T00:00:00=30.00" }, stat.GetProperty("volumeItems").EnumerateArray().Select(i => $"{i.GetProperty("value")}={i.GetProperty("text")}"));
        // The 20 and 30 volumes come back under Dump's area categories 2 and 4; the order is
        // sorted because it is not asserted.
        Assert.Equal(new[] { "2=20.00", "4=30.00" }, stat.GetProperty("categoryVolume").EnumerateArray().Select(i => $"{i.GetProperty("value")}={i.GetProperty("text")}").Order());
    }

    [Theory]
    [InlineData(false, "D1000")]
    [InlineData(true, "D5000")]
    public async Task Work_area_stat_refuses_a_missing_area_id_or_an_area_without_category(bool areaWithoutCategory, string code)
    {
        var seed = await Data();
        // A workAreaId of 0 gives D1000, while the None area, which has no category, gives D5000.
        var response = await app.CreateClient().PostAsJsonAsync($"{Api}/work-area/work-area-stat", new { workAreaId = areaWithoutCategory ? seed.None : 0, type = 0 });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(code, (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }

    [Theory]
    [InlineData(0, "2025-03-10", "2025-03-10", 1, 20, 3.5)]
    [InlineData(0, "2025-03-10", "2025-03-11", 2, 50, 7.5)]
    [InlineData(1, "2025-03-15", null, 2, 50, 7.5)]
    [InlineData(1, "2025-02-01", "2025-03-31", 1, 10, 1.0)]
    public async Task Date_filters_take_a_day_range_or_the_month_of_min_date(int type, string min, string max, int trips, double volume, double mileage)
    {
        var seed = await Data();
        // Type 0 with 2025-03-10 to 2025-03-10 matches only that day's trip: 1 trip, 20, 3.5.
        var item = await PageItem(seed.Load, Range(min, max, type));
        Assert.Equal(trips, item.GetProperty("trainNumber").GetInt32());
        Assert.Equal((decimal)volume, item.GetProperty("totalVolume").GetDecimal());
        // Type 1 takes the month of minDate: 2025-03-15 selects both March trips (50, 7.5), and
        // 2025-02-01 with maxDate 2025-03-31 still selects only the February trip (10, 1.0).
        var stat = await Post(app.CreateClient(), "work-area/work-area-stat", new { workAreaId = seed.Load, type, minDate = min, maxDate = max });
        Assert.Equal((decimal)mileage, stat.GetProperty("totalMileage").GetDecimal());
    }

    [Theory]
    [InlineData(new[] { -1024 }, 2, 50)]
    [InlineData(new[] { 1 }, 2, 50)]
    [InlineData(new[] { 2, 4 }, 2, 50)]
    [InlineData(new[] { 2 }, 1, 20)]
    [InlineData(new[] { 4 }, 1, 30)]
    [InlineData(new[] { 9 }, 1, 30)]
    public async Task Category_filter_widens_bulk_or_two_categories_and_maps_single_values(int[] categories, int trips, double volume)
    {
        var seed = await Data();
        // The seeded March trips are 20 and 30; -1024, {1} and {2,4} each count both, {2} counts
        // only the 20, and {4} or {9} only the 30.
        var item = await PageItem(seed.Load, Range("2025-03-01", "2025-03-31", category: categories));
        Assert.Equal(trips, item.GetProperty("trainNumber").GetInt32());
        Assert.Equal((decimal)volume, item.GetProperty("backDownTotalVolume").GetDecimal());
    }

    [Fact]
    public async Task Work_area_page_lists_reported_areas_with_trip_totals_per_category()
    {
        var seed = await Data();
        // Uses the same March filter as the category test with the default category.
        var page = await Post(app.CreateClient(), "work-area/work-area-page", Range("2025-03-01", "2025-03-31"));
        var items = page.GetProperty("items").EnumerateArray().ToDictionary(i => i.GetProperty("id").GetInt64());
        // NoStat has statistics disabled, so it is left out, while None is listed with zero trips.
        Assert.DoesNotContain(seed.NoStat, items.Keys);
        Assert.Equal(0, items[seed.None].GetProperty("trainNumber").GetInt32());
        var load = items[seed.Load];
        Assert.Equal(("RPT-Load", "RPT-North"), (load.GetProperty("workAreaName").GetString(), load.GetProperty("areaName").GetString()));
        // Load is the loading area of both March trips, so their 20 + 30 appear as its down
        // volume, and Dump shows the same 50 as its up volume.
        Assert.Equal(50m, load.GetProperty("backDownTotalVolume").GetDecimal());
        Assert.Equal(50m, items[seed.Dump].GetProperty("backUpTotalVolume").GetDecimal());
        // Each entry is category value, trip count and volume; Load lists 2 and 4 with one trip
        // each.
        Assert.Equal(new[] { "2:1:20.00", "4:1:30.00" }, load.GetProperty("categoryStatItems").EnumerateArray()
            .Select(c => $"{c.GetProperty("value")}:{c.GetProperty("text").GetProperty("trainNumber")}:{c.GetProperty("text").GetProperty("totalVolume")}").Order());
    }

    [Fact]
    public async Task Export_summary_rows_match_the_page()
    {
        var seed = await Data();
        var rows = await Sheet("work-area/export-summary", Range("2025-03-01", "2025-03-31"));
        // The nested category items are left out of the summary sheet's columns.
        Assert.DoesNotContain("CategoryStatItems", rows[0].Keys);
        // Rows are matched by their Chinese column headings, which must equal the headings the
        // export writes.
        var load = rows.Single(r => r["作业面"]?.ToString() == "RPT-Load");
        var page = await PageItem(seed.Load, Range("2025-03-01", "2025-03-31"));
        Assert.Equal(page.GetProperty("trainNumber").GetInt32(), Convert.ToInt32(load["车次"]));
        Assert.Equal(page.GetProperty("backDownTotalVolume").GetDecimal(), Convert.ToDecimal(load["装载方量(m3)"]));
        Assert.Equal(page.GetProperty("totaloil").GetDecimal(), Convert.ToDecimal(load["总油耗(L)"]));
    }

    [Fact]
    public async Task Export_detail_has_a_row_per_category_and_a_subtotal_for_several()
    {
        await Data();
        var rows = (await Sheet("work-area/export-detail", Range("2025-03-01", "2025-03-31"))).Where(r => r["作业面"]?.ToString() == "RPT-Dump");
        // Dump gets a subtotal row labelled -1024 with both trips (2, 50), then one row per
        // category with one trip each (20 and 30).
        Assert.Equal(new[] { "-1024:2:50", "填土:1:20", "弃土:1:30" }, rows.Select(r => $"{r["业务类型"]}:{r["车次"]}:{r["作业量(m3)"]}"));
    }

    [Fact]
    public async Task Workflow_page_lists_an_areas_trips_by_day_or_by_month()
    {
        var seed = await Data();
        var client = app.CreateClient();
        // Type 0 lists one day; Load's row shows the trip's upInTime of 08:00.
        var day = await Post(client, "hauling-log/workflow-page", new { workAreaId = seed.Load, type = 0, minDate = "2025-03-10" });
        Assert.Equal(new[] { "RPT-T1 20.00 2025-03-10T08:00:00" }, day.GetProperty("items").EnumerateArray().Select(i => $"{i.GetProperty("number")} {i.GetProperty("volume")} {i.GetProperty("inTime")}"));
        var month = await Post(client, "hauling-log/workflow-page", new { workAreaId = seed.Dump, type = 1, minDate = "2025-03-20" });
        Assert.Equal(2, month.GetProperty("total").GetInt32());
        // For Dump the rows show downInTime, 30 minutes after each 08:00 start.
        Assert.All(month.GetProperty("items").EnumerateArray(), i => Assert.EndsWith("T08:30:00", i.GetProperty("inTime").GetString()));
        // Without a workAreaId no trips are listed.
        Assert.Equal(0, (await Post(client, "hauling-log/workflow-page", new { type = 1 })).GetProperty("total").GetInt32());
    }

    [Fact]
    public async Task Work_trajectory_page_gives_device_distance_fuel_and_the_analysed_track()
    {
        var seed = await Data();
        var client = app.CreateClient();
        foreach (var (minute, lon) in new[] { (5, 100.005), (15, 100.015), (25, 100.025) })
            await Post(client, "vehicle-track-log/set", new { deviceId = Gps, updateTime = new DateTimeOffset(DateTime.Today.AddHours(1).AddMinutes(minute)).ToUnixTimeMilliseconds(), callat = 10.005, callon = lon });
        // Analysis runs asynchronously on the published topic, so the page is polled until the
        // item's tracks become a JSON object.
        await app.PublishAsync("RenneVik.Earthwork.HaulingLog:AnalyzeHauling", Gps);
        var request = new { workAreaId = seed.Dump, minDate = DateTime.Today, maxDate = DateTime.Today.AddDays(1) };
        JsonElement item = default;
        await EarthworkFixture.WaitForAsync(async () =>
        {
            item = (await Post(client, "hauling-log/work-trajectory-page", request)).GetProperty("items").EnumerateArray().Single();
            return item.GetProperty("tracks").ValueKind == JsonValueKind.Object;
        }, "the track");
        // Distance 2.5 and oil 3 are today's trip values, the only trip in today's range.
        Assert.Equal((Gps, 2.5m, 3m), (item.GetProperty("deviceId").GetString(), item.GetProperty("distance").GetDecimal(), item.GetProperty("totaloil").GetDecimal()));
        // All three posted points appear in the analysed track.
        Assert.Equal(3, item.GetProperty("tracks").GetProperty("coordinates").GetArrayLength());
    }

    [Fact]
    public async Task Export_work_trajectory_has_the_code_heads()
    {
        var seed = await Data();
        var rows = await Sheet("hauling-log/export-work-trajectory", new { workAreaId = seed.Dump, minDate = "2025-03-01", maxDate = "2025-03-31" });
        // The first row's keys are the exact Chinese headings in column order.
        Assert.Equal(new[] { "项次", "车牌号", "工程量(方)", "运距(百米)", "油耗(升)", "运行轨迹" }, rows[0].Keys);
        // The volume is formatted to two decimals so sheet numbers compare as text with the March
        // trip volumes 20 and 30.
        Assert.Equal(new[] { "RPT-T1:20.00", "RPT-T1:30.00" }, rows.Select(r => $"{r["车牌号"]}:{r["工程量(方)"]:0.00}").Order());
    }

    [Fact]
    public async Task Work_area_stats_refresh_then_page_and_list_its_rows()
    {
        var seed = await Data();
        var client = app.CreateClient();
        // Refresh is a GET with the date as yyyy-MM-dd and returns true on success.
        Assert.True(await client.GetFromJsonAsync<bool>($"{Api}/work-area-stats/refresh?date={DateTime.Today:yyyy-MM-dd}"));
        var mine = (await Post(client, "work-area-stats/list", new { })).EnumerateArray()
            .Where(s => s.GetProperty("waId").GetInt64() is var id && (id == seed.Load || id == seed.Dump) && s.GetProperty("statDate").GetDateTime() == DateTime.Today).ToList();
        // Load has one row for category 1 and Dump has rows for 2 and 4; both sides are sorted, so
        // row order does not matter.
        Assert.Equal(new[] { $"{seed.Load}:1:75.00", $"{seed.Dump}:2:45.00", $"{seed.Dump}:4:30.00" }.Order(),
            mine.Select(s => $"{s.GetProperty("waId")}:{s.GetProperty("category")}:{s.GetProperty("totalVolume")}").Order());
        var page = await Post(client, "work-area-stats/page", new { page = 1, size = 500 });
        var ids = page.GetProperty("items").EnumerateArray().Select(s => s.GetProperty("id").GetInt64()).ToList();
        // Every refreshed row must also appear on the first page of up to 500 rows.
        Assert.Subset(ids.ToHashSet(), mine.Select(s => s.GetProperty("id").GetInt64()).ToHashSet());
        // Page ids must come back in descending order.
        Assert.Equal(ids.OrderDescending(), ids);
    }
}
