/*
 * Code-behind for the progress page: it loads its XAML, then binds a new MyProgress view model
 * that is read back through a typed BindingContext.
 */
namespace Ixnovik.Pages
{
	using Xamarin.Forms.Xaml;

	public partial class MyProgress : BaseContentPage
	{
		public new ViewModels.MyProgress BindingContext
		{
			get => base.BindingContext as ViewModels.MyProgress;
			set => base.BindingContext = value;
		}

		public MyProgress()
		{
			this.InitializeComponent();

			this.BindingContext = new ViewModels.MyProgress();
		}
	}
}
