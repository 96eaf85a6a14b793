namespace Ixnovik.Pages
{
    public partial class ShowPin : BaseContentPage
    {
        /// <summary>
        /// fetchNavPage: shown modally over the app (PIN recovery), so going on closes it and returns
        /// to the page underneath; otherwise going on opens Home.
        /// </summary>
        public ShowPin(bool fetchNavPage)
        {
            InitializeComponent();
            BindingContext = new ViewModels.ShowPin(fetchNavPage);
        }
    }
}
