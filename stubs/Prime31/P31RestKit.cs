// Stand-in for Prime31's P31RestKit namespace, which src imports without using anything from it: plain stand-in.
namespace P31RestKit
{
    // A namespace only reaches another assembly through a type declared in it.
    internal static class NamespaceMarker
    {
    }
}
