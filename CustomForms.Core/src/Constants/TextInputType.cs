/*
 * Enumerates the kinds of text input a field can request.
 */
namespace CustomForms.Core.Constants
{
    public enum TextInputType
    {
        Text,
        Multiline,
        Integer,
        Numeric,
        Password,
        Email
    }
}
