/*
 * Adds three bindable properties to Entry. Only ReadOnly changes the control, by copying each new
 * value into Entry's own IsReadOnly. Error and OnClick are only stored here.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Ixnovik.Controls
{
    /// <summary>
    /// Entry that can show an error text, be read-only, and run a command when tapped.
    /// </summary>
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty ErrorProperty =
            BindableProperty.Create(nameof(Error), typeof(string), typeof(ExtendedEntry), null);

        /// <summary>
        /// The callback runs only when the value changes, so setting IsReadOnly directly does not
        /// update ReadOnly. It also means the two can disagree until ReadOnly is set again.
        /// </summary>
        public static readonly BindableProperty ReadOnlyProperty =
            BindableProperty.Create(nameof(ReadOnly), typeof(bool), typeof(ExtendedEntry), false,
                propertyChanged: (bindable, oldValue, newValue) => ((ExtendedEntry)bindable).IsReadOnly = (bool)newValue);

        /// <summary>
        /// This class never executes the command; it only holds it.
        /// </summary>
        public static readonly BindableProperty OnClickProperty =
            BindableProperty.Create(nameof(OnClick), typeof(ICommand), typeof(ExtendedEntry), null);

        public string Error
        {
            get => (string)GetValue(ErrorProperty);
            set => SetValue(ErrorProperty, value);
        }

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        public ICommand OnClick
        {
            get => (ICommand)GetValue(OnClickProperty);
            set => SetValue(OnClickProperty, value);
        }
    }
}
