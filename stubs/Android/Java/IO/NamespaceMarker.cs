// Namespace placeholder of the Android host stand-in.
namespace Java.IO { internal static class NamespaceMarker { } }
