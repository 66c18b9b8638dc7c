/*
 * Backs a sync settings page that lets the user log in to, log out of and synchronize tracked
 * parcels with three remote sources: a OneDrive service, a Google Drive service and a Mercado
 * Livre shipments account. Each source has a login button whose caption switches between "EFETUAR
 * LOGIN" and "REMOVER LOGIN". That caption is read back on click to decide between login and
 * logout, and each source also has a sync button that is enabled only while logged in. Sync
 * handlers restore remote items, reload the pending and finished item pages, save back where the
 * service allows, and then refresh the tab badges from the per-list totals in AppSettings. Status
 * text goes through the static SetStatus, which works only after the constructor has stored the
 * page in the static oneDrivePage field.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoTo.ViewModels;
using System.Linq;
using RennoTo.Helpers;
using System.Threading.Tasks;
using Xamarin.Essentials;

using RennoTo.Services;
using RennoTo.Models;
using RastreadorBasics.Shared.Plugins;
using Android.Webkit;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class OneDrivePage : BasePage
    {
        /// <summary>
        /// Creates the Mercado Livre client on the first call and returns the same instance
        /// afterwards, so token checks, syncs and OnAppearing all share one object.
        /// </summary>
        public MercadoLivreEnvios GetMercadoLivreEnvios()
        {
            if (mercadoLivreEnvios == null)
            {
                mercadoLivreEnvios = new MercadoLivreEnvios();
            }
            return mercadoLivreEnvios;
        }

        /// <summary>
        /// Disables both Mercado Livre buttons first. It then either reports that no local login
        /// exists, or validates the stored access and refresh tokens remotely; only a successful
        /// check re-enables sync. In both failure paths SetLoginStatusML(true) turns the login
        /// button back on but keeps the sync button hidden and disabled. Returns the result of
        /// CheckMLToken, or false without any network call when IsAuthenticate is false.
        /// </summary>
        async Task<bool> CheckMLLogin()
        {
            bool check = false;
            SetEnableML(false);
            if (!GetMercadoLivreEnvios().IsAuthenticate())
            {
                SetStatus("Usuário não autenticado");
                SetLoginStatusML(true);
            }
            else
            {
                // Missing tokens are read as empty strings rather than null.
                string AccessToken = AppSettings.get("MLAccessToken", string.Empty);
                string RefreshToken = AppSettings.get("MLRefreshToken",string.Empty);

                check = await GetMercadoLivreEnvios().CheckMLToken(AccessToken,RefreshToken);
                
                if (check)
                {
                    SetEnableML(true);
                    SetLoginStatusML(false);
                    SetStatus("Usuário autenticado no Mercado Livre.");
                }
                else
                {
                    SetStatus("Usuário não autenticado no Mercado Livre");
                    SetLoginStatusML(true);
                }

            }
            return check;
        }

        /// <summary>
        /// Chooses login or logout from the current caption: SetLoginStatusML writes "EFETUAR
        /// LOGIN" only in the logged-out state, and lower-casing makes the match ignore case.
        /// Exceptions from the web login flow are logged and otherwise swallowed, so they do not
        /// escape this async void handler.
        /// </summary>
        async void Handle_LoginMLClicked(object sender, EventArgs e)
        {
            await HelperClass.MakeNetworkHandler();
            if (loginBtnML.Text.ToLower().Contains("efetuar"))
            {
                if (await AppHelper.ShowDialog(this, "Login Mercado Livre", "Para adicionar encomendas do Mercado Livre ao rastreio, é necessário efetuar login e autorizar o App.", "Fazer o Login", "Cancelar"))
                {
                    try
                    {
                        await Start_ML_Login();

                    }
                    catch (Exception ex)
                    {
                        HelperClass.Log("AuthenticateAsync Exception: " + ex.Message + " -> " + ex.StackTrace);
                    }
                }
            }
            else
            {
                // The button labels are swapped here: "Cancelar" is the first button, so the data
                // is removed when ShowDialog returns false, which pairs with the "Remover Dados"
                // choice.
                if (!await AppHelper.ShowDialog(this, "Login Mercado Livre", "Os dados de login serão removidos, e será necessário efetuar um novo login para sincronizar dados. Continuar e Remover os dados?", "Cancelar", "Remover Dados"))
                {
                    LogoutML();
                    SetStatus("Usuário não autenticado no Mercado Livre");
                    SetLoginStatusML(true);
                }
            }
        }

        const string MLredirectUrl = "https://www.parcels-app.example/auth";
        const string MLstartPage = "https://auth.mercadolivre.com.br/authorization?response_type=code&client_id=YOUR_ML_CLIENT_ID";
        /// <summary>
        /// Token exchange URL; the literal $SERVER_GENERATED_AUTHORIZATION_CODE marker is replaced
        /// with the code returned by the browser login before the request is sent.
        /// </summary>
        internal readonly string MLgetTokenUrl = "https://api.mercadolibre.com/oauth/token?grant_type=authorization_code&client_id=YOUR_ML_CLIENT_ID&client_secret=YOUR_ML_CLIENT_SECRET&code=$SERVER_GENERATED_AUTHORIZATION_CODE&redirect_uri=https://www.parcels-app.example/auth";
        private MercadoLivreEnvios mercadoLivreEnvios;

        /// <summary>
        /// Runs the authorization-code login: opens the authorization page in a browser session
        /// marked as ephemeral, waits for the app's custom-scheme callback, then exchanges the
        /// returned code for tokens. On success, the tokens, user id and expiry time are stored in
        /// AppSettings, and the Mercado Livre buttons switch to the logged-in state. Each failure
        /// path logs its own marker and shows an error dialog without writing any setting.
        /// </summary>
        async Task Start_ML_Login()
        {
            await HelperClass.MakeNetworkHandler();

            var authResult = await Xamarin.Essentials.WebAuthenticator.AuthenticateAsync(
                new WebAuthenticatorOptions
                {
                    Url = new Uri(MLstartPage),
                    CallbackUrl = new Uri("rennoto://"),
                    PrefersEphemeralWebBrowserSession = true
                });

            // The callback's IdToken value is used as the authorization code; a null result or an
            // empty value leads to the "Null #3" branch.
            string code = authResult?.IdToken;
            if (!string.IsNullOrEmpty(code))
            {
                await HelperClass.MakeNetworkHandler();

                string url = MLgetTokenUrl.Replace("$SERVER_GENERATED_AUTHORIZATION_CODE", code);
                string result = await new DownloadString().DownloadStringML(url);
                if (!string.IsNullOrEmpty(result))
                {
                    // A new TokenObject is passed as the default value; a response without an
                    // access_token is treated as a failed exchange and logged in full.
                    TokenObject tk = HelperClass.JsonDecode<TokenObject>(result, new TokenObject());
                    if (!string.IsNullOrEmpty(tk.access_token))
                    {
                        AppSettings.set("MLAccessToken", tk.access_token);
                        AppSettings.set("MLRefreshToken", tk.refresh_token);
                        AppSettings.set("MLUserid", tk.user_id);
                        // Stores the absolute expiry time: with expires_in = 21600 at 10:00, the
                        // saved value is 16:00 the same day.
                        AppSettings.set("MLRefreshDate", DateTime.Now.AddSeconds(tk.expires_in));

                        SetEnableML(true);
                        SetLoginStatusML(false);

                        await AppHelper.ShowDialog(this, "Mercado Livre", "Login efetuado com sucesso!", "Ok", null);
                    }
                    else
                    {
                        HelperClass.Log("ML Tkn Error: " + result);
                        await AppHelper.ShowDialog(this, "Mercado Livre", "Erro ao receber autorização. Tente novamente em alguns instantes.", "Ok", null);
                    }
                }
                else
                {
                    HelperClass.Log("ML Tkn Null #1");
                    await AppHelper.ShowDialog(this, "Mercado Livre", "Erro ao receber autorização. Tente novamente em alguns instantes.", "Ok", null);
                }
            }
            else
            {
                HelperClass.Log("ML Tkn Null #3");
                await AppHelper.ShowDialog(this, "Mercado Livre", "Erro ao autenticar. Tente novamente em alguns instantes.", "Ok", null);
            }
        }

        /// <summary>
        /// Clears the stored tokens and user id, and empties the WebView cookie store, so the next
        /// login does not start from a saved web session.
        /// </summary>
        void LogoutML()
        {
            AppSettings.set("MLAccessToken", string.Empty);
            AppSettings.set("MLRefreshToken", string.Empty);
            AppSettings.set("MLUserid", string.Empty);
            ClearCookies();
        }

        /// <summary>
        /// Sets both buttons directly, without dispatching to the main thread as SetEnable and
        /// SetEnableGD do, so it has to be called from the UI thread.
        /// </summary>
        public void SetEnableML(bool status)
        {
            loginBtnML.IsEnabled = status;
            saveBtnML.IsEnabled = status;
        }

        /// <summary>
        /// Asks for confirmation, then runs the sync with messages on, which also starts the login
        /// flow when no valid login exists.
        /// </summary>
        async void Handle_SyncMLClicked(object sender, EventArgs e)
        {
            if (!await AppHelper.ShowDialog(this, "Sincronização", "Gostaria de sincronizar as encomendas do Mercado Livre localmente?", "Sincronizar", "Cancelar"))
            {
                return;
            }
            await StartSyncML(true);
        }

        /// <summary>
        /// Public entry point for Mercado Livre sync; showmsg is forwarded to SyncML and decides
        /// whether an unauthenticated call opens the login dialog or returns silently. The remote
        /// token check runs only when local credentials exist, so a logged-out user causes no
        /// network check here. The buttons are disabled during the sync and re-enabled afterwards
        /// whatever SyncML returns, and the badges are then refreshed from the stored totals.
        /// </summary>
        public async Task StartSyncML(bool showmsg)
        { 
            await HelperClass.MakeNetworkHandler();

            bool authenticate = GetMercadoLivreEnvios().IsAuthenticate();
            if (authenticate)
            {
                authenticate = await CheckMLLogin();
            }

            if (authenticate)
            {
                await HelperClass.Sleep(50);
                SetEnableML(false);

                // Pending items are reloaded only when SyncML returns true; the final status is
                // set either way.
                if (await GetMercadoLivreEnvios().SyncML(showmsg))
                {
                    SetStatus("Atualizando Encomendas Locais...");
                    await RemoteItemsPage.ReloadItems(true, true);
                }
                SetStatus("Sincronização finalizada com o Mercado Livre");
                SetEnableML(true);

                // Badge indexes 0, 1 and 2 are the pending, finished and web totals, matching the
                // order used by SaveEncs in the Google Drive sync.
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(RemoteItemsPage.remoteItemsPage, AppSettings.GetEncomendasTotal(0).ToString());
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(ItemsEntreguePage.itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(WebTracking.webTracking, AppSettings.GetEncomendasTotal(2).ToString());

            }
            else if (showmsg)
            {
                // Reuses the click handler with null arguments, which it never reads; the current
                // caption then decides between login and logout.
                Handle_LoginMLClicked(null, null);
            }
        }

        /// <summary>
        /// Switches the Mercado Livre controls between logged-out (login caption, sync hidden) and
        /// logged-in (remove caption in red, sync shown). The login button is left enabled in both
        /// states, and its text color follows the border color.
        /// </summary>
        public void SetLoginStatusML(bool login)
        {
            loginBtnML.Text = (login ? "EFETUAR LOGIN" : "REMOVER LOGIN");
            saveBtnML.IsVisible = !login;
            saveBtnML.IsEnabled = !login;
            loginBtnML.IsEnabled = true;
            loginBtnML.BorderColor = (login ? AppTheme.LookupColor("BoldTextColor") : Color.IndianRed);
            loginBtnML.TextColor = loginBtnML.BorderColor;
        }

        /// <summary>
        /// Login is handed to AuthenticationPage, which is pushed on the navigation stack. Logout
        /// clears cookies, awaits the service logout and resets the caption, with the same swapped
        /// dialog buttons as the Mercado Livre handler.
        /// </summary>
        async void Handle_Clicked(object sender, EventArgs e)
        {
            await HelperClass.MakeNetworkHandler();
            if (loginBtn.Text.ToLower().Contains("efetuar"))
            {
                if (await AppHelper.ShowDialog(this, "Login OneDrive", "Para Sincronizar encomendas usando o OneDrive, é necessário efetuar login e autorizar o App.\n\nSó utilizaremos a pasta \"RastreioCorreios\" do seu OneDrive.", "Fazer o Login", "Cancelar"))
                {
                    await Navigation.PushAsync(new AuthenticationPage());
                }
            }
            else
            {
                if (!await AppHelper.ShowDialog(this, "Login OneDrive", "Os dados de login do seu OneDrive serão removidos, e será necessário efetuar login novamente para poder sincronizar dados. Continuar e Remover os dados?", "Cancelar", "Remover Dados"))
                {
                    ClearCookies();
                    await App.ServiceInstance.Logout();
                    SetLoginStatus(true);

                }
            }

        }

        /// <summary>
        /// Restore's result picks the path. A positive count or zero both reload pending items and
        /// save the merged set back. Only a positive count passes true as the first reload flag and
        /// later reloads the finished list. Any other value only sets a failure status and skips
        /// the save, but the buttons are still re-enabled.
        /// </summary>
        async void Handle_SyncClicked(object sender, EventArgs e)
        {
            await HelperClass.MakeNetworkHandler();
            if (!await AppHelper.ShowDialog(this, "Sincronização", "Gostaria de sincronizar as encomendas locais com as existentes no OneDrive?\n\nOBS: Suas encomendas locais serão combinadas com as existentes no OneDrive e uma nova cópia será salva.", "Sincronizar", "Cancelar"))
            {
                return;
            }
            if (App.ServiceInstance.CheckAuthenticate())
            {
                // Refreshes the login state shown on the buttons before the restore starts.
                await CheckLogin();
                await HelperClass.Sleep(200);
                saveBtn.IsEnabled = false;

                int ret = await App.ServiceInstance.Restore();
                if (ret > 0)
                {
                    SetStatus("Atualizando Pendentes...");
                    await RemoteItemsPage.ReloadItems(true, true);

                    SetStatus("Salvando encomendas no OneDrive...");
                    await App.ServiceInstance.Save();
                    SetStatus("Sincronização com o OneDrive finalizada com sucesso.");
                    await AppHelper.ShowDialog(this, "Backup", ret + " encomendas foram sincronizadas com o OneDrive.\n\nSincronização finalizada com sucesso.", "OK", null);
                }
                else if (ret == 0)
                {
                    SetStatus("Atualizando Pendentes...");
                    await RemoteItemsPage.ReloadItems(false, true);

                    SetStatus("Salvando encomendas no OneDrive...");
                    await App.ServiceInstance.Save();
                    SetStatus("Sincronização com o OneDrive finalizada com sucesso.");

                    // The reported count is the pending plus finished totals, e.g. 4 pending and 7
                    // finished gives "11 encomendas"; web items (index 2) are not included.
                    await AppHelper.ShowDialog(this, "Backup", (AppSettings.GetEncomendasTotal(0) + AppSettings.GetEncomendasTotal(1)) + " encomendas foram enviadas ao OneDrive.\n\nSincronização finalizada.", "OK", null);
                }
                else
                {
                    SetStatus("Não foi possível finalizar a sincronização no momento.");
                }

                // Finished items are reloaded only after a positive restore and only when that
                // list already has entries.
                if (ret > 0 && ItemsEntreguePage.GetItems().Any())
                {
                    SetStatus("Atualizando Finalizadas...");
                    await ItemsEntreguePage.ReloadItems();
                    SetStatus("Sincronização finalizada.");
                }

                await HelperClass.Sleep(200);
                // Runs on every path inside the authenticated branch, including a failed restore,
                // so the sync button is visible and enabled again.
                SetEnable(true);
                await HelperClass.Sleep(50);
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(RemoteItemsPage.remoteItemsPage, AppSettings.GetEncomendasTotal(0).ToString());
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(ItemsEntreguePage.itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(WebTracking.webTracking, AppSettings.GetEncomendasTotal(2).ToString());

            }
        }

        /// <summary>
        /// Hides the Google Drive controls when the OS major version is below 8 (7.1 hides them,
        /// 8.0 shows them). It then stores this instance in the static field that SetStatus relies
        /// on; a later instance replaces it.
        /// </summary>
        public OneDrivePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            if(DeviceInfo.Version.Major < 8) GDriveGrid.IsVisible = false;
            Title = "Sincronizar";
            oneDrivePage = this;
        }

        /// <summary>
        /// Dispatches the OneDrive button changes to the main thread, so it can be called from
        /// continuations such as the one after CheckLogin's background task.
        /// </summary>
        public void SetEnable(bool status)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                loginBtn.IsEnabled = status;
                saveBtn.IsVisible = status;
                saveBtn.IsEnabled = status;
            });
        }

        /// <summary>
        /// Checks locally first and returns at once, with no network call, when the service holds
        /// no login. Otherwise the remote status check runs on a thread-pool task; its result is
        /// captured in ret and read only after that task is awaited. On failure the caption goes
        /// back to login and no status message is set.
        /// </summary>
        public async Task CheckLogin()
        {
            if(!App.ServiceInstance.CheckAuthenticate())
            {
                SetEnable(false);
                SetLoginStatus(true);
                return;
            }
            bool ret = false;
            SetStatus("Verificando login no OneDrive...");
            await Task.Run(async () => { ret = await App.ServiceInstance.CheckAuthStatus(); });
            if (ret)
            {
                SetEnable(true);
                SetLoginStatus(false);
                SetStatus("Usuário autenticado no OneDrive.");
            }
            else
            {
                SetEnable(false);
                SetLoginStatus(true);
            }
        }

        /// <summary>
        /// Same layout rules as SetLoginStatusML, applied to the OneDrive buttons but dispatched to
        /// the main thread.
        /// </summary>
        void SetLoginStatus(bool login)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                loginBtn.Text = (login ? "EFETUAR LOGIN" : "REMOVER LOGIN");
                saveBtn.IsVisible = !login;
                saveBtn.IsEnabled = !login;
                loginBtn.IsEnabled = true;
                loginBtn.BorderColor = (login ? AppTheme.LookupColor("BoldTextColor") : Color.IndianRed);
                loginBtn.TextColor = loginBtn.BorderColor;
            });
        }

        /// <summary>
        /// Google Drive login runs through the service's Autenticar with this page. Logout clears
        /// cookies, calls the service logout without awaiting it and resets the caption, again
        /// proceeding when the dialog returns false.
        /// </summary>
        public async void Handle_GClicked(object sender, EventArgs e)
        {
            await HelperClass.MakeNetworkHandler();
            if (loginBtnG.Text.ToLower().Contains("efetuar"))
            {
                if (await AppHelper.ShowDialog(this, "Login Google Drive", "Para Sincronizar encomendas usando o Google Drive, é necessário efetuar login e autorizar o App.\n\nSó utilizaremos a pasta de aplicação do seu Google Drive. Esta pasta é restrita apenas ao App.", "Fazer o Login", "Cancelar"))
                {
                    await App.GDServiceInstance.Autenticar(this);
                }
            }
            else
            {
                if (!await AppHelper.ShowDialog(this, "Login Google Drive", "Os dados de login do seu Google Drive serão removidos, e será necessário efetuar login novamente para poder sincronizar dados. Continuar e Remover os dados?", "Cancelar", "Remover Dados"))
                {
                    ClearCookies();
                    App.GDServiceInstance.Logout();
                    SetLoginStatusGD(true);
                }
            }
        }

        /// <summary>
        /// Autenticar also serves as the login check: a null result skips the restore but still
        /// refreshes the badges. A Restore value of zero or more continues: pending items are
        /// reloaded, each of the three lists is saved by index, and the per-list counts are summed
        /// (3 pending + 5 finished + 1 web gives 9 in the final message). Exceptions are logged,
        /// and the finally block re-enables the Google Drive buttons on every path.
        /// </summary>
        async void Handle_GSyncClicked(object sender, EventArgs e)
        {
            await HelperClass.MakeNetworkHandler();
            if (!await AppHelper.ShowDialog(this, "Sincronização", "Gostaria de sincronizar as encomendas locais com as existentes no Google Drive?\n\nOBS: Suas encomendas locais serão combinadas com as existentes no Google Drive e uma nova cópia será salva.", "Sincronizar", "Cancelar"))
            {
                return;
            }
            try
            {
                if (await App.GDServiceInstance.Autenticar(this) != null)
                {
                    bool updateFin = false;
                    await HelperClass.Sleep(50);
                    saveBtnG.IsEnabled = false;

                    
                    int ret = await App.GDServiceInstance.Restore();
                    if (ret > -1)
                    {
                        // A positive count is shown before reloading; with zero, the previous
                        // status stays until the save messages replace it.
                        if(ret > 0) SetStatus($"{ret} encomendas foram salvas localmente.\nAtualizando Pendentes...");
                        updateFin = true;
                        await RemoteItemsPage.ReloadItems(true, true);
                        SetStatus("Salvando Pendentes...");
                        int retval = await App.GDServiceInstance.SaveEncs(0);

                        SetStatus("Salvando Finalizadas...");
                        retval += await App.GDServiceInstance.SaveEncs(1);

                        SetStatus("Salvando Web...");
                        retval += await App.GDServiceInstance.SaveEncs(2);

                        SetStatus($"{retval} encomendas foram salvas no Google Drive.\nSincronização finalizada com sucesso.");
                        await AppHelper.ShowDialog(this, "Backup", $"{retval} encomendas foram salvas no Google Drive.\n\nSincronização finalizada com sucesso.", "OK", null);

                    }
                    else
                    {
                        SetStatus("Não foi possível sincronizar as encomendas do Google Drive no momento.\n\nTente novamente mais tarde.");
                        await AppHelper.ShowDialog(this, "Backup", "Não foi possível sincronizar as encomendas do Google Drive no momento.\n\nTente novamente mais tarde.", "OK", null);
                    }

                    // updateFin is set only by a non-negative restore, so a failed restore never
                    // reloads finished items; a null or empty finished list is also skipped.
                    if (updateFin && ItemsEntreguePage.GetItems() != null && ItemsEntreguePage.GetItems().Any())
                    {
                        SetStatus("Atualizando Finalizadas...");
                        await ItemsEntreguePage.ReloadItems();
                        SetStatus("Sincronização Finalizada.");
                    }
                }

                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(RemoteItemsPage.remoteItemsPage, AppSettings.GetEncomendasTotal(0).ToString());
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(ItemsEntreguePage.itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());
                Plugin.Badge.Abstractions.TabBadge.SetBadgeText(WebTracking.webTracking, AppSettings.GetEncomendasTotal(2).ToString());
            }
            catch (Exception ex)
            {
                HelperClass.Log($"Handle_GSyncClicked Exception: {ex.Message} - {ex.StackTrace}");
            }
            finally
            {
                SetEnableGD(true);
            }
        }

        /// <summary>
        /// Uses the Essentials main-thread dispatcher to apply the Google Drive button state, with
        /// the same effect as SetEnable has for OneDrive.
        /// </summary>
        public void SetEnableGD(bool status)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                loginBtnG.IsEnabled = status;
                saveBtnG.IsVisible = status;
                saveBtnG.IsEnabled = status;
            });
        }

        /// <summary>
        /// An empty refresh token counts as logged out and returns before any network call.
        /// Otherwise the CheckAuthStatus result, awaited on a thread-pool task, decides whether the
        /// Google Drive controls show the logged-in state.
        /// </summary>
        public async Task CheckLoginGD()
        {
            if(string.IsNullOrEmpty(App.GDServiceInstance.RefreshToken))
            {
                SetEnableGD(false);
                SetLoginStatusGD(true);
                return;
            }
            bool ret = false;
            SetStatus("Verificando login no Google Drive...");
            await Task.Run(async () => { ret = await App.ServiceInstance.CheckAuthStatus(); });
            if (ret)
            {
                SetEnableGD(true);
                SetLoginStatusGD(false);
                SetStatus("Usuário autenticado no Google Drive.");
            }
            else
            {
                SetEnableGD(false);
                SetLoginStatusGD(true);
            }
        }

        /// <summary>
        /// Same caption, visibility and color rules as the other two SetLoginStatus methods,
        /// applied to the Google Drive buttons on the main thread.
        /// </summary>
        public void SetLoginStatusGD(bool login)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                loginBtnG.Text = (login ? "EFETUAR LOGIN" : "REMOVER LOGIN");
                saveBtnG.IsVisible = !login;
                saveBtnG.IsEnabled = !login;
                loginBtnG.IsEnabled = true;
                loginBtnG.BorderColor = (login ? AppTheme.LookupColor("BoldTextColor") : Color.IndianRed);
                loginBtnG.TextColor = loginBtnG.BorderColor;
            });
        }

        /// <summary>
        /// Static so other classes can post progress text. It does nothing until a page instance
        /// exists and its label has been created, and exceptions raised while scheduling the update
        /// are swallowed. The text itself is applied on the main thread.
        /// </summary>
        public static void SetStatus(string txt)
        {
            try
            {
                if (oneDrivePage == null || oneDrivePage.labelInfo == null) return;
                MainThread.BeginInvokeOnMainThread(() => { oneDrivePage.labelInfo.Text = txt; });
            }
            catch { }
        }

        /// <summary>
        /// Releases the banner when the page is hidden; OnAppearing adds it or reloads it again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            HelperClass.DestroyAdMob(adMob, false);
        }

        /// <summary>
        /// Clears the Android WebView cookie store, both persistent and session cookies. Being
        /// static, it is shared by all three logout paths.
        /// </summary>
        public static void ClearCookies()
        {
            CookieManager cookieManager = CookieManager.Instance;
            cookieManager.RemoveAllCookie();
            cookieManager.RemoveSessionCookie();
            cookieManager.RemoveAllCookie();
        }

        public static OneDrivePage oneDrivePage;
        /// <summary>
        /// Sets up the banner for trial users and restores the switch. It then sets each provider's
        /// buttons from locally stored credentials only, with no remote token check, before
        /// recording the page view. The banner is added only when its container is empty, so
        /// repeated appearances reload the existing one instead of stacking new ones.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Shell.SetTabBarIsVisible(this, true);
            if (AppHelper.IsTrial)
            {
                if (adMob != null && adMob.Children != null && adMob.Children.Count == 0)
                {
                    adMob.IsVisible = true;
                    adMob.Children.Add(new AdControlView("YOUR_ADMOB_BANNER_UNIT_ID"));
                }
                else HelperClass.ReloadAdMob(adMob);
            }
            else adMob.IsVisible = false;

            // The handler is detached while the saved value is applied, so restoring the switch
            // does not write the setting back; detaching first also keeps a single subscription
            // across repeated appearances.
            MLAppEncs.Toggled -= MLAppEncs_Toggled;
            MLAppEncs.IsToggled = AppSettings.get("MLAddAllEncs", false);
            MLAppEncs.Toggled += MLAppEncs_Toggled;

            await HelperClass.MakeNetworkHandler();
            if (!App.ServiceInstance.CheckAuthenticate())
            {
                SetEnable(false);
                SetLoginStatus(true);
            }
            else
            {
                SetEnable(true);
                SetLoginStatus(false);
            }

            if (string.IsNullOrEmpty(App.GDServiceInstance.RefreshToken))
            {
                SetEnableGD(false);
                SetLoginStatusGD(true);
            }
            else
            {
                SetEnableGD(true);
                SetLoginStatusGD(false);
            }

            
            if (!GetMercadoLivreEnvios().IsAuthenticate())
            {
                SetEnableML(false);
                SetLoginStatusML(true);
            }
            else
            {
                SetEnableML(true);
                SetLoginStatusML(false);
            }

            
            HelperClass.SendView("SyncPage");
        }

        /// <summary>
        /// Saves the switch state on every change under the same key that OnAppearing reads, where
        /// false is the default.
        /// </summary>
        private void MLAppEncs_Toggled(object sender, ToggledEventArgs e)
        {
            AppSettings.set("MLAddAllEncs", MLAppEncs.IsToggled);
        }
    }
}
