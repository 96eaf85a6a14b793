namespace Ixnovik.Pages
{
    public partial class LoadData : BaseContentPage
    {
        public LoadData() : this(false)
        {
        }

        /// <summary>
        /// With reloadRequest the database is uploaded as a backup before the data is fetched again.
        /// </summary>
        public LoadData(bool reloadRequest)
        {
            InitializeComponent();
            BindingContext = new ViewModels.LoadData(reloadRequest);
        }
    }
}
