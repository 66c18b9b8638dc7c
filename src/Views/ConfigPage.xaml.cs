/*
 * Settings screen for the Android build: it loads stored preferences into switches, pickers and an
 * entry, and writes each change back through AppSettings. Some keys do more: they re-register push
 * with the main server and the alternate host, reschedule background jobs, switch the theme or
 * request battery-optimization exemption. The constructor fills the controls while stackLayout is
 * hidden; when loading sets the theme picker's index, that picker's handler reveals stackLayout
 * and pushes the page onto RemoteItemsPage's navigation. Switch and CPF handlers act only once
 * stackLayout is visible, so values assigned during loading are not saved again. The static
 * isCheckingBat flag carries a pending battery request from CheckBatteryAndroid to LoadData.
 */
using System;
using System.Threading.Tasks;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoTo.Helpers;
using RennoTo.Services;
using Android.Net;
using Android.Content;
using Android.OS;
using RennoTo.Droid;
using static RennoTo.Helpers.AppHelper;
using static RennoTo.Helpers.HelperClass;
using Android.Provider;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : BasePage
    {
        /// <summary>
        /// Static, so it outlives this page instance. CheckBatteryAndroid sets it to its msgf
        /// argument when it opens the system exemption request, and LoadData clears it after
        /// reporting a denial.
        /// </summary>
        private static bool isCheckingBat = false;
        /// <summary>
        /// Full reset, run only when ShowDialog returns false. It deletes the stored packages of
        /// the three kinds passed to DelEncomendas (0, 1 and 2) and all configuration. The UI lists
        /// are cleared and the server is told only when deletions 0, 1 and the config deletion all
        /// report success; the result of DelEncomendas(2) does not gate the reset.
        /// </summary>
        private async void Handle_DelClicked(object sender, EventArgs e)
        {
            if (!await ShowDialog(this, "Remover Dados", "Gostaria de limpar todos os dados do App?\n\nIsso removerá todas as encomendas e redefinirá as configurações.", "CANCELAR", "LIMPAR TUDO"))
            {
                // The push id is read before DelAllConfig runs, so the disable request below can
                // still name this device after the settings are gone.
                string pushId = AppSettings.get("PushUserID", string.Empty);
                var r1 = AppSettings.DelEncomendas(0);
                var r2 = AppSettings.DelEncomendas(1);
                AppSettings.DelEncomendas(2);
                var r4 = AppSettings.DelAllConfig();
                if (r1 && r2 && r4)
                {
                    // The page change and the clearing of both in-memory lists keep the visible
                    // lists in step with the now empty storage.
                    ChangePage(0);
                    RemoteItemsPage.GetItems().Clear();
                    ItemsEntreguePage.GetItems().Clear();

                    string r = "false";
                    // The same disable payload goes to both servers. SwitchPushRemote runs only
                    // when both replies are exactly the string "true"; a timeout or any other
                    // reply skips it, and the success dialog still appears.
                    var rest = HelperClass.JsonEncode(new ChangeEncReq { upid = pushId, Enabled = false, version = 16 });
                    r = await new DownloadString().ClientDownloadWeb(rest, "chg", 6000);
                    string r6 = await new DownloadString().ClientDownloadWeb(rest, "chg", 6000, "https://alt.tracking.example");
                    if (r == "true" && r6 == "true")
                    {
                        _ = await AppSettings.SwitchPushRemote();
                    }
                    await ShowDialog(this, "Dados removidos", "Todas as encomendas e configurações foram redefinidas para o padrão inicial.", "ENTENDI");
                    await Navigation.PopAsync(PushAnimate);
                }
            }
        }

        /// <summary>
        /// Resets configuration only and keeps stored packages. The push-disable request is still
        /// sent to both servers, and the replies are ignored, because push settings are part of
        /// what was cleared.
        /// </summary>
        private async void Handle_DelSettingsClicked(object sender, EventArgs e)
        {
            if (!await ShowDialog(this, "Remover Dados", "Gostaria de limpar todas as configurações do App?\n\nIsso não removerá as encomendas, apenas redefinirá as configurações para o padrão.", "CANCELAR", "LIMPAR CONFIG."))
            {
                string pushId = AppSettings.get("PushUserID", string.Empty);
                if (AppSettings.DelAllConfig())
                {
                    var rest = HelperClass.JsonEncode(new ChangeEncReq { upid = pushId, Enabled = false, version = 16 });
                    await new DownloadString().ClientDownloadWeb(rest, "chg", 5000);
                    await new DownloadString().ClientDownloadWeb(rest, "chg", 5000, "https://alt.tracking.example");
                    await ShowDialog(this, "Configurações removidas", "Todas as configurações foram redefinidas para o padrão.", "ENTENDI");
                    ChangePage(0);
                    await Navigation.PopAsync(PushAnimate);
                }
            }
        }

        /// <summary>
        /// Posts a test notification with id -100 and then opens the closest system notification
        /// settings for this app. On Android O and later it opens the channel settings, for the
        /// high channel when VibrarNotificar is true and the low channel otherwise. On Lollipop
        /// through Nougat it opens the app notification page with app_package and app_uid extras,
        /// and on KitKat the app details page. Exceptions are only logged.
        /// </summary>
        private void Handle_Clicked_Notification(object sender, EventArgs e)
        {
            try
            {
                new NotificationActivity().AddNotification(-100, "Configurando as Notificações", "Notificação de testes do Rastreador de Encomendas", "000", Android.App.Application.Context);
                Intent intent = new Intent();
#pragma warning disable XA0118 // Default value not valid for this build target
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
#pragma warning restore XA0118 // Default value not valid for this build target
                {
                    intent.SetAction(Settings.ActionChannelNotificationSettings);
                    intent.PutExtra(Settings.ExtraAppPackage, Android.App.Application.Context.ApplicationInfo.PackageName);
                    intent.PutExtra(Settings.ExtraChannelId, AppSettings.get("VibrarNotificar", true) ? NotificationActivity.ChannelHighID : NotificationActivity.ChannelLowID);
                }
#pragma warning disable XA0118 // Default value not valid for this build target
                else if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
#pragma warning restore XA0118 // Default value not valid for this build target
                {
                    intent.SetAction(Settings.ActionAppNotificationSettings);
                    intent.PutExtra("app_package", Android.App.Application.Context.ApplicationInfo.PackageName);
                    intent.PutExtra("app_uid", Android.App.Application.Context.ApplicationInfo.Uid);
                }
                else if (Build.VERSION.SdkInt == BuildVersionCodes.Kitkat)
                {
                    intent.SetAction(Settings.ActionApplicationDetailsSettings);
                    intent.AddCategory(Intent.CategoryDefault);
                    intent.SetData(Android.Net.Uri.Parse("package:" + Android.App.Application.Context.ApplicationInfo.PackageName));
                }
                MainActivity.Instance.StartActivity(intent);

            }
#pragma warning disable RCS1075 // Avoid empty catch clause that catches System.Exception.
            catch (Exception ex)
            {
                HelperClass.Log("ConfigPage Exception: " + ex.Message);
            }
#pragma warning restore RCS1075 // Avoid empty catch clause that catches System.Exception.
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Shared handler for the settings switches. Each switch's BindingContext holds its
        /// settings key, and branches are picked by substring match on that key. If the
        /// BindingContext is not a string, the as-cast yields null, Contains throws, and the
        /// exception is logged.
        /// </summary>
        private async void Handle_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // The handler is skipped while stackLayout is hidden, so LoadData's assignments to
                // IsToggled do not save values or trigger server calls.
                if (stackLayout.IsVisible)
                {
                    if (sender is Switch cb)
                    {
                        // This branch does not return. Execution continues to the theme check and
                        // then to the general else branch, which writes the same key again.
                        if ((cb.BindingContext as string).Contains("TryAutoCheck"))
                        {
                            AppSettings.set("TryAutoCheck", cb.IsToggled);
                            if (cb.IsToggled)
                            {
                                await ShowDialog(this, "Sobre a detecção de novas encomendas",
                                    "A detecção automática de novas encomendas funciona com o Mercado Livre, Transfolha e algumas transportadoras/sistemas que suportam a pesquisa por CPF/CNPJ, como SSW, Sequoia e GFL. Seguem algumas observações:" +
                                    "\n\n1 - Para a Transfolha, selecione esta na lista de transportadoras, preencha os dados de login e faça uma pesquisa inicial." +
                                    "\n\n2 - Para o Mercado Livre, faça o login e uma primeira sincronização pela guia \"Sincronizar\" do App." +
                                    "\n\n3 - Para a busca de encomendas pelo CPF/CNPJ, preencha este dado no local indicado na tela Configurações, usando apenas números." +
                                    "\n\nA detecção automática de encomendas somente executará quando o App for aberto, com intervalos de 6 horas entre as verificações." +
                                    "\n\nEste é uma funcionalidade em teste (Beta), e poderá causar certa lentidão nas atualizações quando executada. Caso tenha notado problemas, entre em contato via menu \"Reportar Problemas\"." +
                                    "\n\nEsta funcionalidade poderá ser modificada ou até mesmo desativada no decorrer do desenvolvimento do App, sem prévio aviso.",
                                    "ENTENDI");
                            }
                        }
                        // The dark-theme switch is applied only when its state differs from the
                        // stored value, which keeps a redundant event from reapplying the theme.
                        if ((cb.BindingContext as string).Contains("cbTemaEscuro"))
                        {
                            ResourceDictionary res = Application.Current.Resources;
                            if (cb.IsToggled != AppSettings.get<bool>(cb.BindingContext as string, false))
                            {
                                AppSettings.set(cb.BindingContext as string, cb.IsToggled);
#pragma warning disable XA0118 // Default value not valid for this build target
                                // On Android Q and later the switch inverts the system theme
                                // rather than forcing dark. If the system is Light and the switch
                                // is on, DARK is applied; if the switch is off, the theme follows
                                // the system. Below Q the switch maps directly to DARK or LIGHT.
                                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
#pragma warning restore XA0118 // Default value not valid for this build target
                                {
                                    var requestedTheme = Application.Current.RequestedTheme;
                                    if (cb.IsToggled) { AppTheme.SetTheme(requestedTheme == OSAppTheme.Light ? Theme.DARK : Theme.LIGHT); } //applying toggled theme
                                    else { AppTheme.SetTheme(requestedTheme == OSAppTheme.Dark ? Theme.DARK : Theme.LIGHT); }
                                }
                                else
                                {
                                    AppTheme.SetTheme(cb.IsToggled ? Theme.DARK : Theme.LIGHT);
                                }
                            }
                            else
                            {
                                AppSettings.set(cb.BindingContext as string, cb.IsToggled);
                            }
                        }
                        else
                        {
                            // Every key other than the theme key is stored first, so the branches
                            // below read the new value.
                            AppSettings.set(cb.BindingContext as string, cb.IsToggled);
                            #region push
                            // Turning push-only on also turns notifications on, and that change
                            // re-enters this handler through the notifications branch. Push is
                            // then disabled on both servers, and the replies are ignored. It is
                            // re-enabled through SwitchPushRemote only when the switch is on.
                            // Background jobs are cancelled and rescheduled because the push mode
                            // changes what they must do.
                            if ((cb.BindingContext as string).Contains("PushNotificationsOnly"))
                            {
                                AppSettings.set("PushNotificationsOnly", cb.IsToggled);
                                if (cb.IsToggled) { cbAtivarNotificacoes.IsToggled = cb.IsToggled; }

                                string pushId = AppSettings.get("PushUserID", string.Empty);
                                var rest = HelperClass.JsonEncode(new ChangeEncReq { upid = pushId, Enabled = false, version = 16 });
                                _ = await new DownloadString().ClientDownloadWeb(rest, "chg", 7000);
                                _ = await new DownloadString().ClientDownloadWeb(rest, "chg", 7000, "https://alt.tracking.example");

                                if (cb.IsToggled) { _ = await AppSettings.SwitchPushRemote(); }
                                MyJobService.CancelAllJobs(MainActivity.Instance);
                                MainActivity.ScheduleBGTask(MainActivity.Instance);
                            }
                            #endregion
                            #region desativarQuant
                            if ((cb.BindingContext as string).Contains("DesativarIndicadoresQuantitativos"))
                            {
                                await ShowDialog(this, "Reinicie o App", "Reinicie o App manualmente ao Ativar ou Desativar esta opção para que as alterações sejam aplicadas.", "ENTENDI");
                            }
                            #endregion
                            #region cbAtivarNotificacoes
                            // Turning notifications off turns push-only off too, which re-enters
                            // this handler through the PushNotificationsOnly path and sends the
                            // server requests there. Turning them on leaves push-only as it is, so
                            // push-only can turn them on.
                            if ((cb.BindingContext as string).Contains("cbAtivarNotificacoes"))
                            {
                                if (!cb.IsToggled)
                                {
                                    PushOnly.IsToggled = false;
                                    await ShowDialog(this, "Sobre as Notificações", "Se desativar as notificações, você não receberá alerta das movimentações, e apenas visualizará as atualizações das encomendas após abrir o App manualmente." +
                                        "\n\nOBS: Encomendas com novas movimentações possuem uma borda destacada.", "ENTENDI");
                                }
                                else
                                {
                                    await CheckBatteryAndroid(this, true);
                                }
                            }
                            #endregion
                            #region cbServidorAlternativo
                            if ((cb.BindingContext as string).Contains("ServidorAlternativo"))
                            {
                                _ = await UpdateAltServer(this);
                            }
                            #endregion


                        }
                        // The vibration switch is usable only while notifications are on. This
                        // runs after every handled toggle, including one caused by push-only
                        // turning notifications on.
                        VibrarNotificar.IsEnabled = cbAtivarNotificacoes.IsToggled;
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("Config.Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the push-disable request to both servers whether or not ServidorAlternativo is on,
        /// and calls SwitchPushRemote only when both replies are "true". Its result becomes the
        /// return value. If that result is false while ServidorAlternativo is set, the setting is
        /// cleared. For example, primary "true" and alternate timing out gives ret false, so the
        /// option is switched off and, when showdlg is set, explained. The dialogs appear only when
        /// showdlg is true.
        /// </summary>
        internal static async Task<bool> UpdateAltServer(Page page, bool showdlg = true)
        {
            bool ret = false;
            string pushId = AppSettings.get("PushUserID", string.Empty);
            if (AppSettings.get("ServidorAlternativo", false))
            {
                if (showdlg) { await AppHelper.ShowDialog(page, "Servidor Alternativo", "Ao ativar esta opção, usaremos um servidor exclusivo para usuários Premium.\n\nEste servidor será responsável pelas atualizações de algumas transportadoras.\n\nAs notificações Push também serão processadas no servidor alternativo.", "ENTENDI"); }
            }

            var rest = HelperClass.JsonEncode(new ChangeEncReq { upid = pushId, Enabled = false, version = 16 });
            string r = await new DownloadString().ClientDownloadWeb(rest, "chg", 6000);
            string r6 = await new DownloadString().ClientDownloadWeb(rest, "chg", 6000, "https://alt.tracking.example");

            if (r == "true" && r6 == "true")
            {
                ret = await AppSettings.SwitchPushRemote();
            }
            if (ret == false && AppSettings.get("ServidorAlternativo", false))
            {
                AppSettings.set("ServidorAlternativo", false);
                if (showdlg) { await AppHelper.ShowDialog(page, "Servidor Dedicado", "Não foi possível ativar o Servidor Dedicado no momento. Verifique sua conexão à Internet e tente novamente mais tarde, acessando as configurações do App.", "ENTENDI"); }
            }

            return ret;
        }

        /// <summary>
        /// On Android M and later, checks whether the app is exempt from battery optimization. If
        /// it is not, it optionally explains why, then starts the system request with
        /// MY_IGNORE_OPTIMIZATION_REQUEST. Below M, and when already exempt, it only shows a
        /// message, and only when msgf is true. Exceptions are logged and swallowed.
        /// </summary>
        public static async Task CheckBatteryAndroid(Page page, bool msgf = false)
        {
            try
            {
                Intent intent = new Intent();
                string manufacturer = Build.Manufacturer;
#pragma warning disable XA0118 // Default value not valid for this build target
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
#pragma warning restore XA0118 // Default value not valid for this build target
                {
                    var powerManager = (PowerManager)MainActivity.Instance.GetSystemService(Context.PowerService);
                    bool isIgnoringOptimizations = powerManager.IsIgnoringBatteryOptimizations(MainActivity.Instance.PackageName);
                    if (!isIgnoringOptimizations)
                    {
                        if (msgf) { await ShowDialog(page, "IMPORTANTE", "Para o funcionamento adequado do aplicativo, será necessário permitir sua execução em segundo plano.\n\nIsso irá garantir que as atualizações automáticas e as notificações ocorram com menor interferência do sistema.\n\nOBS: Se a permissão não for concedida, as atualizações e notificações poderão não ocorrer.", "ENTENDI"); }

                        intent.SetAction(Settings.ActionRequestIgnoreBatteryOptimizations);
                        intent.SetData(Android.Net.Uri.Parse("package:" + MainActivity.Instance.PackageName));
                        MainActivity.Instance.StartActivityForResult(intent, Constants.MY_IGNORE_OPTIMIZATION_REQUEST);
                        // Remembering msgf lets a later LoadData report a denial only when this
                        // request came from an interactive check.
                        isCheckingBat = msgf;
                    }
                    else
                    {
                        if (msgf) { await ShowDialog(page, "Otimização de Bateria", "As permissões necessárias já estão ativas no seu dispositivo.", "OK"); }
                    }
                }
                else
                {
                    if (msgf) { await ShowDialog(page, "Informação", "A otimização de bateria não é necessária no seu dispositivo.", "OK"); }
                }

            }
            catch (Exception ex)
            {
                HelperClass.Log("Check Battery Check Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns false only on Android M or later when the app is not exempt from battery
        /// optimization. Below M, and when the check throws, it returns true.
        /// </summary>
        public static bool CheckBatteryAndroidStatus()
        {
            bool retorno = true;
            try
            {
                Intent intent = new Intent();
                string manufacturer = Build.Manufacturer;
#pragma warning disable XA0118 // Default value not valid for this build target
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
#pragma warning restore XA0118 // Default value not valid for this build target
                {
                    var powerManager = (PowerManager)MainActivity.Instance.GetSystemService(Context.PowerService);
                    bool isIgnoringOptimizations = powerManager.IsIgnoringBatteryOptimizations(MainActivity.Instance.PackageName);
                    if (!isIgnoringOptimizations)
                    {
                        retorno = false;
                    }
                }

            }
            catch (Exception ex)
            {
                HelperClass.Log("Check Battery Check Exception: " + ex.Message);
            }
            return retorno;
        }

        /// <summary>
        /// Runs from the constructor. While stackLayout is hidden it copies each stored setting
        /// into its control, with the listed defaults such as notifications on and push-only off.
        /// If stackLayout is already visible, it instead follows up a pending battery request.
        /// </summary>
        private void LoadData()
        {
            if (!stackLayout.IsVisible)
            {
                try
                {
                    labelLoad.IsVisible = true;

                    if (HelperClass.OneDriveAvailable)
                    {
                        cbEnviarOneDrive.IsToggled = AppSettings.get("cbEnviarOneDrive", false);
                    }
                    else
                    {
                        stOneDrive.IsVisible = false;
                    }

                    cbAtivarNotificacoes.IsToggled = AppSettings.get("cbAtivarNotificacoes", true);
                    IgnoreCorreiosCheck.IsToggled = AppSettings.get("IgnoreCorreiosCheck", false);
                    PushOnly.IsToggled = AppSettings.get("PushNotificationsOnly", false);
                    push.IsVisible = true;
                    pickerMove.SelectedIndex = AppSettings.get("MoverFinalizadasPckr", 1);
                    cbTryAutoCheck.IsToggled = AppSettings.get("TryAutoCheck", false);
                    AtivarDialog.IsToggled = AppSettings.get("AtivarDialog", false);
                    ServidorAlternativo.IsToggled = AppSettings.get("ServidorAlternativo", false);
                    DesativarIndicadoresQuantitativos.IsToggled = AppSettings.get("DesativarIndicadoresQuantitativos", false);
                    CPFCNPJ.Text = AppSettings.get("CPFCNPJ", "");

                    // Trial users see the auto-detect, dialog and server options but cannot change
                    // them.
                    stackDetect.IsEnabled = !AppHelper.IsTrial;
                    stackDialog.IsEnabled = !AppHelper.IsTrial;
                    stackServer.IsEnabled = !AppHelper.IsTrial;
                    stackIgnoreCorreiosCheck.IsVisible = false;
                    vibrar.IsVisible = true;
                    VibrarNotificar.IsToggled = AppSettings.get("VibrarNotificar", true);
                    VibrarNotificar.IsEnabled = cbAtivarNotificacoes.IsToggled;
#pragma warning disable XA0118 // Default value not valid for this build target
                    // The update-interval picker is shown only from Lollipop MR1 upward. Setting
                    // its index can fire pckMinutes_SelectedIndexChanged, which has no visibility
                    // guard and reschedules jobs.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.LollipopMr1)
#pragma warning restore XA0118 // Default value not valid for this build target
                    {
                        updateIntervall.IsVisible = true;
                        pickerIntervalo.SelectedIndex = AppSettings.get("AndroidIntervaloFGTask", 1);
                    }
#pragma warning disable XA0118 // Default value not valid for this build target
                    // Picker options differ by API level, but both read the same "Tema" index.
                    // Index 1 means Light on Q and later and Dark below Q;
                    // cbTemaEscuro_SelectedIndexChanged applies the matching mapping.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Q) //API 29
#pragma warning restore XA0118 // Default value not valid for this build target
                    {
                        pickerTema.Items.Add("Padrão do sistema");
                        pickerTema.Items.Add("Claro");
                        pickerTema.Items.Add("Escuro");
                        pickerTema.SelectedIndex = AppSettings.get("Tema", 0);
                    }
                    else //lower
                    {
                        pickerTema.Items.Add("Claro");
                        pickerTema.Items.Add("Escuro");
                        pickerTema.SelectedIndex = AppSettings.get("Tema", 0);
                    }
                }
                catch (Exception ex)
                {
                    HelperClass.Log("Config.Exception #2: " + ex.Message);
                }
            }
            else
            {
                // Reports a denial once, when the last request was interactive and the app is
                // still not exempt. The flag is cleared only in that case, so an exemption that
                // was granted leaves it set.
                if (isCheckingBat)
                {
                    if (!CheckBatteryAndroidStatus())
                    {
                        isCheckingBat = false;
                        // The dialog task is discarded, so LoadData does not wait for the user.
                        _ = ShowDialog(this, "Execução em segundo Plano Negada", "As atualizações e notificações poderão não ocorrer automaticamente." +
                                "\n\nAtive essa opção quando conveniente tocando em \"VERIFICAR CONFIGURAÇÕES DE BATERIA\" nas configurações do aplicativo.", "ENTENDI");
                    }
                }
            }
            HelperClass.SendView("ConfigPage");
        }

        public ConfigPage()
        {
            InitializeComponent();
            LoadData();
        }

        /// <summary>
        /// Posts the test notification again each time the page is left.
        /// </summary>
        protected override void OnDisappearing()
        {
            new NotificationActivity().AddNotification(-100, "Configurando as Notificações", "Notificação de testes do Rastreador de Encomendas", "000", Android.App.Application.Context);
        }

        /// <summary>
        /// Stores the theme index and applies it. On Q and later: 0 follows the system
        /// (UserAppTheme is reset first, so RequestedTheme reports the device theme), 1 is Light
        /// and 2 is Dark. For example, index 0 on a Dark device applies DARK. Below Q: 0 is Light
        /// and anything else is Dark.
        /// </summary>
        private async void cbTemaEscuro_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            if (picker.SelectedIndex != -1)
            {
                AppSettings.set("Tema", picker.SelectedIndex);
#pragma warning disable XA0118 // Default value not valid for this build target
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
#pragma warning restore XA0118 // Default value not valid for this build target
                {
                    if (picker.SelectedIndex == 0)
                    {
                        Application.Current.UserAppTheme = OSAppTheme.Unspecified;
                    }
                    var requestedTheme = Application.Current.RequestedTheme;
                    AppTheme.SetTheme(picker.SelectedIndex == 0 ? requestedTheme == OSAppTheme.Dark ? Theme.DARK : Theme.LIGHT : picker.SelectedIndex == 1 ? Theme.LIGHT : Theme.DARK);
                }
                else
                {
                    AppTheme.SetTheme(picker.SelectedIndex == 0 ? Theme.LIGHT : Theme.DARK);
                }
                // On first load this handler ends page setup: it hides the loading label, shows
                // the content, waits briefly and pushes this page. From that point the other
                // handlers start saving.
                if (!stackLayout.IsVisible)
                {
                    labelLoad.IsVisible = false;
                    stackLayout.IsVisible = true;
                    await HelperClass.Sleep(120);
                    await RemoteItemsPage.remoteItemsPage.Navigation.PushAsync(this, PushAnimate);
                }
            }
            // Items are reloaded even when the index is -1, outside the selection check.
            await RemoteItemsPage.ReloadItems(true);
        }

        /// <summary>
        /// Saves the interval index, then cancels and reschedules background jobs so the new
        /// interval takes effect.
        /// </summary>
        private void pckMinutes_SelectedIndexChanged(object sender, EventArgs e)
        {
            AppSettings.set("AndroidIntervaloFGTask", pickerIntervalo.SelectedIndex);
            MyJobService.CancelAllJobs(MainActivity.Instance);
            MainActivity.ScheduleBGTask(MainActivity.Instance);
        }

        private void Button_TRACKING_Clicked(object sender, EventArgs e)
        {
        }

        private async void Button_CHECKClicked(object sender, EventArgs e)
        {
            // Runs the auto-start check interactively with the message flag set.
            await CheckAutoStart(this, true);
        }

        private async void Button_CHECK_BAT_Clicked(object sender, EventArgs e)
        {
            // Same interactive path used when notifications are switched on, so the user gets a
            // result dialog.
            await CheckBatteryAndroid(this, true);
        }

        /// <summary>
        /// Reloads the item list right away so finished packages are placed according to the new
        /// choice.
        /// </summary>
        private async void pickerMove_SelectedIndexChanged(object sender, EventArgs e)
        {
            AppSettings.set("MoverFinalizadasPckr", pickerMove.SelectedIndex);
            await RemoteItemsPage.ReloadItems(true);
        }

        /// <summary>
        /// Stores the document only when it validates as a CPF or a CNPJ and deletes the key
        /// otherwise. While typing, an incomplete number removes the stored value until the full
        /// valid number is entered. The visibility guard stops LoadData's assignment of the text
        /// from deleting or rewriting the key.
        /// </summary>
        private void CPF_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is Entry entry)
            {
                var CPF = entry.Text;
                if (stackLayout.IsVisible)
                {
                    if (HelperClass.IsCpf(CPF) || HelperClass.IsCnpj(CPF))
                    {
                        AppSettings.set("CPFCNPJ", CPF);
                    }
                    else
                    {
                        AppSettings.del("CPFCNPJ");
                    }
                }
            }
        }
    }
}
