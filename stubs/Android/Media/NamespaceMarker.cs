// Namespace placeholder of the Android host stand-in.
namespace Android.Media { internal static class NamespaceMarker { } }
