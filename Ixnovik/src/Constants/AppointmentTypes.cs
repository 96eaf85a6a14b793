/*
 * Letter codes for the kinds of appointment. Letters are only unique within this class; "P" also
 * means something else in the status classes.
 */
using System.ComponentModel;

namespace Ixnovik.Constants
{
    public static class AppointmentTypes
    {
        [Description("Building")]
        public const string BUILDING = "B";

        [Description("Store")]
        public const string STORE = "S";

        [Description("Space Planning")]
        public const string SPACE_PLANNING = "P";

        [Description("Evaluation")]
        public const string EVALUATION = "E";

        [Description("Sample Inspection")]
        public const string SAMPLE_INSPECTION = "I";
    }
}
