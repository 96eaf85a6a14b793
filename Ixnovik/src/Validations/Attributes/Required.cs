namespace Ixnovik.Validations.Attributes
{
    using System.Runtime.CompilerServices;
    using Ixnovik.Localization;

    /// <summary>
    /// Fails on null and on blank text. Not sealed: forms derive their own rules from it.
    /// </summary>
    public class Required : ValidationAttribute
    {
        public Required([CallerMemberName] string fieldName = "") : base(AppResources.ValidateRequired, fieldName)
        {
        }

        public Required(string errorMessage, [CallerMemberName] string fieldName = "") : base(errorMessage, fieldName)
        {
        }

        public override bool IsValid(object form, object value)
        {
            return value is string text ? !string.IsNullOrWhiteSpace(text) : value != null;
        }
    }
}
