// Stand-in for Furion.Templates (Furion web framework): TP.Wrapper, a framed text block for logs.
using System.Text;

namespace Furion.Templates;

/// <summary>
/// 文本模板
/// </summary>
public static class TP
{
    /// <summary>
    /// 把标题、描述和各行组成一个带边框的多行文本块
    /// </summary>
    public static string Wrapper(string title, string description, params string[] lines)
    {
        var text = new StringBuilder();
        text.AppendLine().Append("┏━━━━━━━━━━ ").Append(title).AppendLine(" ━━━━━━━━━━");
        text.Append("┣ ").AppendLine(description);
        foreach (var line in lines ?? []) text.Append("┣ ").AppendLine(line);
        return text.Append("┗━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━").ToString();
    }
}
