/*
 * Wraps a Java recent conversation card view holder built on BaseConversationCardViewHolder. It
 * declares no methods of its own, only the class binding and the wrapping constructor that the
 * runtime uses for existing Java instances.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace IO.Intercom.Android.Sdk.Homescreen
{
	// Metadata.xml XPath class reference: path="/api/package[@name='io.intercom.android.sdk.homescreen']/class[@name='RecentConversationCardViewHolder']"
	[Register ("io/intercom/android/sdk/homescreen/RecentConversationCardViewHolder", DoNotGenerateAcw=true)]
	public class RecentConversationCardViewHolder : global::IO.Intercom.Android.Sdk.Homescreen.BaseConversationCardViewHolder
	{
		static readonly JniPeerMembers _members = new XAPeerMembers ("io/intercom/android/sdk/homescreen/RecentConversationCardViewHolder", typeof (RecentConversationCardViewHolder));

		/// <summary>
		/// Hides the base class's class_ref with this type's own Java class handle, taken from its
		/// separate lookup cache.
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

		protected RecentConversationCardViewHolder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
	}
}
