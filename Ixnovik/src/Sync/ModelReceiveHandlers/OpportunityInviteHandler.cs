/*
 * Loads a received OpportunityInvite together with its children. It then checks that the invite is
 * addressed to the current user, is open and is accepted, returning at the first check that fails.
 */
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Sync.MessageHandlers;
using Ixnovik.Sync.Messages;
using System;
using System.Threading.Tasks;

namespace Ixnovik.Sync.ModelReceiveHandlers
{
    class OpportunityInviteHandler : IModelHandler
    {
        internal static Lazy<OpportunityInviteHandler> Instance =
            new Lazy<OpportunityInviteHandler>(() => { return new OpportunityInviteHandler(); });

        private OpportunityInviteHandler() { }

        public string TypeName => typeof(OpportunityInvite).FullName;

        public async Task Handle(ModelSaveHandler sender, ModelReceivedMessage message)
        {
            var locationInvite = message.Model as OpportunityInvite;
            var currentUserId = AppConfig.GlobalUserId;
            // .Result blocks the calling thread until the load completes, and a failure surfaces
            // wrapped in an AggregateException.
            var invite = Db.GetWithChildren<OpportunityInvite>(locationInvite).Result;

            // InvitesId is compared with AppConfig.GlobalUserId, which is a global id rather than
            // a local one.
            var isRegisteredUserInvite = invite.InvitesId == currentUserId;
            if (!isRegisteredUserInvite) return;
            
            var isClosed = invite.Status != OpportunityInviteStatus.OPEN;
            if (isClosed) return;
            
            var isAccpeted = invite.Status == OpportunityInviteStatus.ACCEPTED;
            if (!isAccpeted) return;
        }
    }
}
