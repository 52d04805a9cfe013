// Stand-in of the Android.Runtime extras (other than JNI) for the Android host stand-in: the
// unhandled-exception event, the binding attributes, and the resource id update (a no-op: ids
// are constants here).
using System;

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Raises UnhandledExceptionRaiser for an exception that escaped the app's code on a host thread.</summary>
        internal static void RaiseThrowable(Exception exception) =>
            UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
