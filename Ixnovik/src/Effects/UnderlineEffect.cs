/*
 * Xamarin.Forms routing effect that resolves to the platform effect registered under its ID.
 */
using Xamarin.Forms;

namespace Ixnovik.Effects
{
	public class UnderlineEffect : RoutingEffect
	{
		public UnderlineEffect() : base("Ixnovik.Effects.UnderlineEffect") { }
	}
}
