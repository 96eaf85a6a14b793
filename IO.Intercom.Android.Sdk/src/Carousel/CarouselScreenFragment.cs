/*
 * Wraps a Java carousel screen fragment, exposing its two timing constants and a parameterless
 * constructor that creates the matching Java object. Construction runs in three steps that must
 * stay in order: create the Java instance for the actual managed type, attach its handle to this
 * wrapper, then run the Java constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace IO.Intercom.Android.Sdk.Carousel
{
	// Metadata.xml XPath class reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselScreenFragment']"
	[Register ("io/intercom/android/sdk/carousel/CarouselScreenFragment", DoNotGenerateAcw=true)]
	public class CarouselScreenFragment : global::AndroidX.Fragment.App.Fragment
	{
		// Metadata.xml XPath field reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselScreenFragment']/field[@name='CAROUSEL_ANIMATION_DELAY_MS']"
		[Register ("CAROUSEL_ANIMATION_DELAY_MS")]
		public const int CarouselAnimationDelayMs = 300;

		// Metadata.xml XPath field reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselScreenFragment']/field[@name='CAROUSEL_ANIMATION_MS']"
		[Register ("CAROUSEL_ANIMATION_MS")]
		public const int CarouselAnimationMs = 400;

		static readonly JniPeerMembers _members = new XAPeerMembers ("io/intercom/android/sdk/carousel/CarouselScreenFragment", typeof (CarouselScreenFragment));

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
		/// Wraps an existing Java fragment instance instead of creating a new one.
		/// </summary>
		protected CarouselScreenFragment (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='io.intercom.android.sdk.carousel']/class[@name='CarouselScreenFragment']/constructor[@name='CarouselScreenFragment' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe CarouselScreenFragment () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "()V";

			// A handle is already set when this object is being created from the Java side, so
			// returning here avoids building a second Java fragment.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// Passing GetType() lets a managed subclass get an instance of its own Java class
			// rather than the base fragment class.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
			// Takes ownership of the returned local reference, making it the handle this wrapper
			// keeps.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}
	}
}
