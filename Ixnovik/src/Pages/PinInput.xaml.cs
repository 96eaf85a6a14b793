namespace Ixnovik.Pages
{
    public partial class PinInput : BaseContentPage
    {
        public new ViewModels.PinInput BindingContext
        {
            get => base.BindingContext as ViewModels.PinInput;
            set => base.BindingContext = value;
        }

        public PinInput()
        {
            InitializeComponent();
            BindingContext = new ViewModels.PinInput();
        }

        /// <summary>
        /// The lock closes only when the PIN is validated, never with the back button.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
