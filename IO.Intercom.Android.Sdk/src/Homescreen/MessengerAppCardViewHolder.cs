/*
 * Wraps a Java RecyclerView view holder for a home screen card and exposes its single bindCard
 * method. Managed calls convert the URL to a Java string, call the Java method, then free that
 * string. Java calls to an overridden bindCard arrive through n_BindCard, which finds the managed
 * peer and calls the virtual method. The only constructor wraps an existing Java object.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace IO.Intercom.Android.Sdk.Homescreen
{
	// Metadata.xml XPath class reference: path="/api/package[@name='io.intercom.android.sdk.homescreen']/class[@name='MessengerAppCardViewHolder']"
	[Register ("io/intercom/android/sdk/homescreen/MessengerAppCardViewHolder", DoNotGenerateAcw=true)]
	public class MessengerAppCardViewHolder : global::AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
	{
		/// <summary>
		/// Lookup cache for this holder's Java class, separate from the cache the RecyclerView base
		/// class keeps for its own class.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("io/intercom/android/sdk/homescreen/MessengerAppCardViewHolder", typeof (MessengerAppCardViewHolder));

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

		/// <summary>
		/// Wraps an existing Java view holder; this type has no constructor that creates one.
		/// </summary>
		protected MessengerAppCardViewHolder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static Delegate cb_bindCard_Ljava_lang_String_;

		/// <summary>
		/// Returns the callback delegate, building it on first use, for a managed subclass that
		/// overrides BindCard.
		/// </summary>
		static Delegate GetBindCard_Ljava_lang_String_Handler ()
		{
			if (cb_bindCard_Ljava_lang_String_ == null)
				cb_bindCard_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_BindCard_Ljava_lang_String_);
			return cb_bindCard_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry: resolves the peer, converts cardUrl to a managed string, and
		/// calls the virtual BindCard so an override runs.
		/// </summary>
		static void n_BindCard_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_cardUrl)
		{
			global::IO.Intercom.Android.Sdk.Homescreen.MessengerAppCardViewHolder __this = global::Java.Lang.Object.GetObject<global::IO.Intercom.Android.Sdk.Homescreen.MessengerAppCardViewHolder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string cardUrl = JNIEnv.GetString (native_cardUrl, JniHandleOwnership.DoNotTransfer);
			__this.BindCard (cardUrl);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='io.intercom.android.sdk.homescreen']/class[@name='MessengerAppCardViewHolder']/method[@name='bindCard' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("bindCard", "(Ljava/lang/String;)V", "GetBindCard_Ljava_lang_String_Handler")]
		public virtual unsafe void BindCard (string cardUrl)
		{
			const string __id = "bindCard.(Ljava/lang/String;)V";
			// Local reference to a Java copy of cardUrl, freed in finally whether or not the Java
			// call throws.
			IntPtr native_cardUrl = JNIEnv.NewString (cardUrl);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_cardUrl);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_cardUrl);
			}
		}
	}
}
