namespace RenneVik.Request;

/// <summary>
/// 值与文本
/// </summary>
public class ValueText<T> : ValueText<T, string>
{
}

/// <summary>
/// 值与文本
/// </summary>
public class ValueText<TValue, TText>
{
    public TValue Value { get; set; }

    public TText Text { get; set; }
}
