/*
 * Wraps a Java conversation card view holder derived from BaseConversationCardViewHolder. It adds
 * no methods and only binds its own Java class, so instances wrap existing Java objects and take
 * every other member from the base.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace IO.Intercom.Android.Sdk.Homescreen
{
	// Metadata.xml XPath class reference: path="/api/package[@name='io.intercom.android.sdk.homescreen']/class[@name='NewConversationCardViewHolder']"
	[Register ("io/intercom/android/sdk/homescreen/NewConversationCardViewHolder", DoNotGenerateAcw=true)]
	public class NewConversationCardViewHolder : global::IO.Intercom.Android.Sdk.Homescreen.BaseConversationCardViewHolder
	{
		static readonly JniPeerMembers _members = new XAPeerMembers ("io/intercom/android/sdk/homescreen/NewConversationCardViewHolder", typeof (NewConversationCardViewHolder));

		/// <summary>
		/// new hides the base class's class_ref, so this type reports its own Java class handle
		/// rather than the base's.
		/// </summary>
		internal static new IntPtr class_ref {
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

		protected NewConversationCardViewHolder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
	}
}
