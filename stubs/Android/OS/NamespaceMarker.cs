// Namespace placeholder of the Android host stand-in.
namespace Android.OS { internal static class NamespaceMarker { } }
