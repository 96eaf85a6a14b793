/*
 * Cell for a suggestion that exposes its company's brand name for two-way binding.
 */
using Ixnovik.Databases.Models;
using System;
using System.Threading.Tasks;
using Ixnovik.Validations.Attributes;

namespace Ixnovik.Cells
{
    public class Suggestion : Model<Ixnovik.Databases.Models.Suggestion>
    {

        public string CompanyName
        {
            // Both accessors dereference Item.Company, so it must be set before a binding reads or
            // writes this property.
            get => Item.Company.BrandName;
            set {
                Item.Company.BrandName = value;
                OnPropertyChanged(nameof(CompanyName));
            }
        }

        public Suggestion() : base(new Databases.Models.Suggestion()) { }

        public Suggestion(Ixnovik.Databases.Models.Suggestion suggestion) : base(suggestion) { }

        public async Task LoadAdditionalData()
        {
            await Item.GetDetails();
        }



    }
}
