/*
 * Exposes the Java enum com/lanvaren/abpm/SyreliaABPItem to C#. Each constant is a static property
 * that reads the matching Java static field on every access and wraps it, so no managed copy of
 * the constants is kept. Every constant also carries a mutable int field, nItemFlag, reached
 * through NItemFlag. Java enum constants are single shared objects, so a value written through one
 * wrapper is seen by every other reader of that constant. ValueOf and Values call the Java enum's
 * own lookup methods.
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
	/// <summary>
	/// Enum for reading the keys data	
	/// </summary>
	[global::Android.Runtime.Register ("com/lanvaren/abpm/SyreliaABPItem", DoNotGenerateAcw=true)]
	public sealed class SyreliaABPItem : global::Java.Lang.Enum {
		/// <summary>
		/// Each constant property uses the key "JavaName.Ltype;"; the Java name, here
		/// BABP_Item_Age, must match the Java field exactly, and every read is a separate JNI call.
		/// </summary>
		[Register ("BABP_Item_Age")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemAge {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_Age.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_BedID")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemBedID {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_BedID.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_DayTime")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemDayTime {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_DayTime.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_Default")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemDefault {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_Default.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_Gender")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemGender {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_Gender.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_Height")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemHeight {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_Height.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_NoResult")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemNoResult {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_NoResult.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_PatientID")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemPatientID {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_PatientID.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_PatientName")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemPatientName {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_PatientName.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_SampleMode")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemSampleMode {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_SampleMode.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_Silence")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemSilence {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_Silence.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[Register ("BABP_Item_Weight")]
		public static global::Com.Lanvaren.Abpm.SyreliaABPItem BABPItemWeight {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (_members.StaticFields.GetObjectValue ("BABP_Item_Weight.Lcom/lanvaren/abpm/SyreliaABPItem;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Reads and writes go straight to the Java field of this constant, so a change lasts as
		/// long as the Java class stays loaded and affects every holder of the constant; this
		/// wrapper adds no locking around it.
		/// </summary>
		[Register ("nItemFlag")]
		public int NItemFlag {
			get {
				return _members.InstanceFields.GetInt32Value ("nItemFlag.I", this);
			}
			set {
				_members.InstanceFields.SetValue ("nItemFlag.I", this, value);
			}
		}

		/// <summary>
		/// Raw JNI class handle from _members, for other binding code in this assembly that needs
		/// the Java enum class.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Gives the runtime this type's _members table for field and method lookups.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType name the Java class and the managed type this wrapper
		/// is bound to.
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
		/// The class is sealed and this constructor is internal, so C# cannot create new constants;
		/// every instance wraps an object that already exists on the Java side.
		/// </summary>
		internal SyreliaABPItem (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[Register ("valueOf", "(Ljava/lang/String;)Lcom/lanvaren/abpm/SyreliaABPItem;", "")]
		public static new unsafe global::Com.Lanvaren.Abpm.SyreliaABPItem ValueOf (string name)
		{
			// NewString creates a JNI local reference that must be freed by hand; the finally
			// block frees it even when valueOf throws.
			var native_name = JNIEnv.NewString (name);
			try {
				var __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_name);
				// Java's valueOf matches the exact, case-sensitive constant name, such as
				// "BABP_Item_Age" and not the C# name BABPItemAge, and throws
				// IllegalArgumentException when there is no such constant.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/lanvaren/abpm/SyreliaABPItem;", __args);
				return global::Java.Lang.Object.GetObject<global::Com.Lanvaren.Abpm.SyreliaABPItem> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_name);
			}
		}

		[Register ("values", "()[Lcom/lanvaren/abpm/SyreliaABPItem;", "")]
		public static new unsafe global::Com.Lanvaren.Abpm.SyreliaABPItem[] Values ()
		{
			// Java's values() returns a new array on every call, in the order the constants are
			// declared in Java, which need not match the order of the properties here.
			var __rm = _members.StaticMethods.InvokeObjectMethod ("values.()[Lcom/lanvaren/abpm/SyreliaABPItem;", null);
			// GetArray takes ownership of the local array reference and builds a managed array of
			// wrappers from it.
			return (global::Com.Lanvaren.Abpm.SyreliaABPItem[])JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Com.Lanvaren.Abpm.SyreliaABPItem));
		}

		/// <summary>
		/// Holds the class and member lookups for com/lanvaren/abpm/SyreliaABPItem; the path string
		/// must match the Java enum exactly.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/lanvaren/abpm/SyreliaABPItem", typeof (SyreliaABPItem));
	}
}
