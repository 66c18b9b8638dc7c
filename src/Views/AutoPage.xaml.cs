/*
 * A page that shows a list, searched by typed or scanned text. It also shows an ad banner in trial
 * mode. The static _addPage holds the most recently constructed page, so SetSearch only works
 * after a page exists.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Android.Content.PM;
using Android.OS;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using RennoTo.Models;
using RennoTo.Droid;
using RennoTo.Helpers;

namespace RennoTo.Views
{
	public partial class AutoPage : BasePage {
		/// <summary>
		/// Created on the first OnAppearing only and reused on later appearances.
		/// </summary>
		CheckEncomendas ce; 
		public static AutoPage _addPage;
		public static bool adFullLoaded = false;
		/// <summary>
		/// Each read of this property builds a new Command, which searches with this page as the
		/// sender.
		/// </summary>
		public ICommand SearchCommand => new Command(() => Handle_SearchClicked(this,null));
		ObservableRangeCollection<TrackerViewObject> lista;

        public AutoPage ()
		{
			InitializeComponent();
			// Each new page replaces the static reference, so SetSearch always acts on the newest
			// page.
			_addPage = this;
			lista = new ObservableRangeCollection<TrackerViewObject> ();
			listViewEncomendas.ItemsSource = lista;
		}

        async void Handle_AllClicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new MyPopup(this, 0));
        }
        /// <summary>
        /// Puts the text into the entry, then searches with a null sender, as a click would.
        /// </summary>
        public static void SetSearch(string search) {
            _addPage.codView.Text = search;
            _addPage.Handle_SearchClicked(null, null);

        }
		async void Handle_Clicked(object sender, EventArgs e)
		{
            // Returns early when the buy-status check fails.
            if (!await AppHelper.CheckBuyStatus(this)) { return; }
			bool isOK = true;
			try { 
			// Android 6.0 (API 23) and later need a runtime camera grant. Without it, the code
			// requests the grant with code 0 and returns without scanning, so the user must tap
			// again. On older versions isOK stays true.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				isOK = MainActivity.Instance.CheckSelfPermission(Android.Manifest.Permission.Camera) == Permission.Granted ;
				if (!isOK)
				{
					MainActivity.Instance.RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, 0);
					return;
				}
					
			}

            if (isOK) { await AppHelper.BarCodeView(this, codView); } 
                                }
			catch (Exception exx) { RennoTo.Helpers.HelperClass.Log ("AutoAddPage Cam Exception: "+exx.Message); }
		}
        async void Handle_SearchClicked(object sender, System.EventArgs e)
        {
            Search(sender, e);
        }
        async void Handle_ItemSelected(object sender, SelectionChangedEventArgs e)
		{
			ItemSelected(sender, e);
		}
		protected override async void OnAppearing()
        {
			base.OnAppearing();
			try {
				if (ce == null) {
					ce = new CheckEncomendas(App.PL);
				}
				RennoTo.Helpers.HelperClass.SendView("AutoPage");
				// Rebuilt on every appearance from the stored total.
				listViewEncomendas.ItemsLayout = AppHelper.GetGridItemsLayout(AppSettings.GetEncomendasTotal());

				if (AppHelper.IsTrial)
				{
					// With an empty container, a new ad view is added. Otherwise the existing ad
					// is reloaded.
					if (adMob != null && adMob.Children != null && adMob.Children.Count == 0)
					{
						adMob.IsVisible = true;
						var cont = new AdControlView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX");
						adMob.Children.Add(cont);
					}
					else
					{
						RennoTo.Helpers.HelperClass.ReloadAdMob(adMob);
					}
				}
				else {
					adMob.IsVisible = false;
				}
			} catch { }
      }
        public string GetSearchText() { return codView.Text; }
        public int GetSearchResults() {
            // Gives 0 while the list is null.
            if (lista != null) { return this.lista.Count; } else { return 0; }
        }
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Pairs with the ad creation or reload in OnAppearing.
			RennoTo.Helpers.HelperClass.DestroyAdMob(adMob,false);
		}
		async void codView_TextChanged(object sender, TextChangedEventArgs e)
		{
			OnClearFields(sender, e);
		}
    }
}
