// Namespace placeholder of the Android host stand-in: the app names Java.Nio in a using line only.
namespace Java.Nio { internal static class NamespaceMarker { } }
