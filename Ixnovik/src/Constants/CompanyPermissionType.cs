/*
 * Letter codes for how a company permission was given, each with a readable label.
 */
using System.ComponentModel;

namespace Ixnovik.Constants
{
    public static class CompanyPermissionType
    {
        [Description("Manual")]
        public const string Manual = "M";

        [Description("Creation")]
        public const string Creation = "C";

        [Description("Portfolio")]
        public const string Portfolio = "P";
    }
}
