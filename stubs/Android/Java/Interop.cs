// Stand-in of the Java interop layer of Mono.Android (Java.Interop, Android.Runtime, Java.Lang.Object).
// There is no Java VM here: a "Java object" is a plain C# object of a class registered under its
// JNI class name (see JavaClasses), and a JNI handle is a number in a table of such objects.
// Field and method calls of a binding are routed by name to that C# object by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Java.Interop
{
    public enum JniObjectReferenceType { Invalid, Local, Global }

    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle, JniObjectReferenceType type = JniObjectReferenceType.Invalid)
        {
            Handle = handle;
            Type = type;
        }

        public IntPtr Handle { get; }
        public JniObjectReferenceType Type { get; }
    }

    public struct JniArgumentValue
    {
        readonly long value;
        readonly bool isHandle;
        public JniArgumentValue(int value) { this.value = value; isHandle = false; }
        public JniArgumentValue(IntPtr value) { this.value = (long)value; isHandle = true; }

        internal object Value => isHandle ? (object)new IntPtr(value) : value;
    }

    public class JniType
    {
        internal JniType(string name)
        {
            Name = name;
            PeerReference = new JniObjectReference(Android.Runtime.JNIEnv.NewHandle(name), JniObjectReferenceType.Global);
        }

        public string Name { get; }
        public JniObjectReference PeerReference { get; }
    }

    /// <summary>Routes a binding's calls to the C# class that stands for its Java class.</summary>
    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerType = new JniType(jniPeerTypeName);
            ManagedPeerType = managedPeerType;
            InstanceFields = new JniInstanceFields(this);
            InstanceMethods = new JniInstanceMethods(this);
            StaticFields = new JniStaticFields(this);
            StaticMethods = new JniStaticMethods(this);
        }

        public JniType JniPeerType { get; }
        public Type ManagedPeerType { get; }
        public JniInstanceFields InstanceFields { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticFields StaticFields { get; }
        public JniStaticMethods StaticMethods { get; }

        internal Type JavaType => JavaClasses.Find(JniPeerType.Name);

        // "Age.I" -> "Age"
        static string NameOf(string encodedMember) => encodedMember.Substring(0, encodedMember.IndexOf('.'));

        static object Target(Java.Lang.Object self) => Android.Runtime.JNIEnv.Resolve(self.Handle);

        static JniObjectReference ToReference(object javaValue) =>
            new JniObjectReference(Android.Runtime.JNIEnv.NewHandle(javaValue), JniObjectReferenceType.Local);

        static unsafe object[] Arguments(MethodBase method, JniArgumentValue* args)
        {
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var value = args[i].Value;
                values[i] = value is IntPtr handle ? Android.Runtime.JNIEnv.Resolve(handle)
                    : parameters[i].ParameterType == typeof(bool) ? (object)((long)value != 0) : Convert.ChangeType(value, parameters[i].ParameterType);
            }
            return values;
        }

        /// <summary>
        /// Only the part before the first dot picks the member, so the JNI signature after it plays
        /// no part in choosing an overload, unlike a JNI lookup; with several public overloads of
        /// that name Type.GetMethod throws AmbiguousMatchException.
        /// </summary>
        static MethodInfo Method(Type type, string encodedMember, BindingFlags flags) =>
            type.GetMethod(NameOf(encodedMember), flags | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, encodedMember);

        static FieldInfo Field(Type type, string encodedMember, BindingFlags flags) =>
            type.GetField(NameOf(encodedMember), flags | BindingFlags.Public)
            ?? throw new MissingFieldException(type.FullName, encodedMember);

        public sealed class JniInstanceFields
        {
            readonly JniPeerMembers members;
            internal JniInstanceFields(JniPeerMembers members) { this.members = members; }

            object Get(string encodedMember, Java.Lang.Object self)
            {
                var target = Target(self);
                return Field(target.GetType(), encodedMember, BindingFlags.Instance).GetValue(target);
            }

            public int GetInt32Value(string encodedMember, Java.Lang.Object self) => (int)Get(encodedMember, self);
            public short GetInt16Value(string encodedMember, Java.Lang.Object self) => (short)Get(encodedMember, self);
            public bool GetBooleanValue(string encodedMember, Java.Lang.Object self) => (bool)Get(encodedMember, self);
            public JniObjectReference GetObjectValue(string encodedMember, Java.Lang.Object self) => ToReference(Get(encodedMember, self));

            void Set(string encodedMember, Java.Lang.Object self, object value)
            {
                var target = Target(self);
                Field(target.GetType(), encodedMember, BindingFlags.Instance).SetValue(target, value);
            }

            public void SetValue(string encodedMember, Java.Lang.Object self, int value) => Set(encodedMember, self, value);
            public void SetValue(string encodedMember, Java.Lang.Object self, short value) => Set(encodedMember, self, value);
            public void SetValue(string encodedMember, Java.Lang.Object self, bool value) => Set(encodedMember, self, value);
            public void SetValue(string encodedMember, Java.Lang.Object self, JniObjectReference value) =>
                Set(encodedMember, self, Android.Runtime.JNIEnv.Resolve(value.Handle));
        }

        public sealed class JniInstanceMethods
        {
            readonly JniPeerMembers members;
            internal JniInstanceMethods(JniPeerMembers members) { this.members = members; }

            public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
            {
                // The constructor signature and arguments are ignored: the object is always built
                // by the public parameterless constructor of the registered class, and
                // FinishCreateInstance does nothing, while Java.Interop runs the chosen Java
                // constructor with these arguments.
                var javaObject = Activator.CreateInstance(members.JavaType);
                return ToReference(javaObject);
            }

            public unsafe void FinishCreateInstance(string constructorSignature, Java.Lang.Object self, JniArgumentValue* parameters)
            {
            }

            public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters)
            {
                var target = Target(self);
                var method = Method(target.GetType(), encodedMember, BindingFlags.Instance);
                return ToReference(method.Invoke(target, Arguments(method, parameters)));
            }
        }

        public sealed class JniStaticFields
        {
            readonly JniPeerMembers members;
            internal JniStaticFields(JniPeerMembers members) { this.members = members; }

            public bool GetBooleanValue(string encodedMember) => (bool)Field(members.JavaType, encodedMember, BindingFlags.Static).GetValue(null);
            public JniObjectReference GetObjectValue(string encodedMember) => ToReference(Field(members.JavaType, encodedMember, BindingFlags.Static).GetValue(null));
        }

        public sealed class JniStaticMethods
        {
            readonly JniPeerMembers members;
            internal JniStaticMethods(JniPeerMembers members) { this.members = members; }

            unsafe object Invoke(string encodedMember, JniArgumentValue* parameters)
            {
                var method = Method(members.JavaType, encodedMember, BindingFlags.Static);
                return method.Invoke(null, Arguments(method, parameters));
            }

            public unsafe int InvokeInt32Method(string encodedMember, JniArgumentValue* parameters) => (int)Invoke(encodedMember, parameters);
            public unsafe JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => ToReference(Invoke(encodedMember, parameters));
        }
    }

    /// <summary>The C# classes that stand for Java classes, by JNI class name.</summary>
    public static class JavaClasses
    {
        static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>();

        internal static Type Find(string jniName)
        {
            lock (classes)
            {
                if (classes.Count == 0)
                {
                    // Classes marked [JavaClass] in this assembly register themselves.
                    foreach (var type in typeof(JavaClasses).Assembly.GetTypes())
                        foreach (JavaClassAttribute attribute in type.GetCustomAttributes(typeof(JavaClassAttribute), false))
                            classes[attribute.Name] = type;
                }
                return classes.TryGetValue(jniName, out var found) ? found : throw new Java.Lang.ClassNotFoundException(jniName);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class JavaClassAttribute : Attribute
    {
        public JavaClassAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Android.Runtime
{
    using Java.Interop;

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// The delegate is returned unchanged; Mono.Android wraps it so that a managed exception is
        /// caught and passed on to Java rather than crossing the native boundary.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    /// <summary>The handle table: a handle names one Java-side object (or string, or array).</summary>
    public static class JNIEnv
    {
        static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
        static long next;

        internal static IntPtr NewHandle(object value)
        {
            if (value == null)
                return IntPtr.Zero;
            lock (objects)
            {
                var handle = new IntPtr(++next);
                objects[handle] = value;
                return handle;
            }
        }

        internal static object Resolve(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return null;
            lock (objects)
                return objects.TryGetValue(handle, out var value) ? value : throw new ArgumentException("Unknown JNI handle " + handle);
        }

        public static IntPtr NewString(string text) => NewHandle(text);

        /// <summary>
        /// The transfer argument is ignored here and in GetArray, so the handle stays in the table;
        /// Mono.Android deletes the passed reference after reading it when told TransferLocalRef.
        /// </summary>
        public static string GetString(IntPtr handle, JniHandleOwnership transfer) => (string)Resolve(handle);

        public static void DeleteLocalRef(IntPtr handle)
        {
            lock (objects)
                objects.Remove(handle);
        }

        public static Array GetArray(IntPtr handle, JniHandleOwnership transfer, Type elementType)
        {
            var source = (IList)Resolve(handle);
            if (source == null)
                return null;
            var result = Array.CreateInstance(elementType, source.Count);
            for (int i = 0; i < source.Count; i++)
                result.SetValue(typeof(Java.Lang.Object).IsAssignableFrom(elementType) ? Java.Lang.Object.GetObject(NewHandle(source[i]), elementType) : source[i], i);
            return result;
        }
    }

    /// <summary>A managed copy of a Java array: changes are not seen by Java until set back.</summary>
    public class JavaArray<T> : List<T>
    {
        JavaArray(IEnumerable<T> items) : base(items) { }

        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            var array = (T[])JNIEnv.Resolve(handle);
            return array == null ? null : new JavaArray<T>(array);
        }

        public static IntPtr ToLocalJniHandle(IList<T> value) => value == null ? IntPtr.Zero : JNIEnv.NewHandle(value.ToArray());
    }
}

namespace Java.Lang
{
    using Android.Runtime;
    using Java.Interop;

    public partial class Object : IDisposable
    {
        // One managed peer for each Java-side object.
        static readonly Dictionary<object, Object> peers = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);

        public Object() { }

        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }

        public IntPtr Handle { get; private set; }

        public virtual JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual System.Type ThresholdType => GetType();

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
            var javaObject = JNIEnv.Resolve(value);
            if (javaObject != null)
                lock (peers)
                    peers[javaObject] = this;
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class => (T)(object)GetObject(handle, typeof(T));

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class => GetObject<T>(handle, transfer);

        internal static Object GetObject(IntPtr handle, System.Type type)
        {
            if (handle == IntPtr.Zero)
                return null;
            var javaObject = JNIEnv.Resolve(handle);
            lock (peers)
            {
                if (peers.TryGetValue(javaObject, out var existing) && type.IsInstanceOfType(existing))
                    return existing;
                var peer = (Object)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                    new object[] { JNIEnv.NewHandle(javaObject), JniHandleOwnership.TransferLocalRef }, null);
                peers[javaObject] = peer;
                return peer;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing is released here: the handle stays in the table and the object keeps its entry
        /// in peers, while Mono.Android's Dispose deletes the Java reference and removes the peer
        /// mapping.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public abstract class Enum : Object
    {
        protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string message) : base(message) { }
    }
}
