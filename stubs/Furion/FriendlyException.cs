// Stand-in for Furion.FriendlyException (Furion web framework): Oops.Oh makes the business
// exception, and an MVC exception filter answers it as HTTP 400 with { code, message }.
using System.ComponentModel;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Furion.FriendlyException;

/// <summary>
/// 友好异常：业务错误，以 HTTP 错误回答调用方
/// </summary>
public class AppFriendlyException(string message, object errorCode) : Exception(message)
{
    /// <summary>错误码（枚举值，仅给出消息时为 null）</summary>
    public object ErrorCode { get; } = errorCode;

    /// <summary>回答的 HTTP 状态码</summary>
    public int StatusCode { get; set; } = 400;
}

/// <summary>
/// 抛出友好异常
/// </summary>
public static class Oops
{
    /// <summary>
    /// 以错误码生成异常：消息为错误码的 [Description]，有参数时以参数格式化（消息无占位符时参数接在其后）
    /// </summary>
    public static AppFriendlyException Oh(Enum errorCode, params object[] args)
    {
        var text = errorCode.GetType().GetField(errorCode.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? errorCode.ToString();
        return new AppFriendlyException(Format(text, args), errorCode);
    }

    /// <summary>
    /// 以消息生成异常，有参数时以参数格式化
    /// </summary>
    public static AppFriendlyException Oh(string message, params object[] args) => new(Format(message, args), null);

    private static string Format(string text, object[] args) =>
        args is not { Length: > 0 } ? text
        : text.Contains('{') ? string.Format(text, args)
        : $"{text}：{string.Join("，", args)}";
}

/// <summary>
/// 把 <see cref="AppFriendlyException"/> 回答为 JSON 错误 { code, message }；其他异常保持 ASP.NET Core 默认处理
/// </summary>
public class FriendlyExceptionFilter : IExceptionFilter
{
    /// <inheritdoc/>
    public void OnException(ExceptionContext context)
    {
        if (context.Exception is not AppFriendlyException e) return;
        context.Result = new ObjectResult(new { code = e.ErrorCode?.ToString(), message = e.Message }) { StatusCode = e.StatusCode };
        context.ExceptionHandled = true;
    }
}
