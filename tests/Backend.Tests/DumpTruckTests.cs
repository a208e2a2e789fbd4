/*
 * Drives the dump-truck HTTP endpoints through a client from the shared app fixture. Trucks are
 * created or changed with set, then found again by listing every truck and keeping those whose
 * number starts with a prefix, and then read, paged or deleted. Each test writes its numbers under
 * its own prefix. That keeps the tests apart even though they see each other's trucks in the
 * fixture's shared data.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace Backend.Tests;

[Collection("app")]
public class DumpTruckTests(EarthworkFixture app)
{
    const string Api = "api/earthwork/dump-truck";
    readonly HttpClient _client = app.CreateClient();

    /// <summary>
    /// Fails the test on any non-success status, with the response body as the message, and returns
    /// the boolean the endpoint answers with.
    /// </summary>
    async Task<bool> SetAsync(object truck)
    {
        var response = await _client.PostAsJsonAsync($"{Api}/set", truck);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return await response.Content.ReadFromJsonAsync<bool>();
    }

    /// <summary>
    /// Lists all trucks with an empty filter and keeps those whose number starts with prefix; an
    /// empty prefix keeps every truck.
    /// </summary>
    async Task<JsonElement[]> TrucksAsync(string prefix) =>
        (await (await _client.PostAsJsonAsync($"{Api}/list", new { })).Content.ReadFromJsonAsync<JsonElement>())
        .EnumerateArray().Where(t => t.GetProperty("number").GetString().StartsWith(prefix)).ToArray();

    /// <summary>
    /// Single throws unless exactly one listed number starts with the given text, so the number
    /// also serves as the lookup key.
    /// </summary>
    async Task<long> IdAsync(string number) => (await TrucksAsync(number)).Single().GetProperty("id").GetInt64();

    [Fact]
    public async Task Set_then_get()
    {
        Assert.True(await SetAsync(new { number = "T-SET-1", assetNo = "A-SET-1", gpsNo = "G-SET-1", cargoCapacity = 20.5, userId = 1 }));
        var got = await _client.GetFromJsonAsync<JsonElement>($"{Api}/get?id={await IdAsync("T-SET-1")}");
        Assert.Equal(20.5m, got.GetProperty("cargoCapacity").GetDecimal());
        // An id with no stored truck gives 204 No Content rather than an error.
        Assert.Equal(HttpStatusCode.NoContent, (await _client.GetAsync($"{Api}/get?id=30201")).StatusCode);
    }

    [Theory]
    [InlineData("id")]
    [InlineData("asset")]
    [InlineData("plate")]
    [InlineData("gps")]
    public async Task Set_updates_the_truck_found_by_id_or_one_key(string key)
    {
        var p = $"T-KEY-{key}";
        Assert.True(await SetAsync(new { number = p, assetNo = $"{p}-A", gpsNo = $"{p}-G", cargoCapacity = 10, userId = 1 }));
        var id = await IdAsync(p);
        // Only the matching key is the old one; the others change with the update.
        Assert.True(await SetAsync(new
        {
            id = key == "id" ? id : 0,
            number = key == "plate" ? p : $"{p}-new",
            assetNo = key == "asset" ? $"{p}-A" : $"{p}-A2",
            gpsNo = key == "gps" ? $"{p}-G" : $"{p}-G2",
            cargoCapacity = 30,
            userId = 1
        }));
        // Both the old number and the changed number start with p, so a single match shows that
        // the second set updated the first truck instead of adding one. For example, with key
        // asset only assetNo is unchanged, and the same id must come back with capacity 30.
        var truck = Assert.Single(await TrucksAsync(p));
        Assert.Equal(id, truck.GetProperty("id").GetInt64());
        Assert.Equal(30m, truck.GetProperty("cargoCapacity").GetDecimal());
    }

    [Theory]
    [InlineData("asset")]
    [InlineData("plate")]
    [InlineData("gps")]
    public async Task Set_refuses_another_trucks_number(string key)
    {
        var p = $"T-DUP-{key}";
        // These two trucks differ in plate, asset and GPS numbers. The set below keeps truck 1's
        // id but takes truck 2's value for the one key under test; for gps it sends gpsNo
        // T-DUP-gps-G2.
        await SetAsync(new { number = $"{p}-1", assetNo = $"{p}-A1", gpsNo = $"{p}-G1", userId = 1 });
        await SetAsync(new { number = $"{p}-2", assetNo = $"{p}-A2", gpsNo = $"{p}-G2", userId = 1 });
        var id = await IdAsync($"{p}-1");
        var response = await _client.PostAsJsonAsync($"{Api}/set", new
        {
            id,
            number = key == "plate" ? $"{p}-2" : $"{p}-1",
            assetNo = key == "asset" ? $"{p}-A2" : $"{p}-A1",
            gpsNo = key == "gps" ? $"{p}-G2" : $"{p}-G1",
            userId = 1
        });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("record_exist", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }

    [Theory]
    [InlineData("plate")]
    [InlineData("gps")]
    public async Task New_trucks_without_a_plate_or_gps_number_are_not_duplicates(string key)
    {
        var p = $"T-NONE-{key}";
        // The key that is not left empty is the one a third truck shares with the first.
        object Truck(int n, long id = 0, int same = 0) => new
        {
            id,
            number = key == "plate" ? "" : $"{p}-{(same > 0 ? same : n)}",
            assetNo = $"{p}-A{n}",
            gpsNo = key == "gps" ? "" : $"{p}-G{(same > 0 ? same : n)}",
            projectId = 30210,
            userId = 1
        };
        Assert.True(await SetAsync(Truck(1)));
        Assert.True(await SetAsync(Truck(2)));
        // Counted by asset number because with key plate both numbers are empty; two rows show
        // that the two empty values did not clash.
        Assert.Equal(2, (await TrucksAsync("")).Count(t => t.GetProperty("assetNo").GetString()?.StartsWith($"{p}-A") == true));

        // An id that names no stored truck is an insert, and the shared number is refused there.
        var response = await _client.PostAsJsonAsync($"{Api}/set", Truck(3, 30211, same: 1));
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("record_exist", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }

    [Fact]
    public async Task Page_sorts_by_the_requested_field_and_direction()
    {
        // Capacities 12, 3 and 7 sort ascending as trucks 2, 3, 1 and descending as 1, 3, 2.
        foreach (var (n, capacity) in new[] { (1, 12), (2, 3), (3, 7) })
            await SetAsync(new { number = $"T-PAGE-{n}", assetNo = $"T-PAGE-A{n}", gpsNo = $"T-PAGE-G{n}", cargoCapacity = capacity, userId = 1 });
        async Task<JsonElement> PageAsync(object request) =>
            await (await _client.PostAsJsonAsync($"{Api}/page", request)).Content.ReadFromJsonAsync<JsonElement>();
        // Size 1000 puts every truck on one page, and trucks from other tests are filtered out
        // before the order is compared.
        async Task<string> OrderAsync(bool desc) => string.Join(",",
            (await PageAsync(new { page = 1, size = 1000, sort = "cargoCapacity", desc })).GetProperty("items").EnumerateArray()
            .Select(t => t.GetProperty("number").GetString()).Where(n => n.StartsWith("T-PAGE-")));
        Assert.Equal("T-PAGE-2,T-PAGE-3,T-PAGE-1", await OrderAsync(false));
        Assert.Equal("T-PAGE-1,T-PAGE-3,T-PAGE-2", await OrderAsync(true));

        // Two items on page 2 need at least four trucks in all: the three above plus others in the
        // shared data. The total must equal the full list's length, not the page's.
        var second = await PageAsync(new { page = 2, size = 2 });
        Assert.Equal(2, second.GetProperty("page").GetInt32());
        Assert.Equal(2, second.GetProperty("pageSize").GetInt32());
        Assert.Equal((await TrucksAsync("")).Length, second.GetProperty("total").GetInt32());
        Assert.Equal(2, second.GetProperty("items").GetArrayLength());
    }

    [Fact]
    public async Task Delete_is_soft_and_an_unknown_id_is_refused()
    {
        await SetAsync(new { number = "T-DEL-1", assetNo = "T-DEL-A", gpsNo = "T-DEL-G", userId = 1 });
        var id = await IdAsync("T-DEL-1");
        // The new truck must appear among the effective items, with value equal to its id and text
        // equal to its number, before it is deleted.
        var effective = await _client.GetFromJsonAsync<JsonElement>($"{Api}/effective-items");
        Assert.Contains(effective.EnumerateArray(), i => i.GetProperty("value").GetInt64() == id && i.GetProperty("text").GetString() == "T-DEL-1");

        var deleted = await _client.DeleteAsync($"{Api}/delete?id={id}");
        Assert.True(await deleted.Content.ReadFromJsonAsync<bool>());
        // The row is kept, marked deleted.
        Assert.True((await _client.GetFromJsonAsync<JsonElement>($"{Api}/get?id={id}")).GetProperty("isDeleted").GetBoolean());

        // Deleting an id with no truck gives a 400 with code item_invalid, not a false result.
        var unknown = await _client.DeleteAsync($"{Api}/delete?id=30202");
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Equal("item_invalid", (await unknown.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }
}
