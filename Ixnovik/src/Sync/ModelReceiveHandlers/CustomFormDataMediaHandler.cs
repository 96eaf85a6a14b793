/*
 * Calls Delete on every CustomFormDataMedia model that arrives through sync.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Sync.MessageHandlers;
using Ixnovik.Sync.Messages;

namespace Ixnovik.Sync.ModelReceiveHandlers
{
    class CustomFormDataMediaHandler : IModelHandler
    {
        internal static Lazy<CustomFormDataMediaHandler> Instance =
            new Lazy<CustomFormDataMediaHandler>(() => { return new CustomFormDataMediaHandler(); });

        private CustomFormDataMediaHandler() { }

        public string TypeName => typeof(CustomFormDataMedia).FullName;

        public async Task Handle(ModelSaveHandler sender, ModelReceivedMessage message)
        {
            var media = message.Model as CustomFormDataMedia;
            // No field of the model is checked first, so the delete runs for every received
            // message of this type, whether or not the record is marked deleted.
            await media.Delete();
        }
    }
}
