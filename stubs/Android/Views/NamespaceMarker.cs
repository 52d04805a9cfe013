// Namespace placeholder of the Android host stand-in.
namespace Android.Views { internal static class NamespaceMarker { } }
