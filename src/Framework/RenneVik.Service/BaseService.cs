/*
 * Base class for business services exposed as dynamic API controllers. It gives each service the
 * calling user from the HTTP context and two ways to export rows to xlsx. Both export paths turn
 * their input into a list of (header, property) columns. The shared Xlsx builder then fills a
 * DataTable and MiniExcel saves it to bytes, while Cell converts each value into something a sheet
 * can hold.
 */
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Security.Claims;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using MiniExcelLibs;

namespace RenneVik.Service;

/// <summary>
/// 标记：业务服务
/// </summary>
public interface IService { }

/// <summary>
/// 当前调用者
/// </summary>
public class CurrentUser
{
    /// <summary>用户 Id，匿名时为 0</summary>
    public long UserId { get; init; }
}

/// <summary>
/// 服务基类：派生类是动态 API 控制器，并以瞬时生命周期注册
/// </summary>
public abstract class BaseService(IServiceProvider provider) : IService, IDynamicApiController, ITransient
{
    /// <summary>
    /// Kept so the HTTP context accessor is resolved on each access rather than once.
    /// </summary>
    private readonly IServiceProvider _serviceProvider = provider;

    /// <summary>
    /// 当前调用者：UserId 取自声明 "UserId" 或 NameIdentifier；没有 HTTP 请求（如 CAP 订阅）或匿名时为 0，从不为 null
    /// </summary>
    protected CurrentUser User
    {
        get
        {
            // Each read builds a new CurrentUser. With no accessor registered or no current
            // context, principal is null and the id becomes 0.
            var principal = _serviceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.User;
            // The "UserId" claim takes priority; NameIdentifier is used only when it is missing.
            var claim = principal?.FindFirst("UserId")?.Value ?? principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            // Non-numeric claim values also give 0, so "abc" yields 0.
            return new CurrentUser { UserId = long.TryParse(claim, out var id) ? id : 0 };
        }
    }

    /// <summary>
    /// 导出 xlsx：列头按 <paramref name="head"/> 的顺序（列头文字 → 属性名）
    /// </summary>
    protected Task<byte[]> ExportExcel<T>(IEnumerable<T> items, Dictionary<string, string> head, CancellationToken cancellationToken = default)
    {
        // The work is synchronous, so the token is checked only once, before it starts.
        cancellationToken.ThrowIfCancellationRequested();
        // Columns follow the dictionary's enumeration order. A property name that T lacks gives a
        // null PropertyInfo, and that column is written empty.
        return Task.FromResult(Xlsx(items, head.Select(h => (h.Key, typeof(T).GetProperty(h.Value)))));
    }

    /// <summary>
    /// 导出 xlsx 文件：列头取每个属性的 [DisplayName]、[Description] 或属性名（[ExcelIgnore] 的属性不导出），文件名 {name 或时间戳}.xlsx
    /// </summary>
    protected FileResult Excel<T>(IEnumerable<T> rows, string name)
    {
        // Indexers and unreadable properties are left out, since they can't be read without
        // arguments.
        var columns = typeof(T).GetProperties()
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<MiniExcelLibs.Attributes.ExcelIgnoreAttribute>() == null)
            .Select(p => (p.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? p.GetCustomAttribute<DescriptionAttribute>()?.Description ?? p.Name, p));
        // When name is null, the file name is a local-time stamp in yyyyMMddHHmmss form.
        return new FileContentResult(Xlsx(rows, columns), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
        {
            FileDownloadName = $"{name ?? DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx"
        };
    }

    private static byte[] Xlsx<T>(IEnumerable<T> rows, IEnumerable<(string Head, PropertyInfo Property)> columns)
    {
        var table = new DataTable();
        var properties = new List<PropertyInfo>();
        foreach (var (head, property) in columns)
        {
            // For duplicate header text the first column wins; later ones are skipped together
            // with their property, which keeps properties aligned with table columns.
            if (table.Columns.Contains(head)) continue;
            // Columns are typed object so each cell keeps whatever Cell returns.
            table.Columns.Add(head, typeof(object));
            properties.Add(property);
        }
        // A null row set yields a sheet with headers only; each row's values are read in the same
        // order as the columns.
        foreach (var row in rows ?? [])
            table.Rows.Add(properties.Select(p => Cell(p?.GetValue(row))).ToArray());
        using var stream = new MemoryStream();
        // MiniExcel writes the table as an xlsx workbook into the stream.
        stream.SaveAs(table);
        return stream.ToArray();
    }

    /// <summary>简单类型原样写入；枚举写其 [Description]；其他（如几何）写 ToString()</summary>
    private static object Cell(object value) => value switch
    {
        null => null,
        Enum e => e.GetType().GetField(e.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? e.ToString(),
        string or decimal or DateTime or DateTimeOffset or Guid or TimeSpan => value,
        _ when value.GetType().IsPrimitive => value,
        _ => value.ToString()
    };
}
