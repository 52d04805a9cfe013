/*
 * Wraps the Java class com/lanvaren/abpm/SyreliaABPResultInfo, the type that GetResultInfo_reply
 * returns. Each property reads or writes a Java instance field by name on every access. The values
 * therefore live only on the Java side, and every get or set is a JNI call. Instances come from
 * Java through the protected wrapping constructor, or from the public constructor, which creates a
 * new Java object.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Interop;


namespace Com.Lanvaren.Abpm
{    
	[global::Android.Runtime.Register ("com/lanvaren/abpm/SyreliaABPResultInfo", DoNotGenerateAcw=true)]
	public class SyreliaABPResultInfo : global::Java.Lang.Object {

		[Register ("Code")]
		public int Code {
			get {
				return _members.InstanceFields.GetInt32Value ("Code.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("Code.I", this, value);
			}
		}

		[Register ("DBP")]
		public int Dbp {
			get {
				return _members.InstanceFields.GetInt32Value ("DBP.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("DBP.I", this, value);
			}
		}

		[Register ("DateTime")]
		public string DateTime {
			get {
				// Copies the Java string into a new managed string and frees the local reference;
				// a null Java field gives null.
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("DateTime.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// The Java field keeps its own reference once it is set, so the temporary local
				// reference is deleted in finally whether or not SetValue throws.
				IntPtr __dateTime = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("DateTime.Ljava/lang/String;", this, new JniObjectReference (__dateTime, JniObjectReferenceType.Local));
				} finally {
					JNIEnv.DeleteLocalRef (__dateTime);
				}
			}
		}

		[Register ("HR")]
		public int Hr {
			get {
				return _members.InstanceFields.GetInt32Value ("HR.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("HR.I", this, value);
			}
		}

		[Register ("MBP")]
		public int Mbp {
			get {
				return _members.InstanceFields.GetInt32Value ("MBP.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("MBP.I", this, value);
			}
		}

		[Register ("Quality")]
		public int Quality {
			get {
				return _members.InstanceFields.GetInt32Value ("Quality.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("Quality.I", this, value);
			}
		}

		[Register ("SBP")]
		public int Sbp {
			get {
				return _members.InstanceFields.GetInt32Value ("SBP.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("SBP.I", this, value);
			}
		}

		[Register ("Voltage")]
		public int Voltage {
			get {
				return _members.InstanceFields.GetInt32Value ("Voltage.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("Voltage.I", this, value);
			}
		}

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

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

		protected SyreliaABPResultInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[Register (".ctor", "()V", "")]
		public unsafe SyreliaABPResultInfo () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If a subclass constructor has already attached a Java object, this returns early so
			// that a second Java object is not created.
			if (Handle != IntPtr.Zero)
				return;

			// Creation is split in two, with SetHandle in between, so that the managed peer is
			// linked before the Java constructor finishes and any callback made during
			// construction reaches this object.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		static Delegate cb_ToString;
#pragma warning disable 0169
		/// <summary>
		/// Builds the native callback delegate once and caches it in cb_ToString; it is reached
		/// through the handler name given in the Register attribute on ToString.
		/// </summary>
		static Delegate GetToStringHandler ()
		{
			if (cb_ToString == null)
				cb_ToString = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_ToString);
			return cb_ToString;
		}

		/// <summary>
		/// Entry point when Java calls ToString on an object that has a managed peer; it dispatches
		/// to the C# ToString, so a managed override takes precedence.
		/// </summary>
		static IntPtr n_ToString (IntPtr jnienv, IntPtr native__this)
		{
			Com.Lanvaren.Abpm.SyreliaABPResultInfo __this = global::Java.Lang.Object.GetObject<Com.Lanvaren.Abpm.SyreliaABPResultInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.ToString ());
		}
#pragma warning restore 0169

		[Register ("ToString", "()Ljava/lang/String;", "GetToStringHandler")]
		public override unsafe string ToString ()
		{
			// This calls a Java method literally named ToString with a capital T, which is a
			// different method from java.lang.Object.toString.
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("ToString.()Ljava/lang/String;", this, null);
			return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/lanvaren/abpm/SyreliaABPResultInfo", typeof (SyreliaABPResultInfo));
	}
}
