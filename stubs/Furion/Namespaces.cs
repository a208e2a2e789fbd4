// Stand-in for the Furion web framework: the namespaces Furion, Furion.DatabaseAccessor and
// Furion.Extensions. Source files import them but use nothing from them; a namespace only exists
// for the compiler when it holds a type, so each holds one empty internal class.

namespace Furion
{
    /// <summary>Keeps the namespace <c>Furion</c> in existence.</summary>
    internal static class NamespaceAnchor { }
}

namespace Furion.DatabaseAccessor
{
    /// <summary>Keeps the namespace <c>Furion.DatabaseAccessor</c> in existence.</summary>
    internal static class NamespaceAnchor { }
}

namespace Furion.Extensions
{
    /// <summary>Keeps the namespace <c>Furion.Extensions</c> in existence.</summary>
    internal static class NamespaceAnchor { }
}
