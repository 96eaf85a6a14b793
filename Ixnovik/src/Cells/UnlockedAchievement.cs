/*
 * Cell for an unlocked achievement. Its display properties are plain auto-properties filled by the
 * caller, not read from Item, and they raise no change notifications.
 */
using Ixnovik.Databases.Models;
using System;
using Xamarin.Forms;

namespace Ixnovik.Cells
{
    public class UnlockedAchievement : Model<Databases.Models.UnlockedAchievement>
    {
        public string Badge { get; set; }

        /// <summary>
        /// Loads an embedded resource from this class's assembly; Badge "gold" gives
        /// "Ixnovik.Resources.achievements_icons.gold.png".
        /// </summary>
        public ImageSource BadgePictureSource => ImageSource.FromResource("Ixnovik.Resources.achievements_icons." + Badge + ".png", typeof(UnlockedAchievement));

        public string Message { get; set; }

        public int Points { get; set; }

        public string Title { get; set; }

        public DateTime UnlockTimestamp { get; set; }

        /// <summary>
        /// Message "Well done" with Points 50 gives "Well done (50 pts)".
        /// </summary>
        public string MessageAndPoints => $"{Message} ({Points} pts)";
        public UnlockedAchievement() : base(new Databases.Models.UnlockedAchievement())
        {

        }

        public UnlockedAchievement(Databases.Models.UnlockedAchievement unlockedAchievement)
            : base(unlockedAchievement) { }
    }
}
