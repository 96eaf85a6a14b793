/*
 * Registers the model receive handlers with Xamarin.Forms MessagingCenter for ModelReceivedMessage
 * sent by ModelSaveHandler, each one keyed by the handler's TypeName. As in the command handler
 * setup, one lazy instance uses a lock and a flag, so only the first MakeSubscriptions call
 * registers anything.
 */
using System;
using Ixnovik.Sync.MessageHandlers;

namespace Ixnovik.Sync.ModelReceiveHandlers
{
	internal class ModelReceiveHandlersSetup
    {
        private bool Subscribed;
        private object _lock = new object();

        private ModelReceiveHandlersSetup()
        {
        }

        internal static Lazy<ModelReceiveHandlersSetup> Instance = new Lazy<ModelReceiveHandlersSetup>(() =>
        {
            return new ModelReceiveHandlersSetup();
        });

        internal void MakeSubscriptions()
        {
            lock (_lock)
            {
                if (!Subscribed)
                {
                    Subscribe(AccountHandler.Instance.Value);
                    Subscribe(AppointmentFormDataHandler.Instance.Value);
                    Subscribe(AppointmentHandler.Instance.Value);
                    Subscribe(CustomFormDataMediaHandler.Instance.Value);
                    Subscribe(DeviceHandler.Instance.Value);
                    Subscribe(OpportunityInviteHandler.Instance.Value);
                    Subscribe(UserHandler.Instance.Value);

                    Subscribed = true;
                }
            }
        }

        private void Subscribe(IModelHandler handler)
        {
            // The async lambda becomes a void-returning callback, so the sender's send returns at
            // the first incomplete await and does not wait for Handle to finish.
            Xamarin.Forms.MessagingCenter.Subscribe(handler, handler.TypeName, async (ModelSaveHandler sender, Messages.ModelReceivedMessage message) =>
            {
                await handler.Handle(sender, message);
            });
        }
    }
}
