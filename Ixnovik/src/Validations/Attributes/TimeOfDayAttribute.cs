namespace Ixnovik.Validations.Attributes
{
    using System;
    using System.Runtime.CompilerServices;
    using Ixnovik.Localization;

    /// <summary>
    /// Fails unless the value is a time span above zero and below one day.
    /// </summary>
    public class TimeOfDayAttribute : ValidationAttribute
    {
        public TimeOfDayAttribute([CallerMemberName] string fieldName = "") : base(AppResources.ValidateRequired, fieldName)
        {
        }

        public override bool IsValid(object form, object value)
        {
            return value is TimeSpan time && time > TimeSpan.Zero && time < TimeSpan.FromDays(1);
        }
    }
}
