using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace Backend.Tests;

[Collection("app")]
public class DumpTruckTests(EarthworkFixture app)
{
    const string Api = "api/earthwork/dump-truck";

    [Fact]
    public async Task Set_then_get_and_duplicate_plate_is_refused()
    {
        var client = app.CreateClient();
        var set = await client.PostAsJsonAsync($"{Api}/set", new { number = "T-SET-1", assetNo = "A-SET-1", gpsNo = "G-SET-1", cargoCapacity = 20.5, userId = 1 });
        Assert.True(await set.Content.ReadFromJsonAsync<bool>());
        var list = await client.PostAsJsonAsync($"{Api}/list", new { });
        var truck = (await list.Content.ReadFromJsonAsync<JsonElement>()).EnumerateArray().Single(t => t.GetProperty("number").GetString() == "T-SET-1");
        var id = truck.GetProperty("id").GetInt64();

        var got = await client.GetFromJsonAsync<JsonElement>($"{Api}/get?id={id}");
        Assert.Equal(20.5m, got.GetProperty("cargoCapacity").GetDecimal());

        await client.PostAsJsonAsync($"{Api}/set", new { number = "T-SET-2", assetNo = "A-SET-2", gpsNo = "G-SET-2", userId = 1 });
        var duplicate = await client.PostAsJsonAsync($"{Api}/set", new { id, number = "T-SET-2", assetNo = "A-SET-1", gpsNo = "G-SET-1", userId = 1 });
        Assert.Equal(HttpStatusCode.BadRequest, duplicate.StatusCode);
        Assert.Equal("record_exist", (await duplicate.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }
}
