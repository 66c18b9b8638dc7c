/*
 * Runs a OneDrive sign-in in a WebView. The constructor loads the service's start address. The
 * Navigating handler catches the auth callback, passes its URL to the service for tokens, loads
 * the code address once, and closes the page when both tokens exist. A failed load of either
 * address before the first exchange shows an error and pops the page.
 */
using RennoTo.Helpers;
using RennoTo.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class AuthenticationPage : BasePage
    {
        /// <summary>
        /// Set after the first successful exchange. It decides whether a callback starts the second
        /// pass or finishes sign-in, and it turns off the failure path in OnNavigated.
        /// </summary>
        bool logged = false;
        readonly OneDriveService _service;

        async void Web_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("tracker-auth.example/oauth20.php"))
            {
                // Cancelling stops the WebView from loading the callback page, since only its URL
                // is needed.
                e.Cancel = true;
                e.Cancel = true;
                await HelperClass.Sleep(1000);
                bool result = await _service.ContinueGetTokens(new Uri(e.Url));
                if (result)
                {
                    if (!logged)
                    {
                        logged = true;
                        await Show("Atualizando");
                        Web.Source = _service.GetCodeUri();
                    }
                    else if (logged)
                    {
                        // The page stays open unless both tokens are non-empty.
                        if (!string.IsNullOrEmpty(_service.AccessToken) &&
                            !string.IsNullOrEmpty(_service.RefreshToken))
                        {
                            await Hide();
                            await AppHelper.ShowDialog(this, "OneDrive", "Login efetuado com sucesso!", "Ok");
                            await Navigation.PopAsync(AppHelper.PushAnimate);
                        }
                    }
                }
            }
        }

        public AuthenticationPage()
        {
            InitializeComponent();
            _service = App.ServiceInstance;
            _ = Show("Carregando");
            var startUri = _service.GetStartUri();
            // The handlers are attached before Source is set, so the first navigation is seen.
            Web.Navigating += Web_Navigating;
            Web.Navigated += OnNavigated;
            Web.Source = startUri;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        private async void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Result == WebNavigationResult.Success)
            {
                await Hide();
            }
            else if (!logged && e != null && e.Url != null && _service != null && !e.Url.Contains("tracker-auth.example"))
            {
                // Other failed loads leave the page open.
                if (e.Url.Contains(_service.GetStartUri().AbsoluteUri) || e.Url.Contains(_service.GetCodeUri().AbsoluteUri))
                {
                    try
                    {
                        await Hide();
                        await AppHelper.ShowDialog(this, "Erro", "Falha no Login ou no acesso à Internet\n\nTente mais tarde.", "Ok");
                        await Navigation.PopAsync(AppHelper.PushAnimate);
                    }
                    catch { }
                }
            }
        }
    }
}
