/*
 * Holds the string keys and marker values used to address parts of a custom form definition, one
 * const per name.
 */
namespace Ixnovik.Constants
{
    public class CustomForm
    {
        public const string FORM_DEFINITION = "formDefinition";
        public const string FORM_ID = "formId";
        public const string FORM_IDENTIFICATION = "formIdentification";
        public const string PAGES = "pages";
        public const string WORKFLOW = "workflow";
        public const string CONTEXT = "context";
        public const string TEMPORARY = "temporary";
        public const string MODALS = "modals";
        public const string FIELDS = "fields";
        public const string VALIDATIONS = "validations";
        public const string REQUIRED_FIELDS = "required_fields";
        /// <summary>
        /// PAGE_TITLE's value is the plain "title", not a form of the const's name.
        /// </summary>
        public const string PAGE_TITLE = "title";
        /// <summary>
        /// START_WORKFLOW includes a leading '#' while END_WORKFLOW has none, so the two markers
        /// are not symmetric.
        /// </summary>
        public const string START_WORKFLOW = "#start";
        public const string END_WORKFLOW = "end";
        public const string MEDIA = "media";
        public const string APP_TRIGGERS = "app_triggers";
        public const string ON_COMPLETE_TRIGGER = "on_complete";
    }
}
