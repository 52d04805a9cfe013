// Stand-in namespaces of the Android host stand-in: namespaces the code names in using lines only.
namespace Android.Nfc { internal static class NamespaceMarker { } }
namespace Android.Telephony { internal static class NamespaceMarker { } }
namespace Java.Security { internal static class NamespaceMarker { } }
