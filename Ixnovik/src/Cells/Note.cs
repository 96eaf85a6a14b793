/*
 * Cell for a note that shows how long ago it was modified and who wrote it.
 */
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Localization;
using Humanizer;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.ComponentModel;
using Ixnovik.Validations.Attributes;

namespace Ixnovik.Cells
{
    public class Note : Model<Databases.Models.Note>
    {
        public string Description { 
            get
            {
                // Recomputed on every read from the current clock. A humanized span such as "2
                // hours" is formatted together with the author's name, which stays null until
                // LoadData fills Author.
                var diff = DateTime.Now - Item.ModificationTimestamp;
                var humanized = diff.Humanize();

                return string.Format(AppResources.NoteDescription, humanized, Item.Author?.FullName);
            }
        }


        public Note() : base(new Databases.Models.Note())
        {
           
        }

        public Note(Databases.Models.Note item) : base(item)
        {
            LoadData();
        }

        /// <summary>
        /// Started without awaiting from the constructor. Raising Description afterwards lets
        /// bindings pick up the loaded author.
        /// </summary>
        private async void LoadData()
        {
            await Db.GetChild<Databases.Models.Note>(Item, nameof(Item.Author));
            OnPropertyChanged(nameof(Description));
        }
    }
}
