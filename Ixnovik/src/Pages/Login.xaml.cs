namespace Ixnovik.Pages
{
    public partial class Login : BaseContentPage
    {
        public Login() : this(false)
        {
        }

        /// <summary>
        /// With recoverPin the user signs in again to see the PIN, instead of registering this device.
        /// </summary>
        public Login(bool recoverPin)
        {
            InitializeComponent();
            BindingContext = new ViewModels.Login(recoverPin);
        }
    }
}
