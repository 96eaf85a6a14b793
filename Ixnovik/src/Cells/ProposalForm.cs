/*
 * Editable form over a proposal. Each property writes through to the wrapped Proposal and raises
 * its own change, so two-way bindings refresh. Model.Validate checks the attribute declared here.
 */
using Ixnovik.Databases.Models;
using Ixnovik.Pages;
using Xamarin.Forms;
using Ixnovik.Validations.Attributes;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Ixnovik.Extensions;
using Microsoft.AppCenter.Crashes;
using Ixnovik.Validations;
using Ixnovik.Helpers;

namespace Ixnovik.Cells
{
    public class ProposalForm : Model<Databases.Models.Proposal>
    {

        public ProposalAppraisal CurrentAppraisal
        {
            get => Item.CurrentAppraisal;
            set {
                Item.CurrentAppraisal = value;

                OnPropertyChanged(nameof(CurrentAppraisal));
            }
        }

        public DateTime ExpiresOn
        {
            get => Item.ExpiresOn;
            set
            {
                Item.ExpiresOn = value;
                OnPropertyChanged(nameof(ExpiresOn));
            }
        }

        /// <summary>
        /// The form's reference is stored in Item.ExternalAppCode, but the change raised is
        /// ProposalReference, the name bound on this cell. Required is the only validation
        /// attribute in this class.
        /// </summary>
        [Required("ProposalReference")]
        public string ProposalReference
        {
            get => Item.ExternalAppCode;
            set
            {
                Item.ExternalAppCode = value;
                OnPropertyChanged(nameof(ProposalReference));
            }
        }

        public decimal Value
        {
            get => Item.Value;
            set
            {
                Item.Value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Adds no setup; validation uses the FormValidator that the base constructor builds for
        /// ProposalForm.
        /// </summary>
        public ProposalForm(Databases.Models.Proposal proposal ) : base(proposal) { }
    }
}
