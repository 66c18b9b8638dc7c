/*
 * Shows a tracking page in an embedded web view, either from a plain URL or from a tracked parcel
 * object whose remote plugin describes which form fields to fill. OnAppearing and the refresh
 * button both blank the view and call StartNavigation, which loads the page, polls until the body
 * has content, and for parcel objects injects JavaScript that writes the cookie, tracker and code
 * values into the page's inputs. The navigation handlers log failed loads and close the page when
 * a specific host is reached. The toolbar handlers remove, archive or unarchive the parcel in one
 * of two lists, or open the URL in the external browser.
 */
using System;

using RennoTo.Helpers;

using RennoTo.VM;

using Xamarin.Essentials;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using System.Linq;


namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewWebPage : BasePage
    {
		/// <summary>
		/// Address being shown; the parcel path copies OBJ.url into it, so the external-browser
		/// button and the OnDisappearing host check see the same value.
		/// </summary>
		private string URL { get; set; }

		/// <summary>
		/// Parcel shown by this page, or null when it was opened with a plain URL; the toolbar
		/// handlers do nothing while it is null.
		/// </summary>
		private TrackerViewObject OBJ { get; set; }

		/// <summary>
		/// Only failed loads of http or https addresses hide the loader and get logged; failures of
		/// other sources such as about:blank are ignored.
		/// </summary>
		async void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
			if (e.Result != WebNavigationResult.Success)
			{
				if (e.Url != null && e.Url.StartsWith("http"))
				{
					await Hide();
					HelperClass.Log("Error Loading: " + e.Url + " -> " + e.Result.ToString());
				}
			}
        }

		/// <summary>
		/// Navigation to the matched host is cancelled, the shared doCaptcha flag is cleared and
		/// the page pops itself; the pop is not awaited.
		/// </summary>
		void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
			HelperClass.Log("ViewWebPage Navigating: "+ e.Url);

			if (e.Url.Contains("www.taobao.com"))
			{
				e.Cancel = true;
				Cainiao.doCaptcha = false;
				Navigation.PopAsync();
			}
		}

		/// <summary>
		/// Starts on about:blank so nothing loads before OnAppearing calls StartNavigation; with a
		/// null url, OnAppearing loads nothing.
		/// </summary>
		public ViewWebPage(string url = null)
        {
			InitializeComponent();
			this.webView.Source = "about:blank";
			this.URL = url;
			this.OBJ = null;
		}

		/// <summary>
		/// The title comes from the parcel's nome; the URL is filled in later from o.url in
		/// OnAppearing.
		/// </summary>
		public ViewWebPage(TrackerViewObject o)
		{
			InitializeComponent();
			this.webView.Source = "about:blank";
			this.OBJ = o;
			this.Title = o.nome;
		}

        /// <summary>
        /// Both callers start this without awaiting it, so any exception stays inside and is
        /// handled by the catch below.
        /// </summary>
        async void StartNavigation(string url, TrackerViewObject obj = null)
        {
            try
            {
                // Only addresses beginning with "http", in any letter case, are loaded; any other
                // string skips straight to the analytics event.
                if (url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                {
					await Show("Carregando");
					int x = 0;
					if (obj != null)
                    {
						// The fields to fill come from the remote plugin for the parcel's type;
						// when the plugin is missing or disabled, the view keeps its blank page
						// and only the loader is hidden.
						TransportadoraObjV3 plugin = App.PL.GetRemotePlugin(obj.type, true);
						if (plugin != null && plugin.Enabled) {
							webView.Source = new UrlWebViewSource() { Url = url };
							// One second is given for the page to start before polling; the loop
							// then reads the body up to 14 times, sleeping one second after each
							// empty read, so it gives up after about 15 seconds.
							await HelperClass.Sleep(1000);
							x = 0;
							string htmlSource = null;
							while (x < 14 && string.IsNullOrEmpty(htmlSource))
							{
								htmlSource = await webView.EvaluateJavaScriptAsync("document.body.innerHTML");
								x++;
								if (string.IsNullOrEmpty(htmlSource))
								{
									await HelperClass.Sleep(1000);
								}
							}

							if (!string.IsNullOrEmpty(htmlSource))
							{
								// Each selector is tried with both quote styles, by id, by the
								// first three name matches and by the first class match, so
								// whichever shape the page uses gets the value. The value is the
								// parcel's cookie, or plugin.Ask2Format when the cookie is empty.
								// Each statement is sent as a separate script.
								if (!String.IsNullOrEmpty(plugin.CKWID))
								{
									await webView.EvaluateJavaScriptAsync("document.getElementById(" + $"'{plugin.CKWID}'" + ").value = \"" + ($"{(!string.IsNullOrEmpty(obj.cookie) ? obj.cookie : plugin.Ask2Format)}") + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementById(" + $"\"{plugin.CKWID}\"" + ").value = \"" + ($"{(!string.IsNullOrEmpty(obj.cookie) ? obj.cookie : plugin.Ask2Format)}") + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"'{plugin.CKWID}'" + ")[0].value = \"" + ($"{(!string.IsNullOrEmpty(obj.cookie) ? obj.cookie : plugin.Ask2Format)}") + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\"{plugin.CKWID}\"" + ")[0].value = \"" + ($"{(!string.IsNullOrEmpty(obj.cookie) ? obj.cookie : plugin.Ask2Format)}") + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\'{plugin.CKWID}\'" + ")[1].value = \"" + ($"{(!string.IsNullOrEmpty(obj.cookie) ? obj.cookie : plugin.Ask2Format)}") + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\"{plugin.CKWID}\"" + ")[1].value = \"" + ($"{(!string.IsNullOrEmpty(obj.cookie) ? obj.cookie : plugin.Ask2Format)}") + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\'{plugin.CKWID}\'" + ")[2].value = \"" + ($"{(!string.IsNullOrEmpty(obj.cookie) ? obj.cookie : plugin.Ask2Format)}") + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\"{plugin.CKWID}\"" + ")[2].value = \"" + ($"{(!string.IsNullOrEmpty(obj.cookie) ? obj.cookie : plugin.Ask2Format)}") + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByClassName(" + $"\'{plugin.CKWID}\'" + ")[0].value = \"" + ($"{(!string.IsNullOrEmpty(obj.cookie) ? obj.cookie : plugin.Ask2Format)}") + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByClassName(" + $"\"{plugin.CKWID}\"" + ")[0].value = \"" + ($"{(!string.IsNullOrEmpty(obj.cookie) ? obj.cookie : plugin.Ask2Format)}") + "\";");
								}

								// Same set of selectors for the tracker field, writing obj.Tracker
								// or, when it is empty, plugin.Ask3Format.
								if (!String.IsNullOrEmpty(plugin.TRWID)) {
									await webView.EvaluateJavaScriptAsync("document.getElementById(" + $"'{plugin.TRWID}'" + ").value = \"" + ($"{(!string.IsNullOrEmpty(obj.Tracker) ? obj.Tracker : plugin.Ask3Format)}") + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementById(" + $"\"{plugin.TRWID}\"" + ").value = \"" + ($"{(!string.IsNullOrEmpty(obj.Tracker) ? obj.Tracker : plugin.Ask3Format)}") + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"'{plugin.TRWID}'" + ")[0].value = \"" + ($"{(!string.IsNullOrEmpty(obj.Tracker) ? obj.Tracker : plugin.Ask3Format)}") + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\"{plugin.TRWID}\"" + ")[0].value = \"" + ($"{(!string.IsNullOrEmpty(obj.Tracker) ? obj.Tracker : plugin.Ask3Format)}") + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\'{plugin.TRWID}\'" + ")[1].value = \"" + ($"{(!string.IsNullOrEmpty(obj.Tracker) ? obj.Tracker : plugin.Ask3Format)}") + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\"{plugin.TRWID}\"" + ")[1].value = \"" + ($"{(!string.IsNullOrEmpty(obj.Tracker) ? obj.Tracker : plugin.Ask3Format)}") + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\'{plugin.TRWID}\'" + ")[2].value = \"" + ($"{(!string.IsNullOrEmpty(obj.Tracker) ? obj.Tracker : plugin.Ask3Format)}") + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\"{plugin.TRWID}\"" + ")[2].value = \"" + ($"{(!string.IsNullOrEmpty(obj.Tracker) ? obj.Tracker : plugin.Ask3Format)}") + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByClassName(" + $"\'{plugin.TRWID}\'" + ")[0].value = \"" + ($"{(!string.IsNullOrEmpty(obj.Tracker) ? obj.Tracker : plugin.Ask3Format)}") + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByClassName(" + $"\"{plugin.TRWID}\"" + ")[0].value = \"" + ($"{(!string.IsNullOrEmpty(obj.Tracker) ? obj.Tracker : plugin.Ask3Format)}") + "\";");
								}

								// Writes the parcel code with every "#" removed, so "#AB123" is
								// written as "AB123"; a null codigo throws and ends in the catch
								// block.
								if (!String.IsNullOrEmpty(plugin.CDWID)) {
									await webView.EvaluateJavaScriptAsync("document.getElementById(" + $"'{plugin.CDWID}'" + ").value = \"" + (obj.codigo.Replace("#", string.Empty)) + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementById(" + $"\"{plugin.CDWID}\"" + ").value = \"" + (obj.codigo.Replace("#", string.Empty)) + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"'{plugin.CDWID}'" + ")[0].value = \"" + (obj.codigo.Replace("#", string.Empty)) + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\"{plugin.CDWID}\"" + ")[0].value = \"" + (obj.codigo.Replace("#", string.Empty)) + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\'{plugin.CDWID}\'" + ")[1].value = \"" + (obj.codigo.Replace("#", string.Empty)) + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\"{plugin.CDWID}\"" + ")[1].value = \"" + (obj.codigo.Replace("#", string.Empty)) + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\'{plugin.CDWID}\'" + ")[2].value = \"" + (obj.codigo.Replace("#", string.Empty)) + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByName(" + $"\"{plugin.CDWID}\"" + ")[2].value = \"" + (obj.codigo.Replace("#", string.Empty)) + "\";");

									await webView.EvaluateJavaScriptAsync("document.getElementsByClassName(" + $"\'{plugin.CDWID}\'" + ")[0].value = \"" + (obj.codigo.Replace("#", string.Empty)) + "\";");
									await webView.EvaluateJavaScriptAsync("document.getElementsByClassName(" + $"\"{plugin.CDWID}\"" + ")[0].value = \"" + (obj.codigo.Replace("#", string.Empty)) + "\";");
								}
							}
							else
							{
								// The loader is hidden first so the dialog is not covered by it.
								await Hide();
								await AppHelper.ShowDialog(this, "Erro carregando site","Não foi possível carregar todo o site no momento.\n\nTente recarregar a página em alguns instantes.", "OK");
							}
						}
					}
                    else
                    {
						// Rewrites the two old http hosts to the https tracking path before
						// loading.
						url = url.Replace("http://legacy-host.example", "https://parcel-site.example/rastrear");
						url = url.Replace("http://www.parcel-site.example", "https://parcel-site.example/rastrear");

						// Outside trial mode, the "/rastrear/" segment is replaced by
						// "/result.php".
						if (!AppHelper.IsTrial)
						{
							url = url.Replace("/rastrear/", "/result.php");
						}

						webView.Source = new Uri(url);
						x = 0;
						// Reads the body once, then up to 25 more times, sleeping one second after
						// each extra read; no error is shown here if the body stays empty.
						var htmlSource = await webView.EvaluateJavaScriptAsync("document.body.innerHTML");
						while (x < 25 && string.IsNullOrEmpty(htmlSource))
						{
							htmlSource = await webView.EvaluateJavaScriptAsync("document.body.innerHTML");
							x++;
							await HelperClass.Sleep(1000);
						}
					}

					await Hide();
				}

                // Sent for every address that did not throw, including those skipped for not
                // starting with "http".
                HelperClass.SendEvent("OPEN", "URL", url);
            }
            catch (Exception ex)
            {
				// Any failure while loading or filling hides the loader, logs, tells the user and
				// closes the page.
				await Hide();
				HelperClass.Log("OpenURL Exception: " + url + " -> " + ex.Message + " - " + ex.StackTrace);
				await AppHelper.ShowDialog(this, "Ocorreu um Erro", "Não foi possível carregar o site: " + ex.Message, "Fechar");

				await Navigation.PopAsync(AppHelper.PushAnimate);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// In trial mode the ad view is built only when it has no children, so appearing again
			// does not add a second ad.
			if (AppHelper.IsTrial)
			{
				if (adMob != null && adMob.Children != null && !adMob.Children.Any())
				{
					adMob.IsVisible = true;
					adMob.Children.Add(new AdControlView("ca-app-pub-0000000000000000/0000000000"));
				}
			} else {
				adMob.IsVisible = false;
			}
			
			// Runs on every appearance, so coming back to this page reloads it; a parcel with an
			// empty url loads nothing.
			if (this.OBJ != null)
            {
                if (!string.IsNullOrEmpty(this.OBJ.url))
                {
                    this.URL = this.OBJ.url;
                    this.StartNavigation(this.OBJ.url, this.OBJ);
                }
            }
            else if (!string.IsNullOrEmpty(this.URL))
			{
				Title = "Rastreador de Encomendas";

                // Sets the title from the address text; the parcel-only Remove and Archive buttons
                // are taken out because there is no parcel to act on.
                if (URL.Contains("trackingmore"))
                {
					Title = "Transportadoras Internacionais";
				}
                else if (URL.Contains("ssw"))
				{
					Title = "Transportadoras via SSW";
				}
				else
				{
					Title = "Ver na WEB";
				}

				this.ToolbarItems.Remove(this.btnRemover);
				this.ToolbarItems.Remove(this.btnArquivar);

				this.StartNavigation(this.URL);
			}

			HelperClass.SendView("ViewWebPage");
		}

		protected override void OnDisappearing()
		{
			// Blanking the source stops a load that is still running once the page is gone.
			if (webView != null)
            {
				webView.Source = "about:blank";
			}

			base.OnDisappearing();

			// Clears the shared doCaptcha flag when leaving a page whose URL contains that host,
			// matching what Handle_Navigating does.
			if (URL != null && URL.Contains("global.cainiao.com"))
            {
				Cainiao.doCaptcha = false;
			}

			HelperClass.DestroyAdMob(this.adMob, true);
		}

		/// <summary>
		/// Opens the current URL in the system browser only when it starts with "http"; the call is
		/// not awaited.
		/// </summary>
		void ToolbarItem_WebClicked(object sender, System.EventArgs e)
		{
			if (!string.IsNullOrEmpty(URL))
			{
				if (URL.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
				{
					Xamarin.Essentials.Browser.OpenAsync(URL, BrowserLaunchMode.External);
				}
			}
		}

		/// <summary>
		/// The page pops first and waits 100 ms before deleting. EncomendaExists(codigo, 2) chooses
		/// the list: when true, WebTracking.result with mode 2, otherwise the delivered items with
		/// mode 1.
		/// </summary>
		async void ToolbarItem_RemoverClicked(object sender, System.EventArgs 	e)
		{
			if (OBJ != null)
			{
				await Navigation.PopAsync(AppHelper.PushAnimate);

				await HelperClass.Sleep(100);

				await AppHelper.DeleteItem(AppSettings.EncomendaExists(OBJ.codigo, 2) ? WebTracking.result : ItemsEntreguePage.GetItems(), OBJ.codigo, AppSettings.EncomendaExists(OBJ.codigo, 2) ? 2 : 1, this);
			}
		}

		/// <summary>
		/// A parcel found in list 2 is offered for archiving into the finished tab; any other
		/// parcel is offered for unarchiving back to the web tab. The page pops only after the user
		/// confirms and the move finishes.
		/// </summary>
		async void ToolbarItem_ArquivarClicked(object sender, System.EventArgs 	e)
		{
			if (OBJ != null)
			{
				if (AppSettings.EncomendaExists(OBJ.codigo, 2))
				{
					if (await AppHelper.ShowDialog(this, "Arquivar", "Arquivar a Encomenda " + OBJ.nome + "?\n\nEla será movida para a guia Finalizadas.", "Arquivar", "Cancelar"))
					{
						await AppHelper.ArchiveItem(WebTracking.result, OBJ.codigo, 2, this);

						await Navigation.PopAsync(AppHelper.PushAnimate);
					}
				}
				else
				{
					if (await AppHelper.ShowDialog(this, "Desarquivar", "Desarquivar a Encomenda " + OBJ.nome + "?\n\nEla será movida para a guia Via WEB.", "Desarquivar", "Cancelar"))
					{
						await AppHelper.ArchiveItem(ItemsEntreguePage.itemsEntreguePage.entreguesViewModel.Items, OBJ.codigo, 1, this);

						await Navigation.PopAsync(AppHelper.PushAnimate);
					}
				}
			}
		}

		/// <summary>
		/// Clears the page and shows the loader, then waits 300 ms before starting navigation
		/// again. StartNavigation shows the loader a second time for http addresses.
		/// </summary>
		async void ToolbarItem_AtualizarClicked(object sender, System.EventArgs 	e)
		{
			if (OBJ != null)
			{
				this.Title = OBJ.nome;

				if (!string.IsNullOrEmpty(OBJ.url))
				{
					webView.Source = "about:blank";
					await Show("Carregando");

					await HelperClass.Sleep(300);

					this.StartNavigation(OBJ.url, OBJ);
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(URL))
				{
					// Repeats the title choice from OnAppearing, so both places must change
					// together.
					Title = "Rastreador de Encomendas";
					webView.Source = "about:blank";

					if (URL.Contains("trackingmore"))
					{
						Title = "Transportadoras Internacionais";
					}
					else if (URL.Contains("ssw"))
					{
						Title = "Transportadoras via SSW";
					}
					else
					{
						Title = "Ver na WEB";
					}

					await Show("Carregando");

					await HelperClass.Sleep(300);

					this.StartNavigation(this.URL);
				}
			}
		}
	}
}
