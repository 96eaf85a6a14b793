/*
 * Copies a synced User into the app config when it is the signed-in user. When the user arrives
 * without a pin code or a full name, it reports a UserDataEmptyException with the raw payload
 * fields attached.
 */
using Ixnovik.Databases.Models;
using Ixnovik.Exceptions;
using Ixnovik.Helpers;
using Ixnovik.Sync.MessageHandlers;
using Ixnovik.Sync.Messages;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixnovik.Sync.ModelReceiveHandlers
{
    class UserHandler : IModelHandler
    {
        internal static Lazy<UserHandler> Instance =
            new Lazy<UserHandler>(() => { return new UserHandler(); });

        private UserHandler() { }

        public string TypeName => typeof(User).FullName;

        public async Task Handle(ModelSaveHandler sender, ModelReceivedMessage message)
        {
            var user = message.Model as User;
            if (user.GlobalId == AppConfig.GlobalUserId)
            {
                AppConfig.UpdateUserInfo(user);
            }

            // The diagnostic block has its own try, so a malformed payload is tracked instead of
            // failing the handler after the config has been updated.
            try
            {
                if (string.IsNullOrEmpty(user.PinCode) || string.IsNullOrEmpty(user.FullName))
                {
                    var fields = new Dictionary<string, string>();

                    // Each child of "fields" is cast to JProperty, so "fields" must be a JSON
                    // object. A payload that already contains a "ModelPinCode" or "ModelFullName"
                    // key makes the later Add throw, and the catch below tracks that error.
                    foreach (JToken token in message.RawMessage.Data["fields"])
                    {
                        JProperty property = (JProperty)token;
                        fields.Add(property.Name, property.Value.ToString());
                    }

                    fields.Add("ModelPinCode", string.IsNullOrEmpty(user.PinCode) ? user.PinCode : "***");
                    fields.Add("ModelFullName", user.FullName);

                    ExceptionTracker.Track(new UserDataEmptyException(), fields);
                }
            }
            catch (Exception error)
            {
                ExceptionTracker.Track(error);
            }
        }
    }
}
