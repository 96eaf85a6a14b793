/*
 * Holds one process-wide registry that pairs each remote resource name, such as "crm.company",
 * with a local model type and its sync settings. The private constructor fills the list once, in a
 * fixed order that GetModels yields unchanged. The lookup methods scan it linearly and return the
 * first match or null. SynchronizingModelsCount reports how many entries take part in the initial
 * sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixnovik.Databases.Models;
using Ixnovik.Sync.Models;

namespace Ixnovik.Sync
{
    public class RemoteModelSet
    {
        /// <summary>
        /// Created on first use of the type; the private constructor makes this the only instance.
        /// </summary>
        public static readonly RemoteModelSet Instance = new RemoteModelSet();

        /// <summary>
        /// Registration order matters: it is the enumeration order, and a lookup returns the
        /// earliest entry when two match.
        /// </summary>
        List<IRemoteModel> remoteModels;

        RemoteModelSet()
        {
            remoteModels = new List<IRemoteModel>();

            this.LoadRemoteModels();
        }

        /// <summary>
        /// Plain RemoteModel&lt;T&gt; entries take a name and default settings, and the named
        /// subclasses carry per-model behaviour. Initializers adjust three settings:
        /// SkipInitialSync removes an entry from SynchronizingModelsCount, ExpectsPublishResponse
        /// can be turned off, and PublishDirection.Upstream, also passed as a second constructor
        /// argument, sets the upstream direction.
        /// </summary>
        void LoadRemoteModels()
        {
            remoteModels.Add(new RemoteModel<Account>("common.account"));
            remoteModels.Add(new AccountWorkingDayRemoteModel("common.accountworkingday"));
            remoteModels.Add(new RemoteModel<AccountHoliday>("common.accountholiday"));
            remoteModels.Add(new RemoteModel<User>("common.userprofile"));
            remoteModels.Add(new RemoteModel<Company>("crm.company"));
            remoteModels.Add(new CompanyPermissionRemoteModel("crm.companypermission"));
            remoteModels.Add(new AddressRemoteModel("crm.address"));
            remoteModels.Add(new RemoteModel<Location>("geolocation.location"));
            remoteModels.Add(new RemoteModel<Contact>("crm.contact"));
            remoteModels.Add(new EmailRemoteModel("crm.email"));
            remoteModels.Add(new PhoneRemoteModel("crm.phone"));
            remoteModels.Add(new RemoteModel<Opportunity>("crm.opportunity"));
            remoteModels.Add(new RemoteModel<OpportunityInvite>("crm.opportunityinvite"));
            // Entries with SkipInitialSync = true, like this one, are still registered and found
            // by every lookup; they only drop out of the initial-sync count.
            remoteModels.Add(new RemoteModel<OpportunityRevoke>("crm.opportunityrevoke") { SkipInitialSync = true, ExpectsPublishResponse = false });
            remoteModels.Add(new RemoteModel<Proposal>("crm.proposal"));
            remoteModels.Add(new RemoteModel<ProposalAppraisal>("crm.proposalappraisal"));
            remoteModels.Add(new AppointmentRemoteModel("calendr.appointment"));
            remoteModels.Add(new VisitRemoteModel("calendr.visit"));
            remoteModels.Add(new SchedulingRemoteModel("calendr.scheduling"));
            remoteModels.Add(new RemoteModel<PhoneCall>("calendr.phonecall", PublishDirection.Upstream));
            remoteModels.Add(new RemoteModel<SendEmail>("calendr.sendemail", PublishDirection.Upstream));
            remoteModels.Add(new AppointmentFormDataRemoteModel("calendr.appointmentformdata"));
            remoteModels.Add(new RemoteModel<ExtraInfoMetadata>("common.extrainfometadata"));
            remoteModels.Add(new RemoteModel<ProposalExtraInfo>("crm.proposalextrainfo"));
            remoteModels.Add(new RemoteModel<Suggestion>("suggestions.suggestion"));
            remoteModels.Add(new TagRemoteModel("tagging.tag"));
            remoteModels.Add(new TagAttributionRemoteModel("tagging.tagattribution"));
            remoteModels.Add(new NoteRemoteModel("notes.note") { SkipInitialSync = true, ExpectsPublishResponse = false });
            remoteModels.Add(new KeepAliveInfoRemoteModel("sales_fencing.keepaliveinfo") { SkipInitialSync = true, ExpectsPublishResponse = false });
            remoteModels.Add(new RemoteModel<UserBreakInfo>("sales_fencing.userbreakinfo", PublishDirection.Upstream));
            remoteModels.Add(new RemoteModel<UserInOfficeEvent>("sales_fencing.userinofficeevent") { SkipInitialSync = true, PublishDirection = PublishDirection.Upstream,
                ExpectsPublishResponse = false });
            remoteModels.Add(new RemoteModel<GoalAttributionStats>("goals.goalattributionstats") { SkipInitialSync = true });
            remoteModels.Add(new AchievementRemoteModel("gamification.achievement"));
            remoteModels.Add(new RemoteModel<UnlockedAchievement>("gamification.unlockedachievement", PublishDirection.Upstream));
            remoteModels.Add(new RemoteModel<UserStats>("sales_fencing.userstats"));
            remoteModels.Add(new RemoteModel<StatsChampions>("sales_fencing.statschampions"));
            remoteModels.Add(new DeviceRemoteModel("mobile.device") { SkipInitialSync = true });
            // These two are built without a name argument, so what RemoteModelName returns for
            // them is up to their own classes.
            remoteModels.Add(new AppointmentConfirmationEmailRemoteModel());
            remoteModels.Add(new ArbitraryMessageRemoteModel());
            remoteModels.Add(new CustomFormRemoteModel("customforms.customform") { ExpectsPublishResponse = false });
            remoteModels.Add(new CustomFormDataRemoteModel("customforms.customformdata"));
            remoteModels.Add(new CustomFormDataMediaRemoteModel("customforms.customformdatamedia") { SkipInitialSync = true });
            remoteModels.Add(new RemoteModel<CompanyContext>("crm.companycontext"));
        }

        /// <summary>
        /// Returns the backing list itself, not a copy.
        /// </summary>
        public IEnumerable<IRemoteModel> GetModels()
        {
            return remoteModels;
        }

        public IRemoteModel GetByRemoteModelName(string resourceName) => remoteModels.FirstOrDefault(x => x.RemoteModelName == resourceName);

        public IRemoteModel Get<T>() => GetByLocalModelType(typeof(T));

        /// <summary>
        /// Types are compared for exact equality, so a subclass of a registered model does not
        /// match.
        /// </summary>
        public IRemoteModel GetByLocalModelType(Type elementType) => remoteModels.FirstOrDefault(x => x.LocalModel == elementType);

        /// <summary>
        /// Type.Name has no namespace, so two registered types with the same short name resolve to
        /// whichever was added first.
        /// </summary>
        public IRemoteModel GetByLocalModelTypeName(string typeName) => remoteModels.FirstOrDefault(x => x.LocalModel.Name == typeName);

        /// <summary>
        /// Computed on every call. Seven entries opt out here, so if no subclass changes the flag,
        /// the 43 entries give 36.
        /// </summary>
        public int SynchronizingModelsCount() => remoteModels.Count(x => x.SkipInitialSync == false);
    }
}
