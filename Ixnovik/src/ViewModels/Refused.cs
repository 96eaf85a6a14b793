/*
 * Lists refused AppointmentFormData entries as cells, each loading its own data before display.
 * Selecting one reopens its appointment's custom form with the stored answers as context.
 * Submitting that form writes the new result data back into the context and returns to the refused
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.Events;

namespace Ixnovik.ViewModels
{
    /// <summary>
    /// The user's visit reports that were refused; choosing one opens its report again, with its
    /// answers, for correction, and sending it marks it reviewed.
    /// </summary>
    public class Refused : BaseList
    {
        public Refused(OnItemSelected onItemSelected = null) : base(onItemSelected)
        {
        }

        protected override async Task<IEnumerable> GetQuery()
        {
            var cells = new List<Cells.Refused>();
            // The entries are loaded one at a time, each cell awaited before the next.
            foreach (var data in await AppointmentFormData.GetRefused())
            {
                var cell = new Cells.Refused(data);
                await cell.LoadData();
                cells.Add(cell);
            }
            return cells;
        }

        protected override async Task DoItemSelected(object sender, ItemSelectedArgs args)
        {
            // Any other selected item is ignored.
            if (!(args.ItemSelected is Cells.Refused cell))
            {
                return;
            }

            var helper = new Helpers.CustomForm(cell.Item.Appointment)
            {
                AppointmentFormData = cell.Item,
                Context = cell.Item.FormData?.Data
            };
            // When the form cannot be shown, no handler is attached and no navigation happens.
            if (!await helper.ShowCustomForm())
            {
                return;
            }

            // The handler is attached before navigation and runs on each submission of this form.
            helper.CurrentForm.OnReportSubmission += async (s, e) =>
            {
                await helper.UpdateContextData(helper.CurrentForm.GetResultData());
                await NavigateBackFromCustomForm(new Pages.Refused());
            };
            NavigateToCustomForm(helper);
        }
    }
}
