// Stand-in for the NStandard library (not served): only the member this project calls,
// DateTime.ToUnixTimeMilliseconds(), used by HaulingLogService.
namespace NStandard;

/// <summary>
/// DateTime extensions.
/// </summary>
public static class DateTimeExtensions
{
    /// <summary>
    /// Milliseconds since 1970-01-01T00:00:00Z; a DateTime that is not UTC is read as local time.
    /// </summary>
    public static long ToUnixTimeMilliseconds(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
}
