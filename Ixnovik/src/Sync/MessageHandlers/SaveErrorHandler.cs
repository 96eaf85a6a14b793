/*
 * Only logs a server-reported error: the command's error field and the raw message text go to the
 * console, with no tracking and no change of state; a missing error field prints as empty.
 */
using System;
using Ixnovik.Exceptions;
using Ixnovik.Messages;
using Microsoft.AppCenter.Analytics;

namespace Ixnovik.Sync.MessageHandlers
{
    public class SaveErrorHandler : IMessageHandler
    {
        internal static Lazy<SaveErrorHandler> Instance = new Lazy<SaveErrorHandler>(() => new SaveErrorHandler());

        private SaveErrorHandler() { }

        public string MessageType => "SAVE_ERROR";

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            Console.WriteLine("Error reported by server: {0}\n{1}", message.Data.Value<string>("error"), message.RawMessage);
        }
    }
}
