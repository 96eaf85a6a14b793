/*
 * Content type names in "app.model" form, one for each kind of record.
 */
namespace Ixnovik.Constants
{
    public static class ContentType
    {
        public const string APPOINTMENT = "calendr.appointment";
        public const string ADDRESS = "crm.address";
        public const string COMPANY = "crm.company";
        public const string CONTACT = "crm.contact";
        public const string OPPORTUNITY = "crm.opportunity";
        public const string NOTE = "notes.note";
        public const string USER = "common.userprofile";
    }
}
