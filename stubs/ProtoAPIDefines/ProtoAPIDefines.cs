// Stand-in for the ProtoAPIDefines namespace that src/ imports and uses nothing from: plain stand-in.
namespace ProtoAPIDefines
{
    // A namespace is visible from another assembly only when it holds a type.
    internal static class NamespaceMarker
    {
    }
}
