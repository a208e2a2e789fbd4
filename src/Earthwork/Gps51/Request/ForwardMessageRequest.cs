using System.Text.Json;
using System.Text.Json.Serialization;

namespace RenneVik.Earthwork.Gps51.Request;

/// <summary>
/// GPS 平台转发的一条位置消息
/// </summary>
public class ForwardMessageRequest
{
    /// <summary>
    /// 设备号
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    /// 经度
    /// </summary>
    public double Lon { get; set; }

    /// <summary>
    /// 纬度
    /// </summary>
    public double Lat { get; set; }

    /// <summary>
    /// 海拔（米）
    /// </summary>
    public double Altitude { get; set; }

    /// <summary>
    /// 方向（度）
    /// </summary>
    public double Course { get; set; }

    /// <summary>
    /// 定位时间（UTC）。带时区的时间换算为 UTC，不带时区的按原值保留，从不为本地时间
    /// </summary>
    [JsonConverter(typeof(UtcDateTimeConverter))]
    public DateTime ValidPositionTime { get; set; }

    /// <summary>
    /// 报警位组合
    /// </summary>
    public AlarmType UniAlarm { get; set; }
}

/// <summary>
/// 读取时间时把本地时间换算为 UTC
/// </summary>
public class UtcDateTimeConverter : JsonConverter<DateTime>
{
    /// <inheritdoc />
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var value = reader.GetDateTime();
        return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
    }

    /// <inheritdoc />
    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value);
}
