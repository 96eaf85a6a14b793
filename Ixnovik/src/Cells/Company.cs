/*
 * Wraps a company record for display, around either a given record or a new empty one.
 */
using Ixnovik.Databases.Models;
using Xamarin.Forms;

namespace Ixnovik.Cells
{
    public class Company : Model<Databases.Models.Company>
    {
        public Company() : base(new Databases.Models.Company())
        {
        }

        public Company(Databases.Models.Company company) : base(company)
        {
        }
    }
}
