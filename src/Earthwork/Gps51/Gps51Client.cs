/*
 * Calls the GPS platform's web API. Each public method of Gps51Client passes an action name and a
 * request object to PostAsync, which posts the request as JSON to webapi?action=... relative to
 * the HttpClient's base address and reads the reply as the result type. AddGps51Client reads
 * Gps51:BaseUrl, stops at startup if it is blank, and registers Gps51Client as a typed HttpClient
 * with that base address.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.Earthwork.Gps51.Request;
using RenneVik.Earthwork.Gps51.Response;

namespace RenneVik.Earthwork.Gps51;

/// <summary>
/// GPS 平台的 HTTP 客户端：每次调用 POST {BaseUrl}/webapi?action={动作}，请求与应答均为 JSON（camelCase）。
/// 时间以 ISO 8601 传送，不带时区的为本地时间
/// </summary>
public class Gps51Client(HttpClient httpClient) : IGps51Client
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading. One shared instance
    /// is used for both writing requests and reading replies.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <inheritdoc />
    public Task<List<LastPositionResult>> GetLastPositionAsync(long lastQueryPositionTime, IEnumerable<string> deviceIds, CancellationToken cancellationToken = default)
        => PostAsync<object, List<LastPositionResult>>("lastposition", new { lastQueryPositionTime, deviceIds }, cancellationToken);

    /// <inheritdoc />
    public Task<TrackResult> GetTracksAsync(TrackRequest request, CancellationToken cancellationToken = default)
        => PostAsync<TrackRequest, TrackResult>("tracks", request, cancellationToken);

    /// <inheritdoc />
    public Task<MileageDetailResult> QueryMileageDetailAsync(MileageDetailRequest request, CancellationToken cancellationToken = default)
        => PostAsync<MileageDetailRequest, MileageDetailResult>("mileagedetail", request, cancellationToken);

    /// <inheritdoc />
    public Task<OilManHourResult> QueryReportOilManHourByTime(OilManHourRequest request, CancellationToken cancellationToken = default)
        => PostAsync<OilManHourRequest, OilManHourResult>("reportoilmanhour", request, cancellationToken);

    /// <inheritdoc />
    public Task<AddGeoFenceResult> AddAsync(AddGeoFenceRequest request, CancellationToken cancellationToken = default)
        => PostAsync<AddGeoFenceRequest, AddGeoFenceResult>("addgeofence", request, cancellationToken);

    /// <inheritdoc />
    public Task<GeoFenceResult> EditAsync(EditGeoFenceRequest request, CancellationToken cancellationToken = default)
        => PostAsync<EditGeoFenceRequest, GeoFenceResult>("editgeofence", request, cancellationToken);

    private async Task<TResult> PostAsync<TRequest, TResult>(string action, TRequest request, CancellationToken cancellationToken)
    {
        // The relative URI is resolved against BaseAddress, and the response is disposed when the
        // method returns.
        using var response = await httpClient.PostAsJsonAsync($"webapi?action={action}", request, JsonOptions, cancellationToken).ConfigureAwait(false);
        // A non-success status throws HttpRequestException, so an error body is never parsed as a
        // result.
        response.EnsureSuccessStatusCode();
        // A JSON null body yields null for these reference result types.
        return await response.Content.ReadFromJsonAsync<TResult>(JsonOptions, cancellationToken).ConfigureAwait(false);
    }
}

/// <summary>
/// GPS 平台客户端的注册
/// </summary>
public static class Gps51ServiceCollectionExtensions
{
    /// <summary>
    /// 注册 <see cref="IGps51Client"/>，平台地址取自设置 Gps51:BaseUrl（例如 http://127.0.0.1:5151）
    /// </summary>
    public static IServiceCollection AddGps51Client(this IServiceCollection services, IConfiguration configuration)
    {
        var baseUrl = configuration["Gps51:BaseUrl"];
        // A null, empty or whitespace-only setting fails registration here instead of at the first
        // call.
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            throw new InvalidOperationException("Setting Gps51:BaseUrl (the GPS platform address) is missing.");
        }
        var baseAddress = new Uri(baseUrl.TrimEnd('/') + "/");
        // Each resolved IGps51Client gets an HttpClient from the factory with this base address.
        services.AddHttpClient<IGps51Client, Gps51Client>(client => client.BaseAddress = baseAddress);
        return services;
    }
}
