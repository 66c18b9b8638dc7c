/*
 * Runs Google Drive sign-in inside a WebView. The constructor pulls the redirect URI out of the
 * given authorization URL and loads that URL, and Web_Navigating watches for the redirect that
 * carries the code. That redirect is cancelled and the code URL and redirect URI go to
 * GDriveService.GetTokens. A success or failure dialog is then shown and the page is popped. Hide
 * runs after each completed navigation.
 */
using System;
using RennoTo.Helpers;
using RennoTo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoTo
{
    public sealed partial class GAuthenticationPage : BasePage
    {
        string redir = "";
        GDriveService _service = new GDriveService();
        bool logged = false;

        public GAuthenticationPage(string url)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, true);

            try
            {
                Web.Navigating += Web_Navigating;
                Web.Navigated += OnNavigated;

                // 13 is the length of "redirect_uri=", so the substring runs up to "&scope="
                // without URL decoding. If either marker is absent, Substring may throw; the error
                // is then logged and no page loads.
                var start = url.IndexOf("redirect_uri=") + 13;
                var length = url.IndexOf("&scope=") - start;
                redir = url.Substring(start, length);

                Web.Source = new Uri(url);
            }
            catch(Exception ex)
            {
                HelperClass.Log($"GDrive Login Exception: {ex.Message}");
            }
        }

        async void Web_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("/auth?code=") && e.Url.StartsWith("http://"))
            {
                e.Cancel = true;

                // The flag keeps a repeated redirect from exchanging the code twice.
                if (!logged)
                {
                    logged = true;

                    if (await _service.GetTokens(e.Url, redir) && 
                        !string.IsNullOrEmpty(_service.AccessToken) && !string.IsNullOrEmpty(_service.RefreshToken))
                    {
                        await AppHelper.ShowDialog(this, "Google Drive", "Login efetuado com sucesso!", "Ok");
                    }
                    else
                    {
                        await AppHelper.ShowDialog(this, "Google Drive", "Falha no Login do Google.\n\nTente novamente mais tarde.", "Ok");
                    }

                    Handle_CloseClicked(sender, null);
                }
            }
        }

        async void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            await Hide();
        }

        void Handle_CloseClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
