/*
 * Handles received Appointment models. Handle casts the model and returns early unless its Status
 * is "T".
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.Sync.MessageHandlers;
using Ixnovik.Sync.Messages;

namespace Ixnovik.Sync.ModelReceiveHandlers
{
    class AppointmentHandler : IModelHandler
    {
        internal static Lazy<AppointmentHandler> Instance =
            new Lazy<AppointmentHandler>(() => { return new AppointmentHandler(); });

        private AppointmentHandler() { }

        public string TypeName => typeof(Appointment).FullName;

        public async Task Handle(ModelSaveHandler sender, ModelReceivedMessage message)
        {
            var appointment = message.Model as Appointment;

            // Status is compared as an exact string, so "t" or a padded value does not match "T".
            bool init = appointment.Status == "T";
            if (!init) return;
        }
    }
}
