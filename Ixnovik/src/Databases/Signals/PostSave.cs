/*
 * Wraps Xamarin.Forms MessagingCenter for save notifications. The message name is the model type's
 * full name, the sender is the database file name string, and the payload is a `Model` carrying
 * the instance and its created flag.
 */
using System;
using Ixnovik.Databases.Models;
using Xamarin.Forms;
using Ixnovik.Databases.Models.Messages;

namespace Ixnovik.Databases.Signals
{
    public static class PostSave
    {
        public static void Connect<T>(object subscriber, Action<string, Model> callback) where T : IDbModel
        {
            MessagingCenter.Subscribe(subscriber, typeof(T).FullName, callback);
        }

        public static void Disconnect<T>(object subscriber) where T : IDbModel
        {
            MessagingCenter.Unsubscribe<string, Model>(subscriber, typeof(T).FullName);
        }

        public static void Dispatch(string database, IDbModel instance, bool created)
        {
            Model signallingModel = new Model(instance, created);
            // Uses the instance's runtime type name, so a subclass instance reaches subscribers
            // connected for that subclass, not for its base type.
            MessagingCenter.Send(database, instance.GetType().FullName, signallingModel);
        }
    }
}
