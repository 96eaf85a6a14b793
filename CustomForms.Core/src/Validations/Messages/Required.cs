/*
 * A validation message whose text is fixed in its constructor.
 */
namespace CustomForms.Core.Validations.Messages
{
    public class Required : BaseMessage
    {
        public Required(string fieldName) : base(fieldName)
        {
            Message = "Campo obrigatório";
        }
    }
}
