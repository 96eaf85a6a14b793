using System;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Sync.MessageHandlers;
using Ixnovik.Sync.Messages;

namespace Ixnovik.Sync.ModelReceiveHandlers
{
    /// <summary>
    /// Once a saved link has both form data and appointment ids, the linked form data row is
    /// removed locally.
    /// </summary>
    class AppointmentFormDataHandler : IModelHandler
    {
        internal static Lazy<AppointmentFormDataHandler> Instance =
            new Lazy<AppointmentFormDataHandler>(() => { return new AppointmentFormDataHandler(); });

        private AppointmentFormDataHandler() { }

        public string TypeName => typeof(AppointmentFormData).FullName;

        public async Task Handle(ModelSaveHandler sender, ModelReceivedMessage message)
        {
            var appointmentFormData = message.Model as AppointmentFormData;
            // Without both global ids the link is not paired with the server yet, so nothing is
            // deleted.
            if (!appointmentFormData.GlobalFormDataId.HasValue)
            {
                return;
            }

            if (!appointmentFormData.GlobalAppointmentId.HasValue)
            {
                return;
            }

            // The echo carries only the global keys: the local FormDataId is found from them before
            // the child is loaded. A second copy of the echo finds the form data already deleted.
            await DualKeyMatcher.PairForeignKeys(appointmentFormData);
            await Db.GetChild<AppointmentFormData>(appointmentFormData, "FormData");
            if (appointmentFormData.FormData != null) await appointmentFormData.FormData.Delete();
        }
    }
}
