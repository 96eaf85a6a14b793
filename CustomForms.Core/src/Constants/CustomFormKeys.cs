/*
 * Holds the string keys that name the sections of a form definition, such as pages, workflow,
 * groups, fields and validations, plus a few special markers. The class is abstract and has only
 * constant members, so it is referenced by name and never instantiated.
 */
namespace CustomForms.Core.Constants
{
    public abstract class CustomFormKeys
    {
        public const string FORM_DEFINITION = "formDefinition";

        public const string FORM_NAME = "formName";

        public const string FORM_IDENTIFICATION = "formIdentification";

        public const string PAGES = "pages";

        public const string WORKFLOW = "workflow";

        public const string CONTEXT = "context";

        public const string TEMPORARY = "temporary";

        public const string MODALS = "modals";

        public const string GROUPS = "groups";

        public const string FIELDS = "fields";

        public const string VALIDATIONS = "validations";

        public const string REQUIRED_FIELDS = "required_fields";

        public const string PAGE_TITLE = "title";

        /// <summary>
        /// Unlike most keys, this value and LAST_PAGE begin with a '#', while END_WORKFLOW does
        /// not.
        /// </summary>
        public const string START_WORKFLOW = "#start";

        public const string END_WORKFLOW = "end";

        public const string LAST_PAGE = "#last_page";

		public const string EMBEDDED_DATA = "embedded_data";

        public const string MEDIA = "media";

		public const string APP_TRIGGERS = "app_triggers";

		public const string ON_COMPLETE_TRIGGER = "on_complete";
    }
}
