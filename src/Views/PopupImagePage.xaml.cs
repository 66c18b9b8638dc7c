using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using RennoTo.Helpers;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace RennoTo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupImagePage : PopupPage
	{

		BasePage page;
		ZXingBarcodeImageView image;

		/// <summary>
		/// Shows a supplied barcode view enlarged; the view is only added to imgGrid on appearing,
		/// and a null image leaves the grid empty.
		/// </summary>
		public PopupImagePage(BasePage page, ZXingBarcodeImageView image)
		{
			InitializeComponent();

			this.SizeChanged += MyPopup_SizeChanged;

			this.page = page;
			this.image = image;


		}

		void MyPopup_SizeChanged(object sender, EventArgs e)
		{
		}

		async void Handle_Clicked(object sender, System.EventArgs e)
		{
			try
			{

				await Navigation.PopPopupAsync();

			}
			catch { }
		}


		protected override void OnAppearing()
		{
			base.OnAppearing();



			try
			{



				// A Forms view can have only one parent, so adding the caller's view here may move
				// it out of its previous layout.
				if (image != null)
				{
					imgGrid.Children.Add(image);
				}

			}
			catch { }

		}



		protected override bool OnBackButtonPressed()
		{


			try
			{
				// Not awaited, so the try only catches synchronous throws; returning true keeps
				// default back handling from closing a popup again.
				Navigation.PopPopupAsync(AppHelper.PushAnimate);
			}
			catch { }



			// The popup closed itself above, so the back button is handled here
			return true;
		}

		// Invoked when background is clicked
		protected override bool OnBackgroundClicked()
		{


			return base.OnBackgroundClicked();
		}




		protected override void OnDisappearing()
		{
			base.OnDisappearing();

		}
	}
}
