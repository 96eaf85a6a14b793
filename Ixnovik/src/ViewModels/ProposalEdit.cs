namespace Ixnovik.ViewModels
{
    /// <summary>
    /// The proposal form on an existing proposal.
    /// </summary>
    public class ProposalEdit : ProposalAdd
    {
        public ProposalEdit(Databases.Models.Proposal proposal) : base(proposal)
        {
            Title = proposal.ExternalAppCode;
        }
    }
}
