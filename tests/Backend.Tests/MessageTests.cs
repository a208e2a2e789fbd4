/*
 * Each entity's Set, Delete and Sync topics are exercised the way an outside program would, by
 * publishing through CAP or appending to the topic's Redis stream. Their effect is checked
 * directly in MySQL by finding a row through a unique marker column. WaitFoundAsync and
 * WaitGoneAsync poll until a row appears or is gone, and Sync results and SetFuelCnsm events are
 * read back from Redis streams. Further tests cover the stats refresh topic, the work-area fence
 * rules and centre, and the fence refresh after an area is removed.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Npgsql;
using StackExchange.Redis;
using Xunit;

namespace Backend.Tests;

/// <summary>
/// The CAP topics as another program uses them: messages published through CAP or added to the
/// topic's Redis stream (as the README shows), their effect read back from the database, and sync
/// results read from the stream named by ResultEventId.
/// </summary>
[Collection("app")]
public class MessageTests(EarthworkFixture app)
{
    /// <summary>
    /// Full topic names are this prefix plus the entity and an action such as :Set, :Delete, :Sync
    /// or :Refresh.
    /// </summary>
    const string Topic = "RenneVik.Earthwork.";

    /// <summary>A record of one entity, found again by the value of its marker column.</summary>
    sealed record Rec(string Entity, string Column, object Marker, object Body)
    {
        /// <summary>
        /// For these two entities the lookup adds IsDeleted = 0, so a row marked deleted counts as
        /// gone.
        /// </summary>
        public bool SoftDelete => Entity is "DumpTruck" or "WorkArea";
    }

    /// <summary>
    /// A record used only for lookup, with no body to publish.
    /// </summary>
    static Rec Named(string entity, string column, object marker) => new(entity, column, marker, null);

    /// <summary>
    /// A random value from 2^40 up to but not including 2^50. This keeps markers and ids apart
    /// between tests and between runs against the same database.
    /// </summary>
    static long N() => Random.Shared.NextInt64(1L << 40, 1L << 50);

    /// <summary>
    /// Corners run from (x, y) anticlockwise. The default side is 0.01°, which makes the centre (x
    /// + 0.005, y + 0.005).
    /// </summary>
    static object[] Square(double x, double y, double size = 0.01) =>
        [new { X = x, Y = y }, new { X = x + size, Y = y }, new { X = x + size, Y = y + size }, new { X = x, Y = y + size }];

    /// <summary>The Set request of each entity, marked with n.</summary>
    static Rec Make(string entity, long n) => entity switch
    {
        "DumpTruck" => new(entity, "Number", $"MSG-{n}", new { Number = $"MSG-{n}", AssetNo = $"MSG-A{n}", GpsNo = $"MSG-G{n}", CargoCapacity = 20m }),
        "HaulingLog" => new(entity, "Notes", $"MSG-{n}", new { TruckId = n, Category = 1, Volume = 10m, Notes = $"MSG-{n}" }),
        "VehicleTrackLog" => new(entity, "DeviceId", $"MSG-{n}", new { DeviceId = $"MSG-{n}", UpdateTime = 1L, Callat = 22.5, Callon = 114.0 }),
        "WorkAreaCategory" => new(entity, "WAId", n, new { WAId = n, Category = 1 }),
        "WorkAreaStats" => new(entity, "WAId", n, new { WAId = n, StatDate = new DateTime(2025, 1, 1), Category = 1, TotalVolume = 5m }),
        "WorkArea" => new(entity, "Name", $"MSG-{n}", new { Name = $"MSG-{n}", ProjectId = n, FenceAreaItems = Square(114.0, 22.0) }),
        _ => throw new ArgumentOutOfRangeException(nameof(entity))
    };

    /// <summary>
    /// Each theory runs once per entity, and each entity must have a case in Make.
    /// </summary>
    public static TheoryData<string> Entities => ["DumpTruck", "HaulingLog", "VehicleTrackLog", "WorkAreaCategory", "WorkAreaStats", "WorkArea"];

    /// <summary>
    /// Used to reach the CAP store's own database, named "Cap".
    /// </summary>
    string Connection(string name) => app.Services.GetRequiredService<IConfiguration>().GetConnectionString(name);

    async Task<object> ScalarAsync(string sql, params object[] values)
    {
        // Each query opens its own connection, so calls share no state.
        await using var db = new MySqlConnection(app.DbConnection);
        await db.OpenAsync();
        await using var command = new MySqlCommand(sql, db);
        // Values bind as @p0, @p1 and so on, in argument order.
        for (var i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue($"@p{i}", values[i]);
        var value = await command.ExecuteScalarAsync();
        // DBNull becomes null so callers can use ?? and is patterns.
        return value is DBNull ? null : value;
    }

    /// <summary>The id of the record (not deleted), 0 when there is none.</summary>
    async Task<long> FindAsync(Rec rec) => Convert.ToInt64(await ScalarAsync(
        $"SELECT Id FROM {rec.Entity} WHERE {rec.Column} = @p0{(rec.SoftDelete ? " AND IsDeleted = 0" : "")}", rec.Marker) ?? 0L);

    async Task<long> WaitFoundAsync(Rec rec)
    {
        long id = 0;
        // The lambda stores the found id so it can be returned after the wait.
        await EarthworkFixture.WaitForAsync(async () => (id = await FindAsync(rec)) > 0, $"{rec.Entity} {rec.Marker} to be stored");
        return id;
    }

    Task WaitGoneAsync(Rec rec) => EarthworkFixture.WaitForAsync(async () => await FindAsync(rec) == 0, $"{rec.Entity} {rec.Marker} to be deleted");

    /// <summary>
    /// Static, so one multiplexer is shared by every instance of the class and created on first
    /// use.
    /// </summary>
    static ConnectionMultiplexer _redis;

    IDatabase Redis => (_redis ??= ConnectionMultiplexer.Connect(app.RedisConnection)).GetDatabase();

    /// <summary>Publishes as a program outside does: a stream entry named by the topic with the JSON body.</summary>
    Task XAddAsync(string topic, object body) =>
        Redis.StreamAddAsync(topic, [new NameValueEntry("cap-msg-name", topic), new NameValueEntry("body", JsonSerializer.Serialize(body))]);

    /// <summary>
    /// Reads the whole stream from its start and parses each entry's body field as JSON.
    /// </summary>
    async Task<JsonElement[]> StreamAsync(string topic) =>
        (await Redis.StreamRangeAsync(topic)).Select(e => JsonDocument.Parse((string)e["body"]).RootElement).ToArray();

    [Theory]
    [MemberData(nameof(Entities))]
    public async Task Set_topic_stores_and_Delete_topic_deletes(string entity)
    {
        // The body carries a unique marker that FindAsync uses to locate the row.
        var rec = Make(entity, N());
        await app.PublishAsync($"{Topic}{entity}:Set", rec.Body);
        // Delete needs the stored id, so the test waits for the row first.
        var id = await WaitFoundAsync(rec);

        await app.PublishAsync($"{Topic}{entity}:Delete", new { Id = id });
        await WaitGoneAsync(rec);
    }

    [Theory]
    [MemberData(nameof(Entities))]
    public async Task Sync_inserts_updates_and_deletes_publishing_results_only_when_asked(string entity)
    {
        // A stream unique to this test, so it holds only this test's results.
        var resultTopic = $"msg.sync.result.{N()}";
        var rec = Make(entity, N());
        // A delete without BusinessId stores nothing, even with data.
        var ghost = Make(entity, N());
        await XAddAsync($"{Topic}{entity}:Sync", new { TableName = "src", Id = 7, IsDeleted = true, Data = ghost.Body, ResultEventId = resultTopic });
        // Insert: the result names the new row.
        await XAddAsync($"{Topic}{entity}:Sync", new { TableName = "src", Id = 7, Data = rec.Body, ResultEventId = resultTopic });
        // Exactly one entry is expected; the ghost delete is expected to add none.
        await EarthworkFixture.WaitForAsync(async () => (await StreamAsync(resultTopic)).Length == 1, "the insert result");
        var inserted = (await StreamAsync(resultTopic))[0];
        var id = await FindAsync(rec);
        // The result echoes the source TableName and Id and names the new row as BusinessId, with
        // SyncStatus 1.
        Assert.Equal(id, inserted.GetProperty("BusinessId").GetInt64());
        Assert.Equal(1, inserted.GetProperty("SyncStatus").GetInt32());
        Assert.Equal("src", inserted.GetProperty("TableName").GetString());
        Assert.Equal(7, inserted.GetProperty("Id").GetInt64());
        // The ghost's marker was never stored.
        Assert.Equal(0, await FindAsync(ghost));

        // Update by BusinessId without a ResultEventId: the row still changes (no result to publish).
        var changed = Make(entity, N());
        await XAddAsync($"{Topic}{entity}:Sync", new { TableName = "src", Id = 7, BusinessId = id, Data = changed.Body });
        // The changed marker is found under the same id, so the row was updated in place rather
        // than inserted.
        Assert.Equal(id, await WaitFoundAsync(changed));

        // Delete by BusinessId.
        await XAddAsync($"{Topic}{entity}:Sync", new { TableName = "src", Id = 7, BusinessId = id, IsDeleted = true, ResultEventId = resultTopic });
        await WaitGoneAsync(changed);
        // The second entry belongs to the delete; the update without ResultEventId added none.
        await EarthworkFixture.WaitForAsync(async () => (await StreamAsync(resultTopic)).Length == 2, "the delete result");
        var deleted = (await StreamAsync(resultTopic))[1];
        Assert.Equal(id, deleted.GetProperty("BusinessId").GetInt64());
        Assert.Equal(1, deleted.GetProperty("SyncStatus").GetInt32());
    }

    [Fact]
    public async Task Dump_truck_set_over_http_without_user_publishes_SetFuelCnsm_with_the_stored_truck()
    {
        var n = N();
        var client = app.CreateClient();
        // This truck has a user and no capacity.
        Assert.True(await (await client.PostAsJsonAsync("api/earthwork/dump-truck/set",
            new { number = $"FUEL-U{n}", assetNo = $"FUEL-UA{n}", gpsNo = $"FUEL-UG{n}", userId = 3 })).Content.ReadFromJsonAsync<bool>());
        // This truck has no user.
        Assert.True(await (await client.PostAsJsonAsync("api/earthwork/dump-truck/set",
            new { number = $"FUEL-{n}", assetNo = $"FUEL-A{n}", gpsNo = $"FUEL-G{n}", cargoCapacity = 18 })).Content.ReadFromJsonAsync<bool>());

        JsonElement[] events = [];
        await EarthworkFixture.WaitForAsync(async () =>
            (events = (await StreamAsync("SetFuelCnsm")).Where(e => e.GetProperty("Number").GetString().EndsWith(n.ToString())).ToArray()).Length > 0, "SetFuelCnsm");
        var fuel = Assert.Single(events);
        Assert.Equal($"FUEL-{n}", fuel.GetProperty("Number").GetString());
        Assert.Equal(await FindAsync(Named("DumpTruck", "Number", $"FUEL-{n}")), fuel.GetProperty("Id").GetInt64());
        // The event's AssetNo carries the truck's GPS number.
        Assert.Equal($"FUEL-G{n}", fuel.GetProperty("AssetNo").GetString());
        Assert.Equal(16, fuel.GetProperty("Type").GetInt32());
    }

    [Fact]
    public async Task Refresh_topic_rebuilds_the_days_stats_from_its_trips()
    {
        // The up area and the fill and dump areas get consecutive ids.
        long up = N(), fill = up + 1, dump = up + 2;
        // Id 0 inserts a new trip; a stored id updates that trip.
        object Trip(long id, int category, long down, decimal volume) =>
            new { Id = id, TruckId = 1, Category = category, UpAreaId = up, DownAreaId = down, Volume = volume, Distance = 2m, Totaloil = 1m, Notes = $"REF-{down}" };
        await app.PublishAsync($"{Topic}HaulingLog:Set", Trip(0, 1, fill, 20m));
        await app.PublishAsync($"{Topic}HaulingLog:Set", Trip(0, 2, dump, 15m));
        var tripId = await WaitFoundAsync(Named("HaulingLog", "Notes", $"REF-{fill}"));
        await WaitFoundAsync(Named("HaulingLog", "Notes", $"REF-{dump}"));
        // The refresh is run for the day the trip was stored under, read from its CreateTime.
        var day = (DateTime)await ScalarAsync("SELECT CreateTime FROM HaulingLog WHERE Id = @p0", tripId);

        // Boxed decimal results let the `is 35m`-style checks below match exactly.
        Task<object> Volume(long area, int category) => ScalarAsync("SELECT TotalVolume FROM WorkAreaStats WHERE WAId = @p0 AND Category = @p1", area, category);
        await app.PublishAsync($"{Topic}WorkAreaStats:Refresh", day.Date);
        // The loading area sums both trips under category 1: 20 + 15 = 35. The fill area gets 20
        // under 2 and the dump area 15 under 4.
        await EarthworkFixture.WaitForAsync(async () => await Volume(up, 1) is 35m, "the loading area's stats");
        Assert.Equal(20m, await Volume(fill, 2));
        Assert.Equal(15m, await Volume(dump, 4));

        // A changed trip and a second refresh: the day's rows are overwritten, not added.
        await app.PublishAsync($"{Topic}HaulingLog:Set", Trip(tripId, 1, fill, 30m));
        // The refresh must not start before the trip update is stored.
        await EarthworkFixture.WaitForAsync(async () => await ScalarAsync("SELECT Volume FROM HaulingLog WHERE Id = @p0", tripId) is 30m, "the trip update");
        await app.PublishAsync($"{Topic}WorkAreaStats:Refresh", day.Date);
        // After the update, the total is 30 + 15 = 45.
        await EarthworkFixture.WaitForAsync(async () => await Volume(up, 1) is 45m, "the rebuilt stats");
        // The loading area still has a single row, so the refresh overwrote it rather than adding
        // one.
        Assert.Equal(1L, Convert.ToInt64(await ScalarAsync("SELECT COUNT(*) FROM WorkAreaStats WHERE WAId = @p0", up)));
    }

    [Fact]
    public async Task Work_area_set_stores_the_centre_and_refuses_a_fence_overlapping_one_of_its_project()
    {
        var project = N();
        // The project id also marks the area, whose square spans 114.0..114.01 and 22.0..22.01.
        var first = Make("WorkArea", project);
        await app.PublishAsync($"{Topic}WorkArea:Set", first.Body);
        var id = await WaitFoundAsync(first);
        // The centre is the square's midpoint, (114.005, 22.005), compared to 9 decimals.
        Assert.Equal(114.005, Convert.ToDouble(await ScalarAsync("SELECT ST_X(Center) FROM WorkArea WHERE Id = @p0", id)), 9);
        Assert.Equal(22.005, Convert.ToDouble(await ScalarAsync("SELECT ST_Y(Center) FROM WorkArea WHERE Id = @p0", id)), 9);

        // Half a side away from the first area and in the same project, so the two fences overlap.
        var overlapping = new Rec("WorkArea", "Name", $"OVER-{project}", new { Name = $"OVER-{project}", ProjectId = project, FenceAreaItems = Square(114.005, 22.005) });
        // The same square in another project, which is expected to be stored.
        var otherProject = new Rec("WorkArea", "Name", $"OTHER-{project}", new { Name = $"OTHER-{project}", ProjectId = project + 1, FenceAreaItems = Square(114.005, 22.005) });
        await app.PublishAsync($"{Topic}WorkArea:Set", overlapping.Body);
        await app.PublishAsync($"{Topic}WorkArea:Set", otherProject.Body);
        // Waiting for the later message gives the overlapping one time to be handled before the
        // CAP store is checked.
        await WaitFoundAsync(otherProject);

        // The refused message is marked failed in CAP's store, and nothing is stored.
        await using var cap = new NpgsqlConnection(Connection("Cap"));
        await cap.OpenAsync();
        // The refused message is found in the CAP store's received table by its name, its Failed
        // status and the marker inside its content.
        await using var failed = new NpgsqlCommand("""SELECT COUNT(*) FROM cap.received WHERE "Name" = @name AND "StatusName" = 'Failed' AND "Content" LIKE @content""", cap);
        failed.Parameters.AddWithValue("name", $"{Topic}WorkArea:Set");
        failed.Parameters.AddWithValue("content", $"%OVER-{project}%");
        await EarthworkFixture.WaitForAsync(async () => (long)await failed.ExecuteScalarAsync() > 0, "the overlapping fence to be refused");
        // The row with the overlapping fence was never stored.
        Assert.Equal(0, await FindAsync(overlapping));
    }

    [Theory]
    [InlineData("delete topic")]
    [InlineData("disabled over http")]
    [InlineData("delete over http")]
    public async Task Removing_a_work_area_refreshes_its_projects_fences(string how)
    {
        // The area is stored first so it can be removed in one of three ways.
        var project = N();
        var first = Make("WorkArea", project);
        await app.PublishAsync($"{Topic}WorkArea:Set", first.Body);
        var id = await WaitFoundAsync(first);

        var client = app.CreateClient();
        // A topic Delete, disabling over HTTP, or deleting over HTTP.
        if (how == "delete topic")
            await app.PublishAsync($"{Topic}WorkArea:Delete", new { Id = id });
        else if (how == "disabled over http")
            Assert.True(await (await client.PostAsJsonAsync("api/earthwork/work-area/disabled", new { key = id, value = true })).Content.ReadFromJsonAsync<bool>());
        else
            Assert.True(await (await client.DeleteAsync($"api/earthwork/work-area/delete/{id}")).Content.ReadFromJsonAsync<bool>());

        // The fence of the removed area no longer blocks the same place.
        await EarthworkFixture.WaitForAsync(async () => how.StartsWith("disabled") || await FindAsync(first) == 0, "the work area to be deleted");
        // The same square in the same project. Being stored shows the removed area's fence no
        // longer blocks it.
        var again = new Rec("WorkArea", "Name", $"AGAIN-{project}", new { Name = $"AGAIN-{project}", ProjectId = project, FenceAreaItems = Square(114.0, 22.0) });
        await app.PublishAsync($"{Topic}WorkArea:Set", again.Body);
        await WaitFoundAsync(again);
    }
}
