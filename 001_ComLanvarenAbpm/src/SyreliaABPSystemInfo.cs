/*
 * Wraps a Java object whose fields hold person details, device identification and sampling
 * settings, letting managed code read and write them directly. Each property maps to one Java
 * instance field by a "name.signature" key through the static _members table and performs a JNI
 * get or set on every access. Nothing is cached on the managed side, so values written by Java are
 * seen at once. Integers and booleans pass by value, while strings and byte arrays become
 * temporary Java local references that are released in finally blocks. ToString forwards to a Java
 * method named ToString, and n_ToString lets Java call back into the managed ToString.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using Android.Runtime;
using Java.Interop;

namespace Com.Lanvaren.Abpm
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']"
	[global::Android.Runtime.Register ("com/lanvaren/abpm/SyreliaABPSystemInfo", DoNotGenerateAcw=true)]
	public class SyreliaABPSystemInfo : global::Java.Lang.Object {

		/// <summary>
		/// Keyed to the Java class path; every field key below must match that class's field names
		/// and JNI signatures, or the field cannot be found when first accessed.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/lanvaren/abpm/SyreliaABPSystemInfo", typeof (SyreliaABPSystemInfo));

		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Both threshold members report this class's Java class and managed type; the runtime
		/// compares them with an instance's actual type when choosing how to dispatch calls on
		/// subclasses.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used when an existing Java object is wrapped; transfer says whether this wrapper takes
		/// over the passed reference. Being protected, it is open to subclasses.
		/// </summary>
		protected SyreliaABPSystemInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/constructor[@name='SyreliaABPSystemInfo' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe SyreliaABPSystemInfo () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Stops here when a Java peer is already bound to this instance, so one wrapper never
			// ends up with two Java objects.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "()V";
			// The "()V" signature selects the Java constructor with no parameters, and passing
			// GetType() rather than this class lets a managed subclass be created as its own type.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/method[@name='ToString' and count(parameter)=0]"
		[Register ("ToString", "()Ljava/lang/String;", "GetToStringHandler")]
		public override unsafe string ToString ()
		{
			// Calls the Java method by virtual dispatch, so a Java override is used;
			// TransferLocalRef releases the returned local string reference once it is converted
			// to a managed string.
			return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("ToString.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate for Java-to-managed calls of ToString; null until GetToStringHandler first
		/// runs.
		/// </summary>
		static Delegate cb_ToString;
#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute on ToString, which is how the runtime finds this handler
		/// when binding the Java method to managed code.
		/// </summary>
		static Delegate GetToStringHandler ()
		{
			// Built on the first request and reused for every later one.
			if (cb_ToString == null)
				cb_ToString = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_ToString);
			return cb_ToString;
		}

		static IntPtr n_ToString (IntPtr jnienv, IntPtr native__this)
		{
			// Finds the managed wrapper for the Java object without taking ownership of
			// native__this, which stays with the caller.
			global::Com.Lanvaren.Abpm.SyreliaABPSystemInfo __this = global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPSystemInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Calls the managed ToString, so a managed override supplies the text, and returns it
			// to Java as a new Java string.
			return JNIEnv.NewString (__this.ToString ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='Age']"
		[Register ("Age")]
		public int Age {
			get {
				// "I" is the JNI signature for a 32-bit int, so the full int range passes through
				// with no conversion.
				return _members.InstanceFields.GetInt32Value ("Age.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("Age.I", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='Auto24H']"
		[Register ("Auto24H")]
		public bool Auto24H {
			get {
				// Z marks a Java boolean, carried through JNI as true or false.
				return _members.InstanceFields.GetBooleanValue ("Auto24H.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("Auto24H.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='BID']"
		[Register ("BID")]
		public IList<byte> Bid {
			get {
				// Each read asks Java for the array currently in the field; TransferLocalRef lets
				// the returned wrapper take over the local reference from the field lookup.
				return JavaArray<byte>.FromJniHandle (_members.InstanceFields.GetObjectValue ("BID.[B", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// Turns the managed list into a Java byte array held by a local reference, which
				// SetValue then stores in the field.
				var __v = JavaArray<global::System.Byte>.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue ("BID.[B", this, new JniObjectReference (__v));
				} finally {
					// Runs in finally so the local reference is released even if the write throws;
					// the Java field holds its own reference, so the stored array survives this
					// deletion.
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='BedID']"
		[Register ("BedID")]
		public string BedID {
			get {
				// The "Ljava/lang/String;" part of the key is the field's JNI type; the local
				// reference is released after conversion.
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("BedID.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// Creates a temporary Java string from value for the write.
				var __v = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("BedID.Ljava/lang/String;", this, new JniObjectReference (__v));
				} finally {
					// Released whether or not SetValue succeeds, so repeated writes do not pile up
					// local references, which JNI keeps in a limited table.
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='DayTimeEnd']"
		[Register ("DayTimeEnd")]
		public int DayTimeEnd {
			get {
				// Any int is written as given; this property applies no range or ordering check
				// against DayTimeStart.
				return _members.InstanceFields.GetInt32Value ("DayTimeEnd.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("DayTimeEnd.I", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='DayTimeStart']"
		[Register ("DayTimeStart")]
		public int DayTimeStart {
			get {
				// Read fresh from Java each time, so a value changed on the Java side shows on the
				// next read.
				return _members.InstanceFields.GetInt32Value ("DayTimeStart.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("DayTimeStart.I", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='DeviceBuildVer']"
		[Register ("DeviceBuildVer")]
		public int DeviceBuildVer {
			get {
				// Held as a Java int, separate from the string DeviceVer; the two are read and
				// written independently.
				return _members.InstanceFields.GetInt32Value ("DeviceBuildVer.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("DeviceBuildVer.I", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='DeviceSN']"
		[Register ("DeviceSN")]
		public string DeviceSN {
			get {
				// Same string path as BedID, keyed by "DeviceSN.Ljava/lang/String;".
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("DeviceSN.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				var __v = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("DeviceSN.Ljava/lang/String;", this, new JniObjectReference (__v));
				} finally {
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='DeviceVer']"
		[Register ("DeviceVer")]
		public string DeviceVer {
			get {
				// Each read returns a new managed string; changing it does not touch the Java
				// field until the setter is called.
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("DeviceVer.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				var __v = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("DeviceVer.Ljava/lang/String;", this, new JniObjectReference (__v));
				} finally {
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='Gender']"
		[Register ("Gender")]
		public int Gender {
			get {
				// A plain int rather than an enum, so any int value can be written and read back.
				return _members.InstanceFields.GetInt32Value ("Gender.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("Gender.I", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='Height']"
		[Register ("Height")]
		public int Height {
			get {
				// Stored as an int, so fractional values must be rounded by the caller before
				// assignment.
				return _members.InstanceFields.GetInt32Value ("Height.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("Height.I", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='InitTime']"
		[Register ("InitTime")]
		public string InitTime {
			get {
				// Stored as a Java string, not a date type, so its format is whatever the writer
				// supplies.
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("InitTime.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				var __v = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("InitTime.Ljava/lang/String;", this, new JniObjectReference (__v));
				} finally {
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='ItemFlag']"
		[Register ("ItemFlag")]
		public int ItemFlag {
			get {
				// An int read and written whole; any bit or flag meaning is applied outside this
				// property.
				return _members.InstanceFields.GetInt32Value ("ItemFlag.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("ItemFlag.I", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='NoResult']"
		[Register ("NoResult")]
		public bool NoResult {
			get {
				// Boolean field passed by value through JNI on every access.
				return _members.InstanceFields.GetBooleanValue ("NoResult.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("NoResult.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='PID']"
		[Register ("PID")]
		public IList<byte> Pid {
			get {
				// Same array path as Bid, keyed by "PID.[B"; [B is the JNI signature for byte[].
				return JavaArray<byte>.FromJniHandle (_members.InstanceFields.GetObjectValue ("PID.[B", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				var __v = JavaArray<global::System.Byte>.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue ("PID.[B", this, new JniObjectReference (__v));
				} finally {
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='PName']"
		[Register ("PName")]
		public IList<byte> PName {
			get {
				// Kept as raw bytes rather than a string, so no text encoding is applied when
				// reading or writing through this property.
				return JavaArray<byte>.FromJniHandle (_members.InstanceFields.GetObjectValue ("PName.[B", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				var __v = JavaArray<global::System.Byte>.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue ("PName.[B", this, new JniObjectReference (__v));
				} finally {
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='PatientID']"
		[Register ("PatientID")]
		public string PatientID {
			get {
				// A string field, distinct from the byte array Pid; writing one leaves the other
				// unchanged.
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("PatientID.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				var __v = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("PatientID.Ljava/lang/String;", this, new JniObjectReference (__v));
				} finally {
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='PatientName']"
		[Register ("PatientName")]
		public string PatientName {
			get {
				// A string field, distinct from the byte array PName; the two are kept in separate
				// Java fields.
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("PatientName.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				var __v = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("PatientName.Ljava/lang/String;", this, new JniObjectReference (__v));
				} finally {
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='RecordNum']"
		[Register ("RecordNum")]
		public int RecordNum {
			get {
				// Read and written as a 32-bit int with no bounds applied here.
				return _members.InstanceFields.GetInt32Value ("RecordNum.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("RecordNum.I", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='SampleConfig']"
		[Register ("SampleConfig")]
		public IList<byte> SampleConfig {
			get {
				// Each assignment replaces the whole Java array; there is no per-byte setter on
				// this wrapper.
				return JavaArray<byte>.FromJniHandle (_members.InstanceFields.GetObjectValue ("SampleConfig.[B", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				var __v = JavaArray<global::System.Byte>.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue ("SampleConfig.[B", this, new JniObjectReference (__v));
				} finally {
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='SampleInterval']"
		[Register ("SampleInterval")]
		public int SampleInterval {
			get {
				// The unit of the interval is not set by this property; it stores the int exactly
				// as given.
				return _members.InstanceFields.GetInt32Value ("SampleInterval.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("SampleInterval.I", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='SampleMode']"
		[Register ("SampleMode")]
		public int SampleMode {
			get {
				// Int code written unchanged; no list of allowed modes is enforced here.
				return _members.InstanceFields.GetInt32Value ("SampleMode.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("SampleMode.I", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='Silence']"
		[Register ("Silence")]
		public bool Silence {
			get {
				// Boolean field read from Java on every access, like Auto24H and NoResult.
				return _members.InstanceFields.GetBooleanValue ("Silence.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("Silence.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaABPSystemInfo']/field[@name='Weight']"
		[Register ("Weight")]
		public int Weight {
			get {
				// Stored as an int like Height, so fractional values are not representable in this
				// field.
				return _members.InstanceFields.GetInt32Value ("Weight.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("Weight.I", this, value);
			}
		}
	}
}
