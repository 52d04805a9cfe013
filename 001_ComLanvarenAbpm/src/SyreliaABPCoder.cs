/*
 * Wraps static methods of the Java class com/lanvaren/abpm/SyreliaABPCoder so that C# code can
 * call them through JNI. The methods come in pairs by name. A *_cmd member asks Java to build a
 * SyreliaUsbBuffer. The matching *_reply member passes a SyreliaUsbBuffer back to Java and returns
 * either an int or a decoded SyreliaABPSystemInfo or SyreliaABPResultInfo. Every call goes through
 * the shared static _members table, which finds the Java method by the "name.signature" string it
 * is given.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Interop;
using Com.Lanvaren.Abpm;

namespace Com.Lanvaren.Abpm
{    
	/// <summary>
	/// Creating the bridge between the binded Jar file and the C# (mobile) application
	/// </summary>
	[global::Android.Runtime.Register ("com/lanvaren/abpm/SyreliaABPCoder", DoNotGenerateAcw=true)]
    public class SyreliaABPCoder : global::Java.Lang.Object
    {
		/// <summary>
		/// Raw JNI class handle taken from _members, for other binding code in this assembly that
		/// needs the Java class itself.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Gives the runtime the same _members table, so member lookups on an instance resolve
		/// against com/lanvaren/abpm/SyreliaABPCoder.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the runtime which Java class and managed type this
		/// wrapper stands for, so that calls from a managed subclass can be told apart from calls
		/// on this exact type.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		protected override global::System.Type ThresholdType {
			get {
				return _members.ManagedPeerType;
			}
		}

		/// <summary>
		/// The runtime uses this to wrap a Java object it already holds; there is no public
		/// constructor, so callers use the static members.
		/// </summary>
		protected SyreliaABPCoder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

	    /// <summary>
	    /// Each read makes a fresh JNI call to GetSystemInfo_cmd and nothing is cached here, so
	    /// read it once and keep the buffer if it is needed more than once.
	    /// </summary>
	    public static unsafe SyreliaUsbBuffer SystemInfo_cmd {
			[Register ("GetSystemInfo_cmd", "()Lcom/lanvaren/abpm/SyreliaUsbBuffer;", "GetGetSystemInfo_cmdHandler")]
			get {
				// The key must match the Java method name and JNI signature exactly; a mismatch
				// shows up at run time as a Java NoSuchMethodError, not at compile time.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("GetSystemInfo_cmd.()Lcom/lanvaren/abpm/SyreliaUsbBuffer;", null);
				// TransferLocalRef hands the JNI local reference to the wrapper, which then owns
				// and frees it; a null Java result comes back as null.
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaUsbBuffer> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

	    /// <summary>
	    /// Calls the Java GetVersionCode on every read and returns the Java int as is.
	    /// </summary>
	    public static unsafe int VersionCode {
			[Register ("GetVersionCode", "()I", "GetGetVersionCodeHandler")]
			get {
				return _members.StaticMethods.InvokeInt32Method ("GetVersionCode.()I", null);
			}
		}

		[Register ("OpenDevice_cmd", "()Lcom/lanvaren/abpm/SyreliaUsbBuffer;", "")]
		public static unsafe SyreliaUsbBuffer OpenDevice_cmd ()
		{
			var __rm = _members.StaticMethods.InvokeObjectMethod ("OpenDevice_cmd.()Lcom/lanvaren/abpm/SyreliaUsbBuffer;", null);
			return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaUsbBuffer> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register ("OpenDevice_reply", "(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)I", "")]
		public static unsafe int OpenDevice_reply (SyreliaUsbBuffer reply)
		{
			// One argument slot on the stack, so the call needs no heap allocation for its
			// arguments.
			var __args = stackalloc JniArgumentValue [1];
			// A null reply is passed as a JNI null reference, and the result is then whatever the
			// Java method does with null.
			__args [0] = new JniArgumentValue ((reply == null) ? IntPtr.Zero : reply.Handle);
			return _members.StaticMethods.InvokeInt32Method ("OpenDevice_reply.(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)I", __args);
		}

		[Register ("CloseDevice_cmd", "()Lcom/lanvaren/abpm/SyreliaUsbBuffer;", "")]
		public static unsafe SyreliaUsbBuffer CloseDevice_cmd ()
		{
			var __rm = _members.StaticMethods.InvokeObjectMethod ("CloseDevice_cmd.()Lcom/lanvaren/abpm/SyreliaUsbBuffer;", null);
			return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaUsbBuffer> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register ("CloseDevice_reply", "(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)I", "")]
		public static unsafe int CloseDevice_reply (SyreliaUsbBuffer reply)
		{
			var __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((reply == null) ? IntPtr.Zero : reply.Handle);
			return _members.StaticMethods.InvokeInt32Method ("CloseDevice_reply.(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)I", __args);
		}

		[Register ("SyncTime_cmd", "()Lcom/lanvaren/abpm/SyreliaUsbBuffer;", "")]
		public static unsafe SyreliaUsbBuffer SyncTime_cmd ()
		{
			var __rm = _members.StaticMethods.InvokeObjectMethod ("SyncTime_cmd.()Lcom/lanvaren/abpm/SyreliaUsbBuffer;", null);
			return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaUsbBuffer> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register ("SyncTime_reply", "(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)I", "")]
		public static unsafe int SyncTime_reply (SyreliaUsbBuffer reply)
		{
			var __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((reply == null) ? IntPtr.Zero : reply.Handle);
			return _members.StaticMethods.InvokeInt32Method ("SyncTime_reply.(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)I", __args);
		}

		[Register ("GetSystemInfo_reply", "(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)Lcom/lanvaren/abpm/SyreliaABPSystemInfo;", "")]
		public static unsafe SyreliaABPSystemInfo GetSystemInfo_reply (SyreliaUsbBuffer reply)
		{
			var __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((reply == null) ? IntPtr.Zero : reply.Handle);
			// Same argument handling as the int replies, but here Java decodes the buffer into a
			// SyreliaABPSystemInfo, which is wrapped and owned by the caller.
			var __rm = _members.StaticMethods.InvokeObjectMethod ("GetSystemInfo_reply.(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)Lcom/lanvaren/abpm/SyreliaABPSystemInfo;", __args);
			return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPSystemInfo> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register ("GetResultInfo_reply", "(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)Lcom/lanvaren/abpm/SyreliaABPResultInfo;", "")]
		public static unsafe SyreliaABPResultInfo GetResultInfo_reply (SyreliaUsbBuffer reply)
		{
			var __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((reply == null) ? IntPtr.Zero : reply.Handle);
			// Java decodes the buffer into a SyreliaABPResultInfo, whose fields are read through
			// that class's properties.
			var __rm = _members.StaticMethods.InvokeObjectMethod ("GetResultInfo_reply.(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)Lcom/lanvaren/abpm/SyreliaABPResultInfo;", __args);
			return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPResultInfo> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register ("InitializeDevice_cmd", "(Lcom/lanvaren/abpm/SyreliaABPSystemInfo;)Lcom/lanvaren/abpm/SyreliaUsbBuffer;", "")]
		public static unsafe SyreliaUsbBuffer InitializeDevice_cmd (SyreliaABPSystemInfo systemInfo)
		{
			var __args = stackalloc JniArgumentValue [1];
			// The argument has the same type that GetSystemInfo_reply returns, so a decoded system
			// info can be passed straight back in; null goes to Java as a null reference.
			__args [0] = new JniArgumentValue ((systemInfo == null) ? IntPtr.Zero : systemInfo.Handle);
			var __rm = _members.StaticMethods.InvokeObjectMethod ("InitializeDevice_cmd.(Lcom/lanvaren/abpm/SyreliaABPSystemInfo;)Lcom/lanvaren/abpm/SyreliaUsbBuffer;", __args);
			return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaUsbBuffer> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register ("InitializeDevice_reply", "(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)I", "")]
		public static unsafe int InitializeDevice_reply (SyreliaUsbBuffer reply)
		{
			var __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((reply == null) ? IntPtr.Zero : reply.Handle);
			return _members.StaticMethods.InvokeInt32Method ("InitializeDevice_reply.(Lcom/lanvaren/abpm/SyreliaUsbBuffer;)I", __args);
		}

		[Register ("GetResultInfo_cmd", "(I)Lcom/lanvaren/abpm/SyreliaUsbBuffer;", "")]
		public static unsafe SyreliaUsbBuffer GetResultInfo_cmd (int recordNumber)
		{
			var __args = stackalloc JniArgumentValue [1];
			// recordNumber goes to Java unchanged as a Java int; there is no range check here, so
			// the valid range is whatever the Java method accepts.
			__args [0] = new JniArgumentValue (recordNumber);
			var __rm = _members.StaticMethods.InvokeObjectMethod ("GetResultInfo_cmd.(I)Lcom/lanvaren/abpm/SyreliaUsbBuffer;", __args);
			return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaUsbBuffer> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Declared last, but static initializers run before any static member of the class is
		/// used, so every call above sees it set; the class path string must match the Java package
		/// path exactly.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/lanvaren/abpm/SyreliaABPCoder", typeof (SyreliaABPCoder));
    }
}
