/*
 * Registers a fixed set of command handlers with Xamarin.Forms MessagingCenter so that
 * CommandReceivedMessage sent by MqttSyncClient reaches them, each one keyed by the handler's
 * MessageType. One lazily created instance guards the registration with a lock and a flag, so a
 * second or later call to MakeSubscriptions registers nothing more.
 */
using System;

namespace Ixnovik.Sync.MessageHandlers
{
    internal class MessageHandlersSetup
    {
        private bool Subscribed;
        private object _lock = new object();

        private MessageHandlersSetup()
        {
        }

        internal static Lazy<MessageHandlersSetup> Instance = new Lazy<MessageHandlersSetup>(() =>
        {
            return new MessageHandlersSetup();
        });

        internal void MakeSubscriptions()
        {
            // The lock makes concurrent first calls wait, so only one of them performs the
            // subscriptions.
            lock (_lock)
            {
                if (!Subscribed)
                {
                    Subscribe(ModelSaveHandler.Instance.Value);
                    Subscribe(SaveErrorHandler.Instance.Value);
                    Subscribe(ModelResyncHandler.Instance.Value);
                    Subscribe(CoupleDualPrimaryKeyHandler.Instance.Value);
                    Subscribe(OutgoingMessageEditHandler.Instance.Value);
                    Subscribe(ChangeAccountSettingsHandler.Instance.Value);
                    Subscribe(RemoteConfigHandler.Instance.Value);
                    Subscribe(ReloadDatabaseHandler.Instance.Value);
                    Subscribe(VersionCheckHandler.Instance.Value);
                    Subscribe(RequestDatabaseHandler.Instance.Value);
                    Subscribe(ResetAppDataHandler.Instance.Value);
                    Subscribe(BlockDeviceHandler.Instance.Value);
                    Subscribe(RequestDeviceInfoHandler.Instance.Value);
                    Subscribe(DeviceRegisteredHandler.Instance.Value);

                    // This is set only after every Subscribe returns; if one throws, the flag
                    // stays false and a later call starts again from the first handler.
                    Subscribed = true;
                }
            }
        }

        private void Subscribe(IMessageHandler handler)
        {
            Xamarin.Forms.MessagingCenter.Subscribe<MqttSyncClient, CommandReceivedMessage>(handler, handler.MessageType, handler.Handle);
        }
    }
}
