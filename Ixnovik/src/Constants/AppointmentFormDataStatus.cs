/*
 * Letter codes for the review state of an appointment's form data, each with a readable label in
 * its Description.
 */
using System.ComponentModel;

namespace Ixnovik.Constants
{
    public static class AppointmentFormDataStatus
    {
        [Description("Pending")]
        public const string PENDING = "P";

        [Description("Approved")]
        public const string APPROVED = "A";

        [Description("Refused")]
        public const string REFUSED = "R";

        [Description("Reviewed")]
        public const string REVIEWED = "V";
    }
}
