/*
 * Names the string keys read from a single field's definition, such as its type, label, initial
 * value and the required, read-only, enabled and visible flags; it holds only constants and is
 * never instantiated.
 */
namespace CustomForms.Core.Constants
{
    public abstract class FieldKeys
    {
        public const string INITIAL_VALUE = "initial";

        public const string IS_ENABLED = "is_enabled";

        public const string IS_MULTIPLE_CHOICE = "is_multiple_choice";

        public const string IS_VISIBLE = "is_visible";

        public const string LABEL = "label";

        public const string NAME = "name";

        public const string PLACEHOLDER = "placeholder";

        public const string READONLY = "readonly";

        public const string REQUIRED = "required";

        public const string TYPE = "type";

        public const string VALUE = "value";
    }
}
