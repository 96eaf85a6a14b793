/*
 * Base for validation messages: the field name is fixed at construction and subclasses set the
 * message text.
 */
namespace CustomForms.Core.Validations.Messages
{
    public abstract class BaseMessage
    {
        public readonly string FieldName;
        public string Message { get; protected set; }


        public BaseMessage(string fieldName)
        {
            FieldName = fieldName;
        }

    }
}
