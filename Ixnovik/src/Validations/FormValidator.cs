/*
 * Validates form objects against the ValidationAttribute rules on their type's properties. The
 * constructor gathers, by reflection, each property that carries such a rule. Validate then stores
 * the instance and clears Errors; for each gathered property it reads the value and runs that
 * property's rules in order, recording at most one failed rule per property. Errors is observable,
 * so bound views see each change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Ixnovik.Exceptions;
using Ixnovik.Extensions;
using Ixnovik.Validations.Attributes;

namespace Ixnovik.Validations
{
    public class FormValidator
    {
        public ObservableCollection<ValidationAttribute> Errors { get; set; }

        protected Dictionary<string, PropertyInfo> Fields { get; set; }

        public bool HasErrors => Errors.Count > 0;

        private object FormInstance { get; set; }

        private System.Type FormType { get; set; }

        public FormValidator(System.Type formType)
        {
            FormType = formType;
            SetupValidations();
        }

        protected void CheckValidations(string field)
        {
            if (!Fields.ContainsKey(field))
                return;

            var property = Fields[field];
            var validations = property.GetCustomAttributes<ValidationAttribute>();

            if(validations == null)
                return;

            var value = GetPropertyValue(property);

            foreach (var validation in validations)
            {
                if(validation.IsValid(FormInstance, value))
                    continue;

                Errors.Add(validation);
                // Stops at the first failure, so a field whose two rules both fail adds only the
                // first rule.
                break;
            }
        }

        protected object GetPropertyValue(MemberInfo property)
        {
            try
            {
                var value = FormType.GetRuntimeProperty(property.Name).GetValue(FormInstance);
                return value;
            }
            catch (System.NullReferenceException)
            {
                // If FormType has no property of that name, GetValue throws on the null result,
                // and the value is instead read from the property named after the declaring type.
                return FormType.GetRuntimeProperty(property.DeclaringType.Name).GetValue(FormInstance);
            }
        }

        private void SetupValidations()
        {
            var properties = FormType.GetRuntimeProperties();
            
            properties = properties.Where(
                prop => prop.HasAttribute(typeof(ValidationAttribute)));

            // Property names become the keys, so a duplicate name makes ToDictionary throw.
            Fields = properties.ToDictionary(prop => prop.Name);
            Errors = new ObservableCollection<ValidationAttribute>();
        }

        public void Validate(object instance)
        {
            FormInstance = instance;
            Errors.Clear();

            foreach (var field in Fields)
            {
                CheckValidations(field.Key);
            }
        }
    }
}
