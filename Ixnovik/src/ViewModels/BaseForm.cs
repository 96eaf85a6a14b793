/*
 * Gives form view models a validation step. The constructor builds a FormValidator for the
 * concrete form type. Validate runs that validator on the instance, then publishes its error list,
 * which raises change notifications for both Errors and HasErrors.
 */
using Ixnovik.Validations;
using Ixnovik.Validations.Attributes;
using System.Collections.ObjectModel;

namespace Ixnovik.ViewModels
{
    public class BaseForm : Base
    {
        public ObservableCollection<ValidationAttribute> Errors
        {
            get => errors;
            set
            {
                errors = value;
                OnPropertyChanged();
                // HasErrors is computed, so its change is raised only here when Errors is
                // reassigned. Adding items to the existing collection would not notify it.
                OnPropertyChanged(nameof(HasErrors));
            }
        }
        
        public bool HasErrors => Errors.Count > 0;

        private FormValidator itemValidator;
        private FormValidator ItemValidator
        {
            get => itemValidator;
            set 
            {
                itemValidator = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<ValidationAttribute> errors = new ObservableCollection<ValidationAttribute>();

        public BaseForm()
        {
            // GetType returns the runtime subclass, such as Login rather than BaseForm, so the
            // validator is built for the concrete form.
            ItemValidator = new FormValidator(this.GetType());
        }

        protected void Validate()
        {
            ItemValidator.Validate(this);
            Errors = ItemValidator.Errors;
        }
    }
}
