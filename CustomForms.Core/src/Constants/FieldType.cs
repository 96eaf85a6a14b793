/*
 * Lists the string values a field definition's type may carry, from plain inputs such as text,
 * numbers, dates and choices to composite kinds such as modals and repeat groups. Only constants
 * are declared and the class is abstract, so types are compared as plain strings.
 */
namespace CustomForms.Core.Constants
{
    public abstract class FieldType
    {
        public const string TEXT = "text";
        public const string INTEGER = "integer";
        public const string NUMERIC = "numeric";
        public const string BOOLEAN = "boolean";
        public const string CHECKBOX = "checkbox";
        public const string DROPDOWN = "dropdown";
        public const string TIMER = "timer";
        public const string MESSAGE = "message";
        /// <summary>
        /// Multi-word type strings use hyphens, except TEXT_AREA, whose value is one word.
        /// </summary>
        public const string SINGLE_CHOICE = "single-choice";
        public const string MULTIPLE_CHOICE = "multiple-choice";
        public const string OPPORTUNITY_LIST = "opportunity-list";
        public const string CONTACT_LIST = "contact-list";
        public const string RATING = "rating";
        public const string DATE = "date";
        public const string TIME = "time";
        public const string DATETIME = "datetime";
        public const string BUTTON = "button";
        public const string PHOTO = "photo";
        public const string SIGNATURE = "signature";
        public const string MODAL = "modal";
        public const string REPEAT_GROUP = "repeat-group";
        public const string TEXT_AREA = "textarea";
    }
}
