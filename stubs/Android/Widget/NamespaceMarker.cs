// Namespace placeholder of the Android host stand-in.
namespace Android.Widget { internal static class NamespaceMarker { } }
