// Stands in for the Spine runtime's namespaces Spine and Spine.Unity, which src imports without using a type from them.
namespace Spine.Unity
{
    // A namespace reaches a referencing assembly only through a type it holds.
    internal static class NamespaceAnchor
    {
    }
}
