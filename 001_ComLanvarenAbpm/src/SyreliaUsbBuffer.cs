/*
 * Wraps a Java object that pairs a byte array with a 16-bit length, giving managed code direct
 * read and write access to both through JNI. The setters shown each write only their own field, so
 * Data and Length can disagree unless both are set. Construction follows the same peer-binding
 * steps as the other wrappers, using the shared _members table.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using Android.Runtime;
using Java.Interop;

namespace Com.Lanvaren.Abpm
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaUsbBuffer']"
	[global::Android.Runtime.Register ("com/lanvaren/abpm/SyreliaUsbBuffer", DoNotGenerateAcw=true)]
	public class SyreliaUsbBuffer : global::Java.Lang.Object {

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/lanvaren/abpm/SyreliaUsbBuffer", typeof (SyreliaUsbBuffer));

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

		protected SyreliaUsbBuffer (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaUsbBuffer']/constructor[@name='SyreliaUsbBuffer' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe SyreliaUsbBuffer () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// An already bound Java peer means nothing more is created.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "()V";
			var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaUsbBuffer']/field[@name='Data']"
		[Register ("Data")]
		public IList<byte> Data {
			get {
				// Each read fetches the current Java array through a new local reference that the
				// returned wrapper takes over.
				return JavaArray<byte>.FromJniHandle (_members.InstanceFields.GetObjectValue ("Data.[B", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				var __v = JavaArray<global::System.Byte>.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue ("Data.[B", this, new JniObjectReference (__v));
				} finally {
					// Released in finally so a failed write still frees the temporary reference,
					// while the Java field keeps its own.
					JNIEnv.DeleteLocalRef (__v);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.lanvaren.abpm']/class[@name='SyreliaUsbBuffer']/field[@name='Length']"
		[Register ("Length")]
		public short Length {
			get {
				// S is the JNI signature for a Java short, so Length holds -32768 to 32767; a
				// count such as 40000 does not fit, and an unchecked cast to short turns it into
				// -25536.
				return _members.InstanceFields.GetInt16Value ("Length.S", this);
			}
			set {
				_members.InstanceFields.SetValue ("Length.S", this, value);
			}
		}
	}
}
