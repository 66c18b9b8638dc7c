using System;
using System.Linq;
using System.Windows.Input;
using Android.Content.PM;
using Android.OS;
using Rastreador;
using Rastreador.Interafce;
using Rastreador.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Cabrito.Views;
using RennoTo.Models;
using RennoTo.Droid;
using RennoTo.Helpers;

namespace RennoTo.Views
{
	public partial class AutoPage : BasePage {
		CheckEncomendas ce; 
		public static AutoPage _addPage;
		public static bool adFullLoaded = false;
		public ICommand SearchCommand => new Command(() => Handle_SearchClicked(this,null));
		ObservableRangeCollection<TrackerViewObject> lista;

        public AutoPage ()
		{
			InitializeComponent();
			_addPage = this;
			lista = new ObservableRangeCollection<TrackerViewObject> ();
			listViewEncomendas.ItemsSource = lista;
		}

        async void Handle_AllClicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new MyPopup(this, 0));
        }
        public static void SetSearch(string search) {
            // Relies on a page having been constructed first, since _addPage is only set by the
            // constructor.
            _addPage.codView.Text = search;
            _addPage.Handle_SearchClicked(null, null);

        }
		async void Handle_Clicked(object sender, EventArgs e)
		{
            if (!await AppHelper.CheckBuyStatus(this)) { return; }
			bool isOK = true;
			try { 
			if ((int)Build.VERSION.SdkInt >= 23)
			{
				// Runtime permission checks exist only from API 23; older versions grant the
				// camera at install time.
				isOK = MainActivity.Instance.CheckSelfPermission(Android.Manifest.Permission.Camera) == Permission.Granted ;
				if (!isOK)
				{
					// The request is asynchronous, so the method returns here and the user has to
					// tap again once permission is granted.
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
            string cod = codView.Text;
            lista.Clear();
            AppHelper.ShowLoading();
            // Blocks the UI thread until CheckCode finishes, so the loading indicator shown just
            // before may not repaint until the search is done.
            var res = ce.CheckCode(cod,false).Result;
            // A null result means the code was rejected; the list stays empty because it was
            // cleared above.
            if (res == null)
            {
                AppHelper.HideLoading();
                AppHelper.ShowToast("Code not Valid");
            }
            else
            {
                foreach (Code cdd in res.TODOS)
                {
                    var TEs = DBOps.GetCodeTrackers(cdd.CMD);
                    if (TEs.Count == 0)
                    {
                        RennoTo.Helpers.HelperClass.Log("AUTO RESULTS AUTOPAGE ZERO CODE: " + cdd.CMD);

                    }
                    else
                    {
                        foreach (TE TE1 in TEs) {
                            var trackr = AppHelper.ListTrackerInfo(TE1);

                            // Trackers with an empty Local are left out of the list, so a code can
                            // yield no rows even when TEs is not empty.
                            if (!string.IsNullOrEmpty(trackr.Local))
                            {
                                lista.Add(trackr);
                                // Remembers the tracker flagged for automatic update; selecting
                                // any item clears it again.
                                if (TE1.About == RennoTo.Helpers.AppStrings.ATUALIZA_AUTO) { i_atualizacao= trackr; }
                                RennoTo.Helpers.HelperClass.Log("AUTO RESULTS AUTOPAGE: " + cdd.CMD + " " + cdd.Descricao + " " + trackr.Local + " " + trackr.Date + " " + trackr.Status);
                            }
                        }
                    }
                }

                AppHelper.HideLoading();
            }
        }
        async void Handle_ItemSelected(object sender, SelectionChangedEventArgs e)
		{
			var sel = e.CurrentSelection.FirstOrDefault();
            if (sel != null)
            {
				i_atualizacao = null;
                TrackerViewObject item = (TrackerViewObject)sel;
                await Navigation.PushAsync(new InfoPage(item));

				// Clearing the selection lets the same item be tapped again after returning.
				listViewEncomendas.SelectedItem = null;
			}
		}
		protected override async void OnAppearing()
        {
			base.OnAppearing();
			try {
				// CheckEncomendas is created on first appearance, not in the constructor, so a
				// search that runs before OnAppearing would find ce null.
				if (ce == null) {
					ce = new CheckEncomendas(App.PL);
				}
				RennoTo.Helpers.HelperClass.SendView("AutoPage");
				listViewEncomendas.ItemsLayout = AppHelper.GetGridItemsLayout(AppSettings.GetEncomendasTotal());

				if (AppHelper.IsTrial)
				{
					// The ad view is added only once; on later appearances the existing one is
					// reloaded instead.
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
            // Returns 0 when lista is null so callers never need a null check.
            if (lista != null) { return this.lista.Count; } else { return 0; }
        }
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			RennoTo.Helpers.HelperClass.DestroyAdMob(adMob,false);
		}
		async void codView_TextChanged(object sender, TextChangedEventArgs e)
		{
					// Every edit discards the previous results before the manual check runs.
					lista.Clear();
			        AppHelper.ShowLoading();
			        await ce.CheckManual(e.OldTextValue, e.NewTextValue);
			        AppHelper.HideLoading();
		}
    }
}
