/*
 * Mutable generic pair, used for example to pair a work area Id with its external Id.
 */
namespace RenneVik;

/// <summary>
/// 键值对
/// </summary>
public class KeyValue<TKey, TValue>
{
    public TKey Key { get; set; }

    public TValue Value { get; set; }
}
