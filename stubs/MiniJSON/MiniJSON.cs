// Stands in for the MiniJSON namespaces of the Facebook and Everyplay SDKs, which src imports without using a type from them.
namespace Facebook.MiniJSON
{
    // A namespace reaches a referencing assembly only through a type it holds.
    internal static class NamespaceAnchor
    {
    }
}

namespace EveryplayMiniJSON
{
    internal static class NamespaceAnchor
    {
    }
}
