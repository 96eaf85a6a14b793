/*
 * An attribute that checks a field holds one e-mail address, reporting AppResources.LoginInvalid
 * otherwise.
 */
namespace Ixnovik.Validations.Attributes
{
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using Ixnovik.Localization;

    /// <summary>
    /// Fails unless the value reads as one e-mail address (name@domain.tld).
    /// </summary>
    public class EmailAttribute : ValidationAttribute
    {
        public EmailAttribute([CallerMemberName] string fieldName = "") : base(AppResources.LoginInvalid, fieldName)
        {
        }

        public override bool IsValid(object form, object value)
        {
            return value is string text && Regex.IsMatch(text.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
