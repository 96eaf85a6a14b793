using System.ComponentModel;

namespace Ixnovik.Constants
{
    /// <summary>
    /// Single-letter status codes; PENDING in the form status enum uses "P" too, so compare only
    /// within one set.
    /// </summary>
    public static class AppointmentStatus
    {
        [Description("Todo")]
        public const string TODO = "T";

        [Description("In Progress")]
        public const string IN_PROGRESS = "P";

        [Description("Rating Pending")]
        public const string RATING_PENDING = "R";

        [Description("Done")]
        public const string DONE = "D";

        [Description("Canceled")]
        public const string CANCELED = "C";
    }
}
