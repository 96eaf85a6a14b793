/*
 * Lets managed code use any Java object that implements the home view type interface through the
 * managed IHomeViewType interface. The constructor checks the object's class and keeps a global
 * reference to that class in class_ref. Each call method then looks up its Java method ID on that
 * class once, caches it per instance, and calls it on the wrapped object. The static n_ callbacks
 * run the other way, forwarding Java calls through IAnnotation for annotationType, equals,
 * hashCode and toString. Dispose frees the global class reference.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace IO.Intercom.Android.Sdk.Homescreen
{
	[global::Android.Runtime.Register ("io/intercom/android/sdk/homescreen/HomeViewType", DoNotGenerateAcw=true)]
	internal class IHomeViewTypeInvoker : global::Java.Lang.Object, IHomeViewType
	{
		static readonly JniPeerMembers _members = new XAPeerMembers ("io/intercom/android/sdk/homescreen/HomeViewType", typeof (IHomeViewTypeInvoker));
		/// <summary>
		/// Class reference for the interface itself, used only by Validate; class_ref below holds
		/// the wrapped object's concrete class instead.
		/// </summary>
		static IntPtr java_class_ref => _members.JniPeerType.PeerReference.Handle;

		public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;

		/// <summary>
		/// Per-instance global reference to the wrapped object's concrete class, used for method ID
		/// lookups; it is zero after Dispose.
		/// </summary>
		IntPtr class_ref;
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Returns the managed object for handle as IHomeViewType; transfer decides who owns the
		/// reference.
		/// </summary>
		public static IHomeViewType GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IHomeViewType> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor, so a handle whose object does not implement the Java
		/// interface throws InvalidCastException naming its real class instead of yielding a
		/// wrapper whose calls fail later.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "io.intercom.android.sdk.homescreen.HomeViewType"));
			return handle;
		}

		/// <summary>
		/// The garbage collector does not free JNI global references, so it must be deleted here;
		/// zeroing it makes a second Dispose skip the delete.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (class_ref);
			class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IHomeViewTypeInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference that becomes invalid when the current JNI
			// frame ends, so it is promoted to a global reference and the local one freed at once.
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_annotationType;
#pragma warning disable 0169
		static Delegate GetAnnotationTypeHandler ()
		{
			if (cb_annotationType == null)
				cb_annotationType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_AnnotationType);
			return cb_annotationType;
		}

		/// <summary>
		/// Called from Java: resolves the managed object and returns its class as a local reference
		/// that the Java caller takes over.
		/// </summary>
		static IntPtr n_AnnotationType (IntPtr jnienv, IntPtr native__this)
		{
			global::IO.Intercom.Android.Sdk.Homescreen.IHomeViewType __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Homescreen.IHomeViewType> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle ( ((global::Java.Lang.Annotation.IAnnotation) __this).AnnotationType () );
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache where zero means not yet looked up; IDs come from the concrete class, so
		/// each instance looks up once.
		/// </summary>
		IntPtr id_annotationType;
		public unsafe global::Java.Lang.Class AnnotationType ()
		{
			if (id_annotationType == IntPtr.Zero)
				id_annotationType = JNIEnv.GetMethodID (class_ref, "annotationType", "()Ljava/lang/Class;");
			// TransferLocalRef hands the returned local reference to the wrapper, so it is
			// released with it and not left in the frame.
			return global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_annotationType), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_equals_Ljava_lang_Object_;
#pragma warning disable 0169
		static Delegate GetEquals_Ljava_lang_Object_Handler ()
		{
			if (cb_equals_Ljava_lang_Object_ == null)
				cb_equals_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_Equals_Ljava_lang_Object_);
			return cb_equals_Ljava_lang_Object_;
		}

		/// <summary>
		/// Both objects arrive as references owned by the Java frame, hence DoNotTransfer; the
		/// comparison itself runs on the managed object through IAnnotation.
		/// </summary>
		static bool n_Equals_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_obj)
		{
			global::IO.Intercom.Android.Sdk.Homescreen.IHomeViewType __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Homescreen.IHomeViewType> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object obj = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_obj, JniHandleOwnership.DoNotTransfer);
			return ((global::Java.Lang.Annotation.IAnnotation) __this).Equals (obj);
		}
#pragma warning restore 0169

		IntPtr id_equals_Ljava_lang_Object_;
		public unsafe bool Equals (global::Java.Lang.Object obj)
		{
			if (id_equals_Ljava_lang_Object_ == IntPtr.Zero)
				id_equals_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "equals", "(Ljava/lang/Object;)Z");
			// One JValue per argument, in the order of the (Ljava/lang/Object;)Z signature.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (obj);
			var __rm = JNIEnv.CallBooleanMethod (((global::Java.Lang.Object) this).Handle, id_equals_Ljava_lang_Object_, __args);
			return __rm;
		}

		static Delegate cb_hashCode;
#pragma warning disable 0169
		static Delegate GetGetHashCodeHandler ()
		{
			if (cb_hashCode == null)
				cb_hashCode = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetHashCode);
			return cb_hashCode;
		}

		static int n_GetHashCode (IntPtr jnienv, IntPtr native__this)
		{
			global::IO.Intercom.Android.Sdk.Homescreen.IHomeViewType __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Homescreen.IHomeViewType> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return ((global::Java.Lang.Annotation.IAnnotation) __this).GetHashCode ();
		}
#pragma warning restore 0169

		IntPtr id_hashCode;
		/// <summary>
		/// Returns the Java object's hashCode through a direct int call, creating no references
		/// that need freeing.
		/// </summary>
		public unsafe int GetHashCode ()
		{
			if (id_hashCode == IntPtr.Zero)
				id_hashCode = JNIEnv.GetMethodID (class_ref, "hashCode", "()I");
			var __rm = JNIEnv.CallIntMethod (((global::Java.Lang.Object) this).Handle, id_hashCode);
			return __rm;
		}

		static Delegate cb_toString;
#pragma warning disable 0169
		static Delegate GetToStringHandler ()
		{
			if (cb_toString == null)
				cb_toString = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_ToString);
			return cb_toString;
		}

		static IntPtr n_ToString (IntPtr jnienv, IntPtr native__this)
		{
			global::IO.Intercom.Android.Sdk.Homescreen.IHomeViewType __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Homescreen.IHomeViewType> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewString gives the Java caller a fresh Java string, which it owns from then on.
			return JNIEnv.NewString ( ((global::Java.Lang.Annotation.IAnnotation) __this).ToString () );
		}
#pragma warning restore 0169

		IntPtr id_toString;
		public unsafe string ToString ()
		{
			if (id_toString == IntPtr.Zero)
				id_toString = JNIEnv.GetMethodID (class_ref, "toString", "()Ljava/lang/String;");
			// TransferLocalRef frees the local reference to the Java string once it has been
			// converted to a managed string.
			return JNIEnv.GetString (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_toString), JniHandleOwnership.TransferLocalRef);
		}

	}
}
