/*
 * Exercises the earthwork record endpoints over HTTP through the shared app fixture. It covers
 * create, read, page, list, update and delete for several record services, the trip confirm and
 * category actions, and work areas with their categories. Post and Get fail the test on any
 * non-success status and parse the JSON body, while Delete returns the raw response so errors can
 * be checked. Work areas and categories are created by publishing messages through the fixture and
 * then polling the list endpoint until the row appears. Each test uses its own truck ids, names
 * and longitudes so its rows can be told apart in the shared database.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using RenneVik.Earthwork;
using Xunit;

namespace Backend.Tests;

[Collection("app")]
public class RecordTests(EarthworkFixture app)
{
    const string Api = "api/earthwork";
    /// <summary>
    /// The client comes from the collection fixture, so every test in the "app" collection talks to
    /// the same hosted application and database.
    /// </summary>
    readonly HttpClient _client = app.CreateClient();

    async Task<JsonElement> Read(HttpResponseMessage response)
    {
        // The response body is the assertion message, so a failing call shows the server's error
        // text in the test output.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        // A 204 has no body to parse, so it yields a default JsonElement; the get tests rely on
        // this to treat a missing row as NoContent rather than as an error.
        return response.StatusCode == HttpStatusCode.NoContent ? default : await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    async Task<JsonElement> Post(string path, object body) => await Read(await _client.PostAsJsonAsync($"{Api}/{path}", body));

    async Task<JsonElement> Get(string path) => await Read(await _client.GetAsync($"{Api}/{path}"));

    /// <summary>
    /// Unlike Post and Get, this does not check the status, so callers can pass the response to
    /// AssertError or to Read.
    /// </summary>
    Task<HttpResponseMessage> Delete(string path) => _client.DeleteAsync($"{Api}/{path}");

    /// <summary>
    /// Fetches the whole list and filters on the client by comparing string forms, so a numeric
    /// JSON value such as 30301 matches an int or string argument of 30301.
    /// </summary>
    async Task<JsonElement[]> List(string service, string property, object value) =>
        (await Post($"{service}/list", new { })).EnumerateArray().Where(e => e.GetProperty(property).ToString() == value.ToString()).ToArray();

    /// <summary>
    /// A null code or message skips that check; the route-delete test passes only a message
    /// fragment.
    /// </summary>
    static async Task AssertError(HttpResponseMessage response, string code, string message = null)
    {
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var error = await response.Content.ReadFromJsonAsync<JsonElement>();
        if (code != null) Assert.Equal(code, error.GetProperty("code").GetString());
        if (message != null) Assert.Contains(message, error.GetProperty("message").GetString());
    }

    [Theory]
    [InlineData("hauling-log", "truckId", """{"truckId":30301,"category":1,"volume":11}""", """{"truckId":30301,"volume":22}""", "volume", "NotResult")]
    [InlineData("truck-log", "truckId", """{"truckId":30302,"areaId":1,"isValid":true}""", """{"truckId":30302,"areaId":2}""", "areaId", "D1002")]
    [InlineData("vehicle-track-log", "deviceId", """{"deviceId":"RT-VT","speed":30,"callon":114.05,"callat":22.55}""", """{"deviceId":"RT-VT","speed":40}""", "speed", "D3000")]
    [InlineData("work-area-stats", "waId", """{"waId":30303,"statDate":"2001-01-01","category":1,"totalVolume":5}""", """{"waId":30303,"statDate":"2001-01-02","totalVolume":6}""", "totalVolume", "D2024")]
    public async Task Set_get_page_list_and_delete(string service, string key, string first, string second, string field, string notFoundCode)
    {
        // Both rows share the same key value, so the filtered list below must hold exactly two
        // rows whatever else other tests have stored.
        Assert.True((await Post($"{service}/set", JsonNode.Parse(first))).GetBoolean());
        Assert.True((await Post($"{service}/set", JsonNode.Parse(second))).GetBoolean());
        var keyValue = JsonNode.Parse(first)[key].ToString();
        var rows = await List(service, key, keyValue);
        Assert.Equal(2, rows.Length);
        var firstValue = JsonNode.Parse(first)[field].GetValue<decimal>();
        // The first row is found by its field value (for hauling-log, volume 11 against 22), and
        // the other id is whichever row is left.
        var id1 = rows.Single(r => r.GetProperty(field).GetDecimal() == firstValue).GetProperty("id").GetInt64();
        var id2 = rows.Single(r => r.GetProperty("id").GetInt64() != id1).GetProperty("id").GetInt64();

        // Page 2 with size 1 must still return one item, since at least the two rows just set
        // exist.
        var page = await Post($"{service}/page", new { page = 2, size = 1 });
        Assert.Single(page.GetProperty("items").EnumerateArray());
        Assert.Equal(1, page.GetProperty("pageSize").GetInt32());
        Assert.True(page.GetProperty("total").GetInt32() >= 2);

        Assert.Equal(firstValue, (await Get($"{service}/get?id={id1}")).GetProperty(field).GetDecimal());
        var update = JsonNode.Parse(first);
        // Setting id turns the next set into an update of the first row; the list count staying at
        // 2 below shows no new row was inserted.
        update["id"] = id1;
        update[field] = 99;
        Assert.True((await Post($"{service}/set", update)).GetBoolean());
        Assert.Equal(99m, (await Get($"{service}/get?id={id1}")).GetProperty(field).GetDecimal());
        Assert.Equal(2, (await List(service, key, keyValue)).Length);

        Assert.True((await Read(await Delete($"{service}/delete?id={id2}"))).GetBoolean());
        // Read is bypassed here because a deleted row must come back as 204 NoContent, not as an
        // error.
        Assert.Equal(HttpStatusCode.NoContent, (await _client.GetAsync($"{Api}/{service}/get?id={id2}")).StatusCode);
        // Deleting the same id again must fail with the service's own not-found code from the
        // InlineData.
        await AssertError(await Delete($"{service}/delete?id={id2}"), notFoundCode);
    }

    async Task<long> AddTripAsync(object trip, long truckId)
    {
        // Ids already present for this truck are noted first, so the one new id can be found by
        // difference; Single throws if the set produced zero or several new rows for the truck.
        var before = (await List("hauling-log", "truckId", truckId)).Select(r => r.GetProperty("id").GetInt64()).ToList();
        Assert.True((await Post("hauling-log/set", trip)).GetBoolean());
        return (await List("hauling-log", "truckId", truckId)).Select(r => r.GetProperty("id").GetInt64()).Except(before).Single();
    }

    [Fact]
    public async Task Set_comfirm_marks_a_trip_and_checks_its_key()
    {
        var id = await AddTripAsync(new { truckId = 30304, volume = 3 }, 30304);
        // The key is the trip id returned by AddTripAsync.
        Assert.True((await Post("hauling-log/set-comfirm", new { key = id, value = true })).GetBoolean());
        Assert.True((await Get($"hauling-log/get?id={id}")).GetProperty("isComfirm").GetBoolean());
        // Confirming an already confirmed trip still returns true.
        Assert.True((await Post("hauling-log/set-comfirm", new { key = id, value = true })).GetBoolean());
        // 30304 is the truck id, not a trip id, so no trip matches and the call returns false
        // rather than an error.
        Assert.False((await Post("hauling-log/set-comfirm", new { key = 30304, value = true })).GetBoolean());
        // A key of 0 is refused with a 400 and the code "Error".
        await AssertError(await _client.PostAsJsonAsync($"{Api}/hauling-log/set-comfirm", new { key = 0, value = true }), "Error");
    }

    [Fact]
    public async Task Set_category_is_one_transaction_rolled_back_when_the_refresh_fails()
    {
        // Two trips of one loading area whose volumes overflow the day's total column: the refresh fails.
        var trip = new { truckId = 30308, category = 1, upAreaId = 30309, upInTime = DateTime.Today.AddHours(8), volume = 9999999999999999m };
        // The same oversized trip is added twice, so both rows fall on the same loading area and
        // day.
        var id = await AddTripAsync(trip, 30308);
        var other = await AddTripAsync(trip, 30308);
        try
        {
            // The category change must fail with D1059 because the refresh that follows it fails.
            await AssertError(await _client.PostAsJsonAsync($"{Api}/hauling-log/set-category", new { key = id, value = 2 }), "D1059");
            var stored = await Get($"hauling-log/get?id={id}");
            // The category is still 1 and isComfirm still false, showing that no part of the
            // failed change was kept.
            Assert.Equal(1, stored.GetProperty("category").GetInt32());
            Assert.False(stored.GetProperty("isComfirm").GetBoolean());
        }
        finally
        {
            // The oversized trips are removed even when an assertion fails; the delete results are
            // not checked.
            await Delete($"hauling-log/delete?id={id}");
            await Delete($"hauling-log/delete?id={other}");
        }
    }

    /// <summary>Makes a 0.01° square work area of project 30399 through the WorkArea Set topic.</summary>
    async Task<long> AddAreaAsync(string name, double x)
    {
        // Each call is given a different longitude x, so the areas' fences do not overlap.
        await app.PublishAsync(EarthworkConst.Cap.TOPIC_WorkArea_Set, new
        {
            Name = name,
            ProjectId = 30399,
            AreaName = "RT",
            FenceAreaItems = new[] { new { X = x, Y = 30.0 }, new { X = x + 0.01, Y = 30.0 }, new { X = x + 0.01, Y = 30.01 }, new { X = x, Y = 30.01 } }
        });
        // The topic is handled asynchronously, so the id is known only once the new name appears
        // in the work-area list.
        return await WaitIdAsync("work-area", "name", name);
    }

    /// <summary>Waits until a message's row is listed; its id.</summary>
    async Task<long> WaitIdAsync(string service, string property, object value)
    {
        // Stays 0 until a matching row is seen, and the poll ends only when it is positive.
        long id = 0;
        await EarthworkFixture.WaitForAsync(async () =>
        {
            var rows = await List(service, property, value);
            // If several rows match, the first listed row's id is taken.
            if (rows.Length > 0) id = rows[0].GetProperty("id").GetInt64();
            return id > 0;
        }, $"{service} {value}");
        return id;
    }

    async Task<long> AddCategoryAsync(long area, int category)
    {
        // The category row is created through its topic and found by its waId, not by its own id.
        await app.PublishAsync(EarthworkConst.Cap.TOPIC_WorkAreaCategory_Set, new { WAId = area, Category = category });
        return await WaitIdAsync("work-area-category", "waId", area);
    }

    [Fact]
    public async Task Work_area_get_page_list_items_and_effective_items()
    {
        // Two areas 0.1 degrees apart; only the first gets a category.
        var tagged = await AddAreaAsync("RT-WA-1", 120.0);
        var plain = await AddAreaAsync("RT-WA-2", 120.1);
        await AddCategoryAsync(tagged, 1);

        var area = await Get($"work-area/get?id={tagged}");
        Assert.Equal("RT-WA-1", area.GetProperty("name").GetString());
        // The fence read back is GeoJSON-like, with type "Polygon".
        Assert.Equal("Polygon", area.GetProperty("fenceArea").GetProperty("type").GetString());
        // Sorted by name ascending with size 1, so exactly one item comes back even though both
        // areas exist.
        var page = await Post("work-area/page", new { page = 1, size = 1, sort = "name", desc = false });
        Assert.Single(page.GetProperty("items").EnumerateArray());
        Assert.True(page.GetProperty("total").GetInt32() >= 2);

        // Left join: the area without a category is still listed, with the default category.
        var items = (await Get("work-area/items")).EnumerateArray().ToList();
        // The tagged area reports the category 1 that was published for it.
        Assert.Equal(1, items.Single(i => i.GetProperty("id").GetInt64() == tagged).GetProperty("category").GetInt32());
        Assert.Equal(0, items.Single(i => i.GetProperty("id").GetInt64() == plain).GetProperty("category").GetInt32());
        var effective = (await Get("work-area/effective-items")).EnumerateArray().ToList();
        // Effective items are value/text pairs, with the area id as value and its name as text.
        Assert.Equal("RT-WA-2", effective.Single(i => i.GetProperty("value").GetInt64() == plain).GetProperty("text").GetString());
    }

    [Fact]
    public async Task Work_area_category_get_page_list_and_delete()
    {
        var area = await AddAreaAsync("RT-WA-3", 120.2);
        var id = await AddCategoryAsync(area, 2);
        var category = await Get($"work-area-category/get?id={id}");
        Assert.Equal(area, category.GetProperty("waId").GetInt64());
        Assert.Equal(2, category.GetProperty("category").GetInt32());
        // Size 1 caps the page at one item, whatever the number of categories stored.
        Assert.Single((await Post("work-area-category/page", new { page = 1, size = 1 })).GetProperty("items").EnumerateArray());

        Assert.True((await Read(await Delete($"work-area-category/delete?id={id}"))).GetBoolean());
        // After the delete no category row for this area remains in the list.
        Assert.Empty(await List("work-area-category", "waId", area));
        // This service reports a missing row with "not_exist_error" instead of a D-prefixed code.
        await AssertError(await Delete($"work-area-category/delete?id={id}"), "not_exist_error");
    }

    [Theory]
    [InlineData("disabled", "isDisabled")]
    [InlineData("disabled-stat", "isDisabledStatistics")]
    public async Task Work_area_flags_are_set_by_key(string action, string flag)
    {
        // Each action gets its own area name and longitude so the two theory cases do not touch
        // the same area.
        var id = await AddAreaAsync($"RT-WA-{action}", action == "disabled" ? 120.3 : 120.4);
        Assert.True((await Post($"work-area/{action}", new { key = id, value = true })).GetBoolean());
        Assert.True((await Get($"work-area/get?id={id}")).GetProperty(flag).GetBoolean());
        // Only the "disabled" flag removes the area from effective-items; an area with
        // disabled-stat set is still listed.
        Assert.Equal(action != "disabled", (await Get("work-area/effective-items")).EnumerateArray().Any(i => i.GetProperty("value").GetInt64() == id));
        // 30390 names no area, so the call returns false rather than failing.
        Assert.False((await Post($"work-area/{action}", new { key = 30390, value = true })).GetBoolean());
        // A key of 0 is refused with D1000.
        await AssertError(await _client.PostAsJsonAsync($"{Api}/work-area/{action}", new { key = 0, value = true }), "D1000");
    }

    [Fact]
    public async Task Work_area_delete_by_route_is_refused_while_a_trip_names_the_area()
    {
        var used = await AddAreaAsync("RT-WA-USED", 120.5);
        var free = await AddAreaAsync("RT-WA-FREE", 120.6);
        // The trip names the first area as its unloading area, which blocks deleting that area.
        await AddTripAsync(new { truckId = 30310, downAreaId = used, volume = 1 }, 30310);

        // Only the message is checked, against the Chinese fragment the service returns for this
        // refusal.
        await AssertError(await Delete($"work-area/delete/{used}"), null, "运输记录");
        Assert.False((await Get($"work-area/get?id={used}")).GetProperty("isDeleted").GetBoolean());
        // The area no trip names can be deleted, and it is only flagged isDeleted, still readable
        // by get.
        Assert.True((await Read(await Delete($"work-area/delete/{free}"))).GetBoolean());
        Assert.True((await Get($"work-area/get?id={free}")).GetProperty("isDeleted").GetBoolean());
        // Deleting an unknown id by route returns false with success status, unlike the query form
        // below.
        Assert.False((await Read(await Delete($"work-area/delete/30391"))).GetBoolean());
    }

    [Fact]
    public async Task Work_area_delete_by_query_is_soft()
    {
        // Deleting by query also flags the row, so get still returns it with isDeleted true.
        var id = await AddAreaAsync("RT-WA-SOFT", 120.7);
        Assert.True((await Read(await Delete($"work-area/delete?id={id}"))).GetBoolean());
        Assert.True((await Get($"work-area/get?id={id}")).GetProperty("isDeleted").GetBoolean());
        // An unknown id on the query form is a 400 with D5000.
        await AssertError(await Delete($"work-area/delete?id=30392"), "D5000");
    }
}
