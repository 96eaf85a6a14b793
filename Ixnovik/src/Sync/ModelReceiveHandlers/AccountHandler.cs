/*
 * Reacts to a synced Account only when it is the signed-in account. If that account was deleted,
 * local data is reset; any other change reloads the app configuration.
 */
using Ixnovik.Databases.Models;
using Ixnovik.Sync.MessageHandlers;
using Ixnovik.Sync.Messages;
using System;
using System.Threading.Tasks;

namespace Ixnovik.Sync.ModelReceiveHandlers
{
    class AccountHandler : IModelHandler
    {
        internal static Lazy<AccountHandler> Instance =
            new Lazy<AccountHandler>(() => { return new AccountHandler(); });

        private AccountHandler() { }

        public string TypeName => typeof(Account).FullName;

        public async Task Handle(ModelSaveHandler sender, ModelReceivedMessage message)
        {
            var account = message.Model as Account;
            // The match is on the global id, so accounts other than AppConfig.GlobalAccountId pass
            // through untouched.
            if (account.GlobalId == AppConfig.GlobalAccountId)
            {
                if (account.WasDeleted)
                {
                    App.ResetData(true);
                }
                else
                {
                    AppConfig.GetData();
                }
            }
        }
    }
}
