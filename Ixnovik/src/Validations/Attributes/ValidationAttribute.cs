/*
 * Base for validation rules placed on properties, several per property; each subclass decides
 * validity from the whole form and the property's value.
 */
namespace Ixnovik.Validations.Attributes
{
    using System;
    using System.Runtime.CompilerServices;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public abstract class ValidationAttribute : Attribute
    {
        public string ErrorMessage { get; protected set; }
        public string FieldName { get; protected set; }

        /// <summary>
        /// When the class is used as an attribute, CallerMemberName fills fieldName with the name
        /// of the decorated property.
        /// </summary>
        public ValidationAttribute([CallerMemberName] string fieldName = "")
        {
            FieldName = fieldName;
        }

        public ValidationAttribute(string errorMessage, [CallerMemberName] string fieldName = "") : this(fieldName)
        {
            ErrorMessage = errorMessage;
        }

        public abstract bool IsValid(object form, object value);
    }
}
