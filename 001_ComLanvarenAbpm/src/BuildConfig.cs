/*
 * Exposes the Java package's build constants to managed code and wraps the Java BuildConfig class
 * as a peer object. The string and integer values are C# constants, so callers embed them when
 * compiled and must be rebuilt to see changed values. Debug alone is read from the Java static
 * field on every access, through the shared _members table that also supplies the class handle and
 * peer type used by the constructor.
 */
using System;
using System.Runtime;
using Android.Runtime;
using Java.Interop;

namespace Com.Lanvaren.Abpm
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='BuildConfig']"
	[global::Android.Runtime.Register ("com/lanvaren/abpm/BuildConfig", DoNotGenerateAcw=true)]
	public sealed class BuildConfig : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='BuildConfig']/field[@name='APPLICATION_ID']"
		[Register ("APPLICATION_ID")]
		public const string ApplicationId = "com.lanvaren.abpm";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='BuildConfig']/field[@name='BUILD_TYPE']"
		[Register ("BUILD_TYPE")]
		public const string BuildType = "debug";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='BuildConfig']/field[@name='DEBUG']"
		[Register ("DEBUG")]
		public static bool Debug {
			get {
				// The "DEBUG.Z" key names the Java field and its JNI type, Z meaning boolean, and
				// the value is fetched live rather than stored here.
				return global::Com.Lanvaren.Abpm.BuildConfig._members.StaticFields.GetBooleanValue ("DEBUG.Z");
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='BuildConfig']/field[@name='FLAVOR']"
		[Register ("FLAVOR")]
		public const string Flavor = "";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='BuildConfig']/field[@name='VERSION_CODE']"
		[Register ("VERSION_CODE")]
		public const int VersionCode = 1;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='BuildConfig']/field[@name='VERSION_NAME']"
		[Register ("VERSION_NAME")]
		public const string VersionName = "1.0";

		/// <summary>
		/// Lookup table tying this managed type to the Java class path; every field read, handle
		/// and constructor call in the class goes through it.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/lanvaren/abpm/BuildConfig", typeof (BuildConfig));

		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		internal BuildConfig (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='BuildConfig']/constructor[@name='BuildConfig' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe BuildConfig () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle already set means a Java peer is bound to this instance, so no second Java
			// object is created.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "()V";
			var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
			// The new local reference is handed to this wrapper before FinishCreateInstance, so
			// the object is already tied to its Java peer when construction completes.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}
	}
}
