namespace Ixnovik.Validations.Attributes
{
    using System;
    using System.Runtime.CompilerServices;
    using Ixnovik.Localization;

    /// <summary>
    /// Fails unless the value is a date and time that has been set.
    /// </summary>
    public class TimestampAttribute : ValidationAttribute
    {
        public TimestampAttribute([CallerMemberName] string fieldName = "") : base(AppResources.ValidateRequired, fieldName)
        {
        }

        public override bool IsValid(object form, object value)
        {
            return value is DateTime time && time != default(DateTime);
        }
    }
}
