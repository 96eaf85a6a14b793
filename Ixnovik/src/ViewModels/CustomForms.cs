/*
 * Lists the stored custom forms for a BaseList, dropping any whose Name is in the exclusion list
 * given at construction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Events;

namespace Ixnovik.ViewModels
{
    /// <summary>
    /// Forms the user may pick, less those excluded by name (the account's tag rules).
    /// </summary>
    public class CustomForms : BaseList
    {
        private readonly IEnumerable<string> formsToExclude;

        public CustomForms(OnItemSelected onItemSelected = null, IEnumerable<string> formsToExclude = null) : base(onItemSelected)
        {
            // Null becomes an empty list, so GetQuery then excludes nothing.
            this.formsToExclude = formsToExclude ?? Enumerable.Empty<string>();
        }

        protected override async Task<IEnumerable> GetQuery()
        {
            var forms = await Databases.Models.CustomForm.GetAll();
            // Matching is exact and case-sensitive. For example, "visit" in the list does not
            // exclude a form named "Visit".
            return forms.Cast<Databases.Models.CustomForm>().Where(form => !formsToExclude.Contains(form.Name)).ToList();
        }
    }
}
