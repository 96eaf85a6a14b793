/*
 * Fixed colours shared by the views, each parsed from its hex string once, when the class is first
 * used. Only appointment states and two single uses are defined here.
 */
using Xamarin.Forms;

namespace Ixnovik.Constants
{
    public static class Colors
    {
        public static readonly Color IxnovikColor = Color.FromHex("#1565C0");

        /// <summary>
        /// Appointment states; the misspelt names are the ones the callers use.
        /// </summary>
        public static readonly Color AppointmentInTime = Color.FromHex("#2E7D32");
        public static readonly Color AppointmentLate = Color.FromHex("#C62828");
        /// <summary>
        /// Same hex as IxnovikColor and SuggestionItemBackground, but a separate field, so changing
        /// one leaves the others as they are.
        /// </summary>
        public static readonly Color AppointmenFuture = Color.FromHex("#1565C0");
        public static readonly Color AppointmentInProgress = Color.FromHex("#F9A825");
        public static readonly Color AppointmenSyncing = Color.FromHex("#757575");

        public static readonly Color SuggestionItemBackground = Color.FromHex("#1565C0");
    }
}
