/*
 * Exposes Java classes to C# through JNI, using the Android runtime's peer machinery. LogLevel
 * reads Java enum constants from static fields. FeedbackActivity offers two constants and a static
 * factory that builds an Intent. FeedbackStyle is a setter chain, and DefaultLogcatInterceptor and
 * an invoker let Java log interceptors be called from C# and overridden by it. Each type keeps one
 * static JniPeerMembers, keyed by its Java class name, and every field, method and constructor
 * lookup goes through it. Calls pack their arguments into a stack array, invoke through JNI, wrap
 * the returned local reference with TransferLocalRef so the wrapper owns it, and free temporary
 * references in a finally block.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Bradarix.Sdk
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.bradarix.sdk']/class[@name='LogLevel']"
	[global::Android.Runtime.Register ("com/bradarix/sdk/LogLevel", DoNotGenerateAcw=true)]
	public sealed class LogLevel : global::Java.Lang.Enum {

		/// <summary>
		/// Each read fetches the Java static field again, using a "name.type-signature" key, and
		/// wraps the returned local reference; TransferLocalRef hands that reference to the
		/// wrapper, so nothing is left to delete here. The other constants below follow the same
		/// path and differ only in the field name.
		/// </summary>
		[global::Android.Runtime.Register ("Debug")]
		public static LogLevel Debug {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.LogLevel> (_members.StaticFields.GetObjectValue ("Debug.Lcom/bradarix/sdk/LogLevel;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("Error")]
		public static LogLevel Error {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.LogLevel> (_members.StaticFields.GetObjectValue ("Error.Lcom/bradarix/sdk/LogLevel;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("Fatal")]
		public static LogLevel Fatal {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.LogLevel> (_members.StaticFields.GetObjectValue ("Fatal.Lcom/bradarix/sdk/LogLevel;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("Info")]
		public static LogLevel Info {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.LogLevel> (_members.StaticFields.GetObjectValue ("Info.Lcom/bradarix/sdk/LogLevel;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("Trace")]
		public static LogLevel Trace {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.LogLevel> (_members.StaticFields.GetObjectValue ("Trace.Lcom/bradarix/sdk/LogLevel;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("Warning")]
		public static LogLevel Warning {
			get {
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.LogLevel> (_members.StaticFields.GetObjectValue ("Warning.Lcom/bradarix/sdk/LogLevel;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// JNI handle of the Java class, resolved and cached by _members. It is internal so other
		/// wrappers in this assembly can use it, for example as a class argument.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java reference, and transfer decides whether the wrapper takes over
		/// that reference. There is no public constructor, so instances come only from the static
		/// fields, ValueOf or Values.
		/// </summary>
		internal LogLevel (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Static and readonly, so it is built once for this type before any static member uses it;
		/// the string must match the Java class's JNI name exactly, or every lookup here fails.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/bradarix/sdk/LogLevel", typeof (LogLevel));

		// Metadata.xml XPath method reference: path="/api/package[@name='com.bradarix.sdk']/class[@name='LogLevel']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("valueOf", "(Ljava/lang/String;)Lcom/bradarix/sdk/LogLevel;", "")]
		public static unsafe global::Com.Bradarix.Sdk.LogLevel ValueOf (string p0)
		{
			// The managed string becomes a Java string local reference first. The finally block
			// deletes it after the call, even if valueOf throws, for example on a name that
			// matches no constant.
			var native_p0 = JNIEnv.NewString (p0);
			try {
				// One stack slot for the single argument; it lives only until this method returns,
				// which is long enough for the synchronous JNI call.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				// Static call keyed by name plus signature; the Java enum's valueOf matches the
				// exact constant name, so ValueOf("Info") yields the constant that the Info
				// property also reads.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/bradarix/sdk/LogLevel;", __args);
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.LogLevel> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.bradarix.sdk']/class[@name='LogLevel']/method[@name='values' and count(parameter)=0]"
		[Register ("values", "()[Lcom/bradarix/sdk/LogLevel;", "")]
		public static unsafe global::Com.Bradarix.Sdk.LogLevel[] Values ()
		{
			// Takes no arguments, so null is passed for the argument array.
			const string __id = "values.()[Lcom/bradarix/sdk/LogLevel;";
			try {
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				// GetArray copies the returned Java array into a managed LogLevel[], wrapping each
				// element, and takes ownership of the array's local reference.
				return (global::Com.Bradarix.Sdk.LogLevel[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Com.Bradarix.Sdk.LogLevel));
			} finally {
			}
		}
	}
}

namespace Com.Bradarix.Sdk.UI
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.bradarix.sdk.ui']/class[@name='FeedbackActivity']"
	[global::Android.Runtime.Register ("com/bradarix/sdk/ui/FeedbackActivity", DoNotGenerateAcw=true)]
	public class FeedbackActivity : global::Android.App.Activity {
		/// <summary>
		/// A C# const is copied into calling code when it is compiled and is never read from Java
		/// at run time, so it must be kept equal to the Java REQUEST_CODE field by hand.
		/// </summary>
		[global::Android.Runtime.Register ("REQUEST_CODE")]
		public const int RequestCode = 2222;

		/// <summary>
		/// Mirrors the Java RESULT_FEEDBACK_URL field; the same compile-time copy rule applies as
		/// for RequestCode.
		/// </summary>
		[global::Android.Runtime.Register ("RESULT_FEEDBACK_URL")]
		public const string ResultFeedbackUrl = "result.feedback.url";

		/// <summary>
		/// Marked new to hide the class_ref inherited from Activity; it resolves this class, not
		/// the base class.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap a Java instance that already exists, and by subclasses that
		/// do the same.
		/// </summary>
		protected FeedbackActivity (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/bradarix/sdk/ui/FeedbackActivity", typeof (FeedbackActivity));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.bradarix.sdk.ui']/class[@name='FeedbackActivity']/constructor[@name='FeedbackActivity' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe FeedbackActivity () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The base is called with a zero handle, so no Java object exists yet. If Handle is
			// already set, Java created the object first and the runtime is now building its
			// managed peer, so making a second Java instance must be skipped.
			if (Handle != IntPtr.Zero)
				return;

			// GetType() lets a managed subclass construct its own Java class rather than this one.
			// SetHandle must run before FinishCreateInstance, because the Java constructor is
			// invoked on this object's handle.
			var __rm = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.bradarix.sdk.ui']/class[@name='FeedbackActivity']/method[@name='getIntent' and count(parameter)=7 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String'] and parameter[5][@type='java.lang.String'] and parameter[6][@type='java.lang.String'] and parameter[7][@type='com.bradarix.sdk.ui.FeedbackStyle']]"
		[Register ("getIntent", "(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Lcom/bradarix/sdk/ui/FeedbackStyle;)Landroid/content/Intent;", "")]
		public static unsafe global::Android.Content.Intent GetIntent (global::Android.Content.Context p0, string p1, string p2, string p3, string p4, string p5, global::Com.Bradarix.Sdk.UI.FeedbackStyle p6)
		{
			// Each string argument becomes a Java string local reference; all five are deleted in
			// the finally block after the call.
			var native_p1 = JNIEnv.NewString (p1);
			var native_p2 = JNIEnv.NewString (p2);
			var native_p3 = JNIEnv.NewString (p3);
			var native_p4 = JNIEnv.NewString (p4);
			var native_p5 = JNIEnv.NewString (p5);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [7];
				// Context and style are passed by their existing handles without creating new
				// references; a null argument becomes a zero handle, which Java sees as null.
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (native_p1);
				__args [2] = new JniArgumentValue (native_p2);
				__args [3] = new JniArgumentValue (native_p3);
				__args [4] = new JniArgumentValue (native_p4);
				__args [5] = new JniArgumentValue (native_p5);
				__args [6] = new JniArgumentValue (p6 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p6).Handle);
				// Static call. The returned Intent's local reference is adopted by the wrapper
				// through TransferLocalRef.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getIntent.(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Lcom/bradarix/sdk/ui/FeedbackStyle;)Landroid/content/Intent;", __args);
				return global::Java.Lang.Object.GetObject<global::Android.Content.Intent> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_p1);
				JNIEnv.DeleteLocalRef (native_p2);
				JNIEnv.DeleteLocalRef (native_p3);
				JNIEnv.DeleteLocalRef (native_p4);
				JNIEnv.DeleteLocalRef (native_p5);
				// Keeps the managed Context and style objects reachable until the call has
				// finished, so their Java handles cannot be released while Java is still using
				// them.
				GC.KeepAlive (p0);
				GC.KeepAlive (p6);
			}
		}
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.bradarix.sdk.ui']/class[@name='FeedbackStyle']"
	[global::Android.Runtime.Register ("com/bradarix/sdk/ui/FeedbackStyle", DoNotGenerateAcw=true)]
	public class FeedbackStyle : global::Java.Lang.Object, global::Java.IO.ISerializable {
		/// <summary>
		/// Hides the inherited class_ref and resolves this Java class. The type also implements
		/// ISerializable, so it can be passed wherever Java expects a java.io.Serializable.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Lets the runtime and subclasses wrap an existing Java FeedbackStyle reference.
		/// </summary>
		protected FeedbackStyle (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/bradarix/sdk/ui/FeedbackStyle", typeof (FeedbackStyle));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.bradarix.sdk.ui']/class[@name='FeedbackStyle']/constructor[@name='FeedbackStyle' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe FeedbackStyle () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Same pattern as the FeedbackActivity constructor: skip creation when Java already
			// made the object, otherwise create it, attach the handle, then run the Java
			// constructor.
			if (Handle != IntPtr.Zero)
				return;

			var __rm = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.bradarix.sdk.ui']/class[@name='FeedbackStyle']/method[@name='setAppBarColors' and count(parameter)=4 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='int'] and parameter[4][@type='int']]"
		[Register ("setAppBarColors", "(IIII)Lcom/bradarix/sdk/ui/FeedbackStyle;", "GetSetAppBarColors_IIIIHandler")]
		public virtual unsafe global::Com.Bradarix.Sdk.UI.FeedbackStyle SetAppBarColors (int p0, int p1, int p2, int p3)
		{
			// The four ints go by value, so there are no references to free and the finally block
			// has no work. The call is virtual on this object's handle, and the result is wrapped
			// from Java's return value, which lets calls be chained.
			const string __id = "setAppBarColors.(IIII)Lcom/bradarix/sdk/ui/FeedbackStyle;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (p0);
				__args [1] = new JniArgumentValue (p1);
				__args [2] = new JniArgumentValue (p2);
				__args [3] = new JniArgumentValue (p3);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.UI.FeedbackStyle> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}
		/// <summary>
		/// Delegate cache, built lazily on the first request and reused after that. The handler
		/// method is named in the Register attribute and is used when Java methods of a managed
		/// subclass are bound to n_SetAppBarColors_IIII.
		/// </summary>
		static Delegate cb_setAppBarColors_IIII;
		static Delegate GetSetAppBarColors_IIIIHandler ()
		{
			if (cb_setAppBarColors_IIII == null)
				cb_setAppBarColors_IIII = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIIII_L) n_SetAppBarColors_IIII);
			return cb_setAppBarColors_IIII;
		}

		/// <summary>
		/// Entry point from Java: finds the managed peer for native__this without taking ownership,
		/// calls SetAppBarColors (so a C# override runs), and returns the result as a new local JNI
		/// handle for Java.
		/// </summary>
		static IntPtr n_SetAppBarColors_IIII (IntPtr jnienv, IntPtr native__this, int p0, int p1, int p2, int p3)
		{
			return JNIEnv.ToLocalJniHandle (global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.UI.FeedbackStyle> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).SetAppBarColors (p0, p1, p2, p3));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.bradarix.sdk.ui']/class[@name='FeedbackStyle']/method[@name='setInputColors' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='int']]"
		[Register ("setInputColors", "(III)Lcom/bradarix/sdk/ui/FeedbackStyle;", "GetSetInputColors_IIIHandler")]
		public virtual unsafe global::Com.Bradarix.Sdk.UI.FeedbackStyle SetInputColors (int p0, int p1, int p2)
		{
			// Same path as SetAppBarColors, with three int arguments.
			const string __id = "setInputColors.(III)Lcom/bradarix/sdk/ui/FeedbackStyle;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (p0);
				__args [1] = new JniArgumentValue (p1);
				__args [2] = new JniArgumentValue (p2);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.UI.FeedbackStyle> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}
		/// <summary>
		/// Lazily built delegate for the Java-to-C# path of setInputColors, reused once set.
		/// </summary>
		static Delegate cb_setInputColors_III;
		static Delegate GetSetInputColors_IIIHandler ()
		{
			if (cb_setInputColors_III == null)
				cb_setInputColors_III = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIII_L) n_SetInputColors_III);
			return cb_setInputColors_III;
		}

		/// <summary>
		/// Java-to-C# bridge for setInputColors; it resolves the peer, dispatches to the possibly
		/// overridden method, and converts the result to a local handle.
		/// </summary>
		static IntPtr n_SetInputColors_III (IntPtr jnienv, IntPtr native__this, int p0, int p1, int p2)
		{
			return JNIEnv.ToLocalJniHandle (global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.UI.FeedbackStyle> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).SetInputColors (p0, p1, p2));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.bradarix.sdk.ui']/class[@name='FeedbackStyle']/method[@name='setScreenColors' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[Register ("setScreenColors", "(II)Lcom/bradarix/sdk/ui/FeedbackStyle;", "GetSetScreenColors_IIHandler")]
		public virtual unsafe global::Com.Bradarix.Sdk.UI.FeedbackStyle SetScreenColors (int p0, int p1)
		{
			// Same path as SetAppBarColors, with two int arguments.
			const string __id = "setScreenColors.(II)Lcom/bradarix/sdk/ui/FeedbackStyle;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (p0);
				__args [1] = new JniArgumentValue (p1);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.UI.FeedbackStyle> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}
		/// <summary>
		/// Lazily built delegate for the Java-to-C# path of setScreenColors.
		/// </summary>
		static Delegate cb_setScreenColors_II;
		static Delegate GetSetScreenColors_IIHandler ()
		{
			if (cb_setScreenColors_II == null)
				cb_setScreenColors_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPII_L) n_SetScreenColors_II);
			return cb_setScreenColors_II;
		}

		/// <summary>
		/// Java-to-C# bridge for setScreenColors, following the same three steps as the other n_
		/// methods.
		/// </summary>
		static IntPtr n_SetScreenColors_II (IntPtr jnienv, IntPtr native__this, int p0, int p1)
		{
			return JNIEnv.ToLocalJniHandle (global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.UI.FeedbackStyle> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).SetScreenColors (p0, p1));
		}
	}
}

namespace Com.Bradarix.Sdk.Logcat
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.bradarix.sdk.logcat']/class[@name='DefaultLogcatInterceptor']"
	[global::Android.Runtime.Register ("com/bradarix/sdk/logcat/DefaultLogcatInterceptor", DoNotGenerateAcw=true)]
	public class DefaultLogcatInterceptor : global::Java.Lang.Object, global::Com.Bradarix.Sdk.Logcat.ILogcatInterceptor {
		/// <summary>
		/// Hides the inherited class_ref; it resolves the Java DefaultLogcatInterceptor class.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java interceptor reference; it is used by the runtime and by
		/// subclasses.
		/// </summary>
		protected DefaultLogcatInterceptor (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/bradarix/sdk/logcat/DefaultLogcatInterceptor", typeof (DefaultLogcatInterceptor));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.bradarix.sdk.logcat']/class[@name='DefaultLogcatInterceptor']/constructor[@name='DefaultLogcatInterceptor' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe DefaultLogcatInterceptor () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Creates the Java object only when no handle exists yet, following the same start,
			// set-handle, finish order as the other constructors.
			if (Handle != IntPtr.Zero)
				return;

			var __rm = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.bradarix.sdk.logcat']/class[@name='DefaultLogcatInterceptor']/method[@name='intercept' and count(parameter)=1 and parameter[1][@type='com.bradarix.sdk.logcat.InterceptedLog']]"
		[Register ("intercept", "(Lcom/bradarix/sdk/logcat/InterceptedLog;)Lcom/bradarix/sdk/logcat/InterceptedLog;", "GetIntercept_Lcom_bradarix_sdk_logcat_InterceptedLog_Handler")]
		public virtual unsafe global::Com.Bradarix.Sdk.Logcat.InterceptedLog Intercept (global::Com.Bradarix.Sdk.Logcat.InterceptedLog p0)
		{
			// Passes the log object's handle, or zero for null, and wraps whatever Java returns. A
			// C# subclass can override this method, and Java calls then reach the override through
			// n_Intercept.
			const string __id = "intercept.(Lcom/bradarix/sdk/logcat/InterceptedLog;)Lcom/bradarix/sdk/logcat/InterceptedLog;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.Logcat.InterceptedLog> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps p0's managed peer alive until Java has finished with its handle.
				GC.KeepAlive (p0);
			}
		}
		/// <summary>
		/// Warning 0169 (field never used) is disabled here because the delegate and handler are
		/// reached only by name, through the Register attribute string.
		/// </summary>
		static Delegate cb_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_;
#pragma warning disable 0169
		static Delegate GetIntercept_Lcom_bradarix_sdk_logcat_InterceptedLog_Handler ()
		{
			if (cb_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_ == null)
				cb_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_Intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_);
			return cb_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_;
		}

		/// <summary>
		/// Both handles belong to Java for the duration of the call, so both lookups use
		/// DoNotTransfer; only the result is turned into a new local handle that Java receives.
		/// </summary>
		static IntPtr n_Intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Bradarix.Sdk.Logcat.DefaultLogcatInterceptor __this = global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.Logcat.DefaultLogcatInterceptor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Bradarix.Sdk.Logcat.InterceptedLog p0 = global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.Logcat.InterceptedLog> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Intercept (p0));
		}
#pragma warning restore 0169
	}

	/// <summary>
	/// Wraps a Java object that implements the interceptor interface, so C# code can call it as
	/// ILogcatInterceptor. The JNI name registered here is the interface, and dispatch goes through
	/// the object's concrete class.
	/// </summary>
	[global::Android.Runtime.Register ("com/bradarix/sdk/logcat/LogcatInterceptor", DoNotGenerateAcw=true)]
	internal class ILogcatInterceptorInvoker : global::Java.Lang.Object, global::Com.Bradarix.Sdk.Logcat.ILogcatInterceptor {
		/// <summary>
		/// Per-instance global reference to the wrapped object's concrete Java class, not the
		/// interface. It is set in the constructor and deleted in Dispose.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Bound to the interface's class; java_class_ref from it is used only to check instances
		/// in Validate.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/bradarix/sdk/logcat/LogcatInterceptor", typeof (ILogcatInterceptorInvoker));

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// Returns the concrete class held by this instance, not the interface class.
			get { return class_ref; }
		}

		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Resolves a handle to an ILogcatInterceptor through the runtime's peer lookup; transfer
		/// decides who owns the reference afterwards.
		/// </summary>
		public static global::Com.Bradarix.Sdk.Logcat.ILogcatInterceptor GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.Logcat.ILogcatInterceptor> (handle, transfer);
		}

		/// <summary>
		/// Runs as the base-constructor argument, so the check happens before anything is wrapped.
		/// An object that does not implement the interface raises InvalidCastException, and the
		/// message names its actual Java class.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.bradarix.sdk.logcat.LogcatInterceptor"));
			return handle;
		}

		/// <summary>
		/// Deletes the class global reference at most once. Zeroing the field makes a repeated
		/// Dispose a no-op for it, and the base then releases the object handle.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// GetObjectClass returns a local reference that is valid only in the current JNI frame, so
		/// it is promoted to a global reference for the invoker's lifetime and the local one is
		/// deleted right away.
		/// </summary>
		public ILogcatInterceptorInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr jclass = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (jclass);
			JNIEnv.DeleteLocalRef (jclass);
		}

		static Delegate cb_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_;
#pragma warning disable 0169
		static Delegate GetIntercept_Lcom_bradarix_sdk_logcat_InterceptedLog_Handler ()
		{
			if (cb_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_ == null)
				cb_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_Intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_);
			return cb_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_;
		}

		static IntPtr n_Intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Bradarix.Sdk.Logcat.ILogcatInterceptor __this = global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.Logcat.ILogcatInterceptor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Bradarix.Sdk.Logcat.InterceptedLog p0 = global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.Logcat.InterceptedLog> (native_p0, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Intercept (p0));
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cached per instance on the first call; zero means it has not been looked up
		/// yet. It is looked up on the concrete class, which stays loaded while class_ref holds it.
		/// </summary>
		IntPtr id_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_;
		public unsafe global::Com.Bradarix.Sdk.Logcat.InterceptedLog Intercept (global::Com.Bradarix.Sdk.Logcat.InterceptedLog p0)
		{
			if (id_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_ == IntPtr.Zero)
				id_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_ = JNIEnv.GetMethodID (class_ref, "intercept", "(Lcom/bradarix/sdk/logcat/InterceptedLog;)Lcom/bradarix/sdk/logcat/InterceptedLog;");
			// Calls JNI directly with a JValue array instead of going through _members, and the
			// wrapper adopts the returned local reference.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			return global::Java.Lang.Object.GetObject<global::Com.Bradarix.Sdk.Logcat.InterceptedLog> (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_intercept_Lcom_bradarix_sdk_logcat_InterceptedLog_, __args), JniHandleOwnership.TransferLocalRef);
		}

	}
}
