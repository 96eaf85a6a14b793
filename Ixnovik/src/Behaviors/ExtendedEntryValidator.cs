/*
 * A behavior for ExtendedEntry that, while attached, keeps a reference to the entry and hands
 * every new text value from its TextChanged event to Validate. Detaching unsubscribes and clears
 * that reference.
 */
using Ixnovik.Controls;
using Ixnovik.Helpers;
using Xamarin.Forms;

namespace Ixnovik.Behaviors
{
    public class ExtendedEntryValidator : Behavior<ExtendedEntry>
    {
        /// <summary>
        /// Validations is a bindable string that defaults to empty and binds one way. Its CLR
        /// setter is private, so outside code can set it only through the bindable property or a
        /// binding.
        /// </summary>
        public static readonly BindableProperty ValidationsProperty =
            BindableProperty.Create(nameof(Validations),
                typeof(string),
                typeof(ExtendedEntryValidator),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.OneWay);

        public string Validations { 
            get => (string)GetValue(ValidationsProperty);
            private set => SetValue(ValidationsProperty, value);
        }

        protected ExtendedEntry Entry { get; set; }

        protected override void OnAttachedTo(ExtendedEntry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += HandleTextChanged;
            Entry = bindable;
        }

        protected override void OnDetachingFrom(ExtendedEntry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= HandleTextChanged;
            Entry = null;
        }

        void HandleTextChanged(object sender, TextChangedEventArgs args)
        {
            Validate(args.NewTextValue);
        }

        private void Validate(string newTextValue)
        {
                      
        }

    }
}
