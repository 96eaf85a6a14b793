/*
 * Code-behind for the feed page. The parameterless constructor binds a Feed view model built
 * without arguments. The other constructor passes the given model on as the query filter
 * parameter. Both load the XAML before binding.
 */
namespace Ixnovik.Pages
{
	using Ixnovik.Databases.Models;
	using Ixnovik.ViewModels;
	using Xamarin.Forms.Xaml;

	public partial class Feed : BaseContentPage
	{
		public new ViewModels.Feed BindingContext
		{
			get => base.BindingContext as ViewModels.Feed;
			set => base.BindingContext = value;
		}

		public Feed()
		{
			this.InitializeComponent();

			this.BindingContext = new ViewModels.Feed();
		}

		public Feed(BaseModel queryFilterParameter)
		{
			this.InitializeComponent();

			this.BindingContext = new ViewModels.Feed(queryFilterParameter);
		}
	}
}
