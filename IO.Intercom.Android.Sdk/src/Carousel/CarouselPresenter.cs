/*
 * Wraps a Java carousel presenter so managed code can call its seven instance methods and a
 * managed subclass can override them. Each method has three parts. A public virtual method
 * converts its arguments to JNI values and invokes the Java method through the shared _members
 * cache. A static n_ callback is what Java calls for an overridden method; it finds the managed
 * peer and calls the virtual method. A Get...Handler builds that callback's delegate once. String
 * and array arguments become JNI local references that each call frees in a finally block. The
 * only constructor shown wraps an existing Java object handle.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace IO.Intercom.Android.Sdk.Carousel
{
	// Metadata.xml XPath class reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselPresenter']"
	[Register ("io/intercom/android/sdk/carousel/CarouselPresenter", DoNotGenerateAcw=true)]
	public class CarouselPresenter : global::Java.Lang.Object
	{
		/// <summary>
		/// Per-type JNI lookup cache keyed by the Java class name. Every method here resolves its
		/// Java method ID through it from the name-plus-signature string in its __id, so if that
		/// string stops matching the Java class, the call fails at run time.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("io/intercom/android/sdk/carousel/CarouselPresenter", typeof (CarouselPresenter));

		/// <summary>
		/// Raw JNI handle of the Java class, read from the same cache instead of being looked up
		/// again.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType name the Java class and managed type this wrapper
		/// binds. The runtime compares them with the object's actual type when it chooses between
		/// virtual and non-virtual Java calls.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java instance; transfer says whether this
		/// wrapper takes over the given reference or leaves it with the caller.
		/// </summary>
		protected CarouselPresenter (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Delegate for the Java-to-managed callback, created on first request and reused; the
		/// Register attribute on RecordActionButtonTappedStats names the handler that returns it.
		/// </summary>
		static Delegate cb_recordActionButtonTappedStats_Ljava_lang_String_;

		/// <summary>
		/// Called by the runtime when it registers native methods for a managed subclass that
		/// overrides RecordActionButtonTappedStats; the null check makes every later call return
		/// the same delegate.
		/// </summary>
		static Delegate GetRecordActionButtonTappedStats_Ljava_lang_String_Handler ()
		{
			if (cb_recordActionButtonTappedStats_Ljava_lang_String_ == null)
				cb_recordActionButtonTappedStats_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RecordActionButtonTappedStats_Ljava_lang_String_);
			return cb_recordActionButtonTappedStats_Ljava_lang_String_;
		}

		/// <summary>
		/// Entry point when Java calls recordActionButtonTappedStats on an object whose managed
		/// subclass overrides it. It resolves the managed peer for native__this, converts the Java
		/// string, and calls the virtual method so the override runs.
		/// </summary>
		static void n_RecordActionButtonTappedStats_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_screenId)
		{
			// DoNotTransfer because the JNI references belong to the Java caller's frame and are
			// released by JNI when this callback returns.
			global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string screenId = JNIEnv.GetString (native_screenId, JniHandleOwnership.DoNotTransfer);
			__this.RecordActionButtonTappedStats (screenId);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselPresenter']/method[@name='recordActionButtonTappedStats' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("recordActionButtonTappedStats", "(Ljava/lang/String;)V", "GetRecordActionButtonTappedStats_Ljava_lang_String_Handler")]
		public virtual unsafe void RecordActionButtonTappedStats (string screenId)
		{
			const string __id = "recordActionButtonTappedStats.(Ljava/lang/String;)V";
			// Creates a JNI local reference holding a Java copy of screenId; it is freed in
			// finally because local references are a limited per-thread resource.
			IntPtr native_screenId = JNIEnv.NewString (screenId);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_screenId);
				// Looks up the method ID from __id on first use, then calls the Java method with
				// the argument array.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Runs even if the Java method throws, so the local string reference is released
				// on every path.
				JNIEnv.DeleteLocalRef (native_screenId);
			}
		}

		static Delegate cb_recordDismissedOrCompletedMetric_Ljava_lang_String_ZI;

		static Delegate GetRecordDismissedOrCompletedMetric_Ljava_lang_String_ZIHandler ()
		{
			if (cb_recordDismissedOrCompletedMetric_Ljava_lang_String_ZI == null)
				cb_recordDismissedOrCompletedMetric_Ljava_lang_String_ZI = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, bool, int>) n_RecordDismissedOrCompletedMetric_Ljava_lang_String_ZI);
			return cb_recordDismissedOrCompletedMetric_Ljava_lang_String_ZI;
		}

		/// <summary>
		/// Same callback pattern with two primitive arguments: the boolean and int arrive as plain
		/// values needing no conversion or cleanup, so only context is converted.
		/// </summary>
		static void n_RecordDismissedOrCompletedMetric_Ljava_lang_String_ZI (IntPtr jnienv, IntPtr native__this, IntPtr native_context, bool isLastScreenViewed, int screensSeen)
		{
			global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string context = JNIEnv.GetString (native_context, JniHandleOwnership.DoNotTransfer);
			__this.RecordDismissedOrCompletedMetric (context, isLastScreenViewed, screensSeen);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselPresenter']/method[@name='recordDismissedOrCompletedMetric' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='boolean'] and parameter[3][@type='int']]"
		[Register ("recordDismissedOrCompletedMetric", "(Ljava/lang/String;ZI)V", "GetRecordDismissedOrCompletedMetric_Ljava_lang_String_ZIHandler")]
		public virtual unsafe void RecordDismissedOrCompletedMetric (string context, bool isLastScreenViewed, int screensSeen)
		{
			const string __id = "recordDismissedOrCompletedMetric.(Ljava/lang/String;ZI)V";
			IntPtr native_context = JNIEnv.NewString (context);
			try {
				// Three slots whose order must match the (String, boolean, int) signature in __id;
				// swapping them would pass values to the wrong Java parameters.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_context);
				__args [1] = new JniArgumentValue (isLastScreenViewed);
				__args [2] = new JniArgumentValue (screensSeen);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_context);
			}
		}

		/// <summary>
		/// Cached callback delegate for recordDismissedOrCompletedStats, filled by the handler
		/// below on first use.
		/// </summary>
		static Delegate cb_recordDismissedOrCompletedStats_Z;

		static Delegate GetRecordDismissedOrCompletedStats_ZHandler ()
		{
			if (cb_recordDismissedOrCompletedStats_Z == null)
				cb_recordDismissedOrCompletedStats_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_RecordDismissedOrCompletedStats_Z);
			return cb_recordDismissedOrCompletedStats_Z;
		}

		static void n_RecordDismissedOrCompletedStats_Z (IntPtr jnienv, IntPtr native__this, bool isLastScreenViewed)
		{
			global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.RecordDismissedOrCompletedStats (isLastScreenViewed);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselPresenter']/method[@name='recordDismissedOrCompletedStats' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("recordDismissedOrCompletedStats", "(Z)V", "GetRecordDismissedOrCompletedStats_ZHandler")]
		public virtual unsafe void RecordDismissedOrCompletedStats (bool isLastScreenViewed)
		{
			// No try/finally here: the only argument is a boolean passed by value, so no JNI
			// reference is created that would need freeing.
			const string __id = "recordDismissedOrCompletedStats.(Z)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (isLastScreenViewed);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		static Delegate cb_recordOpenMetric;

		static Delegate GetRecordOpenMetricHandler ()
		{
			if (cb_recordOpenMetric == null)
				cb_recordOpenMetric = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_RecordOpenMetric);
			return cb_recordOpenMetric;
		}

		/// <summary>
		/// Callback with no arguments beyond the environment and the Java object, so it only
		/// resolves the peer and forwards the call.
		/// </summary>
		static void n_RecordOpenMetric (IntPtr jnienv, IntPtr native__this)
		{
			global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.RecordOpenMetric ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselPresenter']/method[@name='recordOpenMetric' and count(parameter)=0]"
		[Register ("recordOpenMetric", "()V", "GetRecordOpenMetricHandler")]
		public virtual unsafe void RecordOpenMetric ()
		{
			const string __id = "recordOpenMetric.()V";
			// A null argument pointer is passed because the Java signature ()V takes no
			// parameters.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

		/// <summary>
		/// Delegate for the permission callback, whose (String, int[], String) signature makes it
		/// the only method here with an array argument.
		/// </summary>
		static Delegate cb_recordPermissionRequestedMetric_Ljava_lang_String_arrayILjava_lang_String_;

		static Delegate GetRecordPermissionRequestedMetric_Ljava_lang_String_arrayILjava_lang_String_Handler ()
		{
			if (cb_recordPermissionRequestedMetric_Ljava_lang_String_arrayILjava_lang_String_ == null)
				cb_recordPermissionRequestedMetric_Ljava_lang_String_arrayILjava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_RecordPermissionRequestedMetric_Ljava_lang_String_arrayILjava_lang_String_);
			return cb_recordPermissionRequestedMetric_Ljava_lang_String_arrayILjava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed callback. It converts the Java int array to a managed copy and passes it
		/// to the override. Afterwards it writes the managed array back into the Java array, so any
		/// element changes the override made reach the Java caller.
		/// </summary>
		static void n_RecordPermissionRequestedMetric_Ljava_lang_String_arrayILjava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_permissionType, IntPtr native_grantResults, IntPtr native_screenId)
		{
			global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string permissionType = JNIEnv.GetString (native_permissionType, JniHandleOwnership.DoNotTransfer);
			// GetArray copies the elements. For example, if an override sets grantResults[0] to 1,
			// the Java array changes only after the CopyArray below.
			int[] grantResults = (int[]) JNIEnv.GetArray (native_grantResults, JniHandleOwnership.DoNotTransfer, typeof (int));
			string screenId = JNIEnv.GetString (native_screenId, JniHandleOwnership.DoNotTransfer);
			__this.RecordPermissionRequestedMetric (permissionType, grantResults, screenId);
			// The copy-back is skipped when no managed array was produced, since there is nothing
			// to write from.
			if (grantResults != null)
				JNIEnv.CopyArray (grantResults, native_grantResults);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselPresenter']/method[@name='recordPermissionRequestedMetric' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int[]'] and parameter[3][@type='java.lang.String']]"
		[Register ("recordPermissionRequestedMetric", "(Ljava/lang/String;[ILjava/lang/String;)V", "GetRecordPermissionRequestedMetric_Ljava_lang_String_arrayILjava_lang_String_Handler")]
		public virtual unsafe void RecordPermissionRequestedMetric (string permissionType, int[] grantResults, string screenId)
		{
			const string __id = "recordPermissionRequestedMetric.(Ljava/lang/String;[ILjava/lang/String;)V";
			IntPtr native_permissionType = JNIEnv.NewString (permissionType);
			// Copies the managed int array into a new Java array; Java works on this copy, not on
			// grantResults itself.
			IntPtr native_grantResults = JNIEnv.NewArray (grantResults);
			IntPtr native_screenId = JNIEnv.NewString (screenId);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_permissionType);
				__args [1] = new JniArgumentValue (native_grantResults);
				__args [2] = new JniArgumentValue (native_screenId);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_permissionType);
				// The array handling runs only for a non-null grantResults. The Java array's
				// elements are copied back first, so changes Java made are visible to the caller,
				// and only then is its local reference deleted; reversing the order would read
				// from a freed reference.
				if (grantResults != null) {
					JNIEnv.CopyArray (native_grantResults, grantResults);
					JNIEnv.DeleteLocalRef (native_grantResults);
				}
				JNIEnv.DeleteLocalRef (native_screenId);
				// Keeps the managed array reachable until the copy-back and reference cleanup
				// above have finished.
				global::System.GC.KeepAlive (grantResults);
			}
		}

		static Delegate cb_recordScreenSeenStats_Ljava_lang_String_;

		static Delegate GetRecordScreenSeenStats_Ljava_lang_String_Handler ()
		{
			if (cb_recordScreenSeenStats_Ljava_lang_String_ == null)
				cb_recordScreenSeenStats_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RecordScreenSeenStats_Ljava_lang_String_);
			return cb_recordScreenSeenStats_Ljava_lang_String_;
		}

		static void n_RecordScreenSeenStats_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_screenId)
		{
			global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string screenId = JNIEnv.GetString (native_screenId, JniHandleOwnership.DoNotTransfer);
			__this.RecordScreenSeenStats (screenId);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselPresenter']/method[@name='recordScreenSeenStats' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("recordScreenSeenStats", "(Ljava/lang/String;)V", "GetRecordScreenSeenStats_Ljava_lang_String_Handler")]
		public virtual unsafe void RecordScreenSeenStats (string screenId)
		{
			// Same single-string pattern as RecordActionButtonTappedStats: the Java string is
			// created, passed, and freed in finally.
			const string __id = "recordScreenSeenStats.(Ljava/lang/String;)V";
			IntPtr native_screenId = JNIEnv.NewString (screenId);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_screenId);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_screenId);
			}
		}

		/// <summary>
		/// Delegate cache for resetPersistedCarousel, which like recordOpenMetric takes no
		/// arguments.
		/// </summary>
		static Delegate cb_resetPersistedCarousel;

		static Delegate GetResetPersistedCarouselHandler ()
		{
			if (cb_resetPersistedCarousel == null)
				cb_resetPersistedCarousel = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ResetPersistedCarousel);
			return cb_resetPersistedCarousel;
		}

		static void n_ResetPersistedCarousel (IntPtr jnienv, IntPtr native__this)
		{
			global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Carousel.CarouselPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ResetPersistedCarousel ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselPresenter']/method[@name='resetPersistedCarousel' and count(parameter)=0]"
		[Register ("resetPersistedCarousel", "()V", "GetResetPersistedCarouselHandler")]
		public virtual unsafe void ResetPersistedCarousel ()
		{
			const string __id = "resetPersistedCarousel.()V";
			// Calls the Java method with no arguments; no local references are created, so there
			// is nothing to free.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}
	}
}
