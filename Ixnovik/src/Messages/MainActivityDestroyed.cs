/*
 * Marker message type whose Message constant is the key string. Instance lazily creates the only
 * object the private constructor permits.
 */
namespace Ixnovik.Messages
{
	using System;

	public class MainActivityDestroyed
	{
		public const string Message = "Ixnovik.Messages.MainActivityDestroyed";

		private MainActivityDestroyed() { }

		public static Lazy<MainActivityDestroyed> Instance = new Lazy<MainActivityDestroyed>(() => new MainActivityDestroyed());
	}
}
