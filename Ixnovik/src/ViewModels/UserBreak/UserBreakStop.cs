/*
 * Ends a given break early. Save flags it as interrupted, stores the typed explanation and moves
 * its end to now, then saves it and closes the page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Databases.Models;
using Xamarin.Forms;

namespace Ixnovik.ViewModels.UserBreak
{
    /// <summary>
    /// Ends the current break before its time, with an explanation.
    /// </summary>
    public class UserBreakStop : Base
    {
        private string explanation;

        public UserBreakInfo Item { get; private set; }

        public string Explanation
        {
            get => explanation;
            set { explanation = value; OnPropertyChanged(nameof(Explanation)); }
        }

        public ICommand Save { get; private set; }

        public UserBreakStop(UserBreakInfo breakInfo)
        {
            Item = breakInfo;
            Save = new Command(async () => await DoSave());
        }

        private async Task DoSave()
        {
            Item.Interrupted = true;
            // The explanation may be null or blank, because nothing here checks it.
            Item.Explanation = Explanation;
            // Local time, replacing the planned end.
            Item.EndTime = DateTime.Now;
            await Item.Save();
            await PopNavigation();
        }
    }
}
