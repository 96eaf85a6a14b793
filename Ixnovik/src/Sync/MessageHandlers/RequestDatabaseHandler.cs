/*
 * Sends the local database file to the server on request: it reads the file through Db and uploads
 * it with the HTTP Database client, away from the thread that delivered the command.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.HTTP;
using Ixnovik.Helpers;
using Ixnovik.Messages;
using Microsoft.AppCenter.Analytics;

namespace Ixnovik.Sync.MessageHandlers
{
    public class RequestDatabaseHandler : IMessageHandler
    {
        internal static Lazy<RequestDatabaseHandler> Instance = new Lazy<RequestDatabaseHandler>(() => new RequestDatabaseHandler());

        private RequestDatabaseHandler() { }

        public string MessageType => "REQUEST_DATABASE";

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            // StartNew with an async lambda returns a nested task that is discarded, so Handle
            // returns at once and failures surface only through the catch below.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var client = new Database();
                    var fileStream = await Db.GetFile();
                    await client.Upload(fileStream);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("RequestDatabaseHandler.Handle [ERROR] Error sending file: " + ex);
                    ExceptionTracker.Track(ex);
                }
            });
        }
    }
}
