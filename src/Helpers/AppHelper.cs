/*
 * Static helpers behind the package-tracking screens: dialogs, snack bars, text prompts, barcode
 * scanning, moving packages between lists, cloud-sync prompts, in-app purchase, interstitial ads
 * and notifications. Most flows share one pattern. A package is changed through AppSettings, the
 * bound list and tab badges are refreshed, then AskSaveOneDrive offers to upload through SaveDrive
 * and SaveGDrive. Dialogs go through ShowDialog, which picks the custom popup or the system alert
 * from the "AtivarDialog" setting and falls back to RemoteItemsPage.remoteItemsPage when no page
 * is given. Purchase state lives in the "BUY-STATE", "BUY-STATEB" and "LastCheckBuy" settings,
 * written by CheckBuyStatus, WasItemPurchased and MakeBuy and read by IsTrial, which gates ads and
 * the scanner.
 */
using Android.OS;
using Android.Views;
using Android.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.InAppBilling;
using ZXing.Net.Mobile.Forms;
using Rg.Plugins.Popup.Extensions;
using RennoTo.Views;
using RennoTo.Models;
using Plugin.Badge.Abstractions;
using System.Net;
using System.IO;
using Android.Runtime;
using RennoTo.Droid;
using MarcTron.Plugin;

namespace RennoTo.Helpers
{
    /// <summary>
    /// Holds no instance state: every member is static, so the fields below are shared by all
    /// screens and all threads that call in.
    /// </summary>
    public class AppHelper
    {
        /// <summary>
        /// Provider name shown in both sync questions. It names both services because
        /// AskSaveOneDrive uploads to whichever of them is authenticated.
        /// </summary>
        private static readonly string SERVNAME = "OneDrive/Google Drive";
        /// <summary>
        /// Animation flag passed to every PushAsync, PopAsync and PopPopupAsync here that takes
        /// one. It is static and writable, so changing it affects all later navigations app-wide.
        /// </summary>
        internal static bool PushAnimate = true;
        /// <summary>
        /// Treats a device as a phone when its screen diagonal is under 7 inches. Width and height
        /// in inches are pixels divided by DensityDpi, then combined with Pythagoras. Example:
        /// 1080x1920 at 480 dpi gives 2.25 by 4.0 inches, so sqrt(5.06 + 16) ≈ 4.59, which returns
        /// true. The value is recomputed on every read and is never cached.
        /// </summary>
        public static bool isMobile
        {
            get
            {
                try
                {
                    // MainActivity.Instance must already be set. If it is not, the exception lands
                    // in the catch below, which reports a phone.
                    var display = MainActivity.Instance.WindowManager.DefaultDisplay;

                    var displayMetrix = new Android.Util.DisplayMetrics();
                    display.GetMetrics(displayMetrix);

                    var widthInInches = displayMetrix.WidthPixels / (double)displayMetrix.DensityDpi;
                    var heightInInches = displayMetrix.HeightPixels / (double)displayMetrix.DensityDpi;

                    var screenInches = Math.Sqrt(Math.Pow(widthInInches, 2) + Math.Pow(heightInInches, 2));

                    // The 7-inch cutoff is the only place tablets are told apart. GetColumns
                    // builds its one- or two-column choice on this result.
                    return screenInches < 7;
                }
                catch
                {
                    // Any failure, such as a missing activity or display, falls back to the phone
                    // layout, so the UI never waits on this check.
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns true when a successful update (updatestatus 1) of a package with no sub-objects
        /// reports a carrier type other than Transportadora. With forceupdate, Atualiza is run
        /// first and the types are compared again, so the result is true only if they still differ
        /// afterwards. Without forceupdate it returns true at once. Example: type 3, Transportadora
        /// 5, and Atualiza leaves type 3, so true; if Atualiza sets type to 5, false. Any other
        /// status, or a package with objetos, returns false with no refresh.
        /// </summary>
        public static async Task<bool> CheckEncChangedType(TrackerViewObject obj, int Transportadora, bool forceupdate = true)
        {
            if (obj.updatestatus == 1 && obj.type != Transportadora && (obj.objetos == null || !obj.objetos.Any()))
            {
                if (obj.type != Transportadora)
                    HelperClass.Log("Adicionar: Transportadora mudou de " + Transportadora.ToString() + " para " + obj.type.ToString());
                // The refresh goes through a new CheckEncomendas built from App.PL, with false as
                // the second argument. It is awaited, so the comparison below sees any type it
                // wrote.
                if (forceupdate)
                    await (new CheckEncomendas(App.PL)).Atualiza(obj, false);
                return (obj.type != Transportadora || !forceupdate);
            }
            return false;
        }

        /// <summary>
        /// The returned task completes only when the snack bar closes, after its timer of 2000 ms
        /// by default. Callers that must not block discard it with "_ =". A null icon falls back to
        /// IconFont.InfoCircle. The object o, the list type and the button text go to the SnackBar
        /// itself, and the object it returns when closed is only logged. Every error is swallowed
        /// on both paths.
        /// </summary>
        public static async Task ShowSnackBar(Page page, string msgText, FontImageSource icon, string btnText = null, TrackerViewObject o = null, int encsType = 0, int timer = 2000) // Default show 2 seconds
        {
            // On the UI thread the popup is shown directly. Otherwise the same sequence is
            // marshalled with InvokeOnMainThreadAsync, which is awaited, so both paths finish when
            // the popup closes.
            if (MainThread.IsMainThread)
                try
                {
                    SnackBar snackBar = new SnackBar(msgText, icon ?? IconFont.InfoCircle, btnText, o, encsType, timer);
                    await page.Navigation.PushPopupAsync(snackBar);
                    await HelperClass.Sleep(100);
                    // PopupClosedTask completes when the popup is dismissed, whether by the timer
                    // or by its button, and only then does this method continue.
                    TrackerViewObject returnObj = await snackBar.PopupClosedTask; // returns when popup snackBar is closed.
                    await HelperClass.Sleep(100);
                    HelperClass.Log("SnackBar Closed #1: " + returnObj?.ToString());
                }
                catch { }
            else
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        SnackBar snackBar = new SnackBar(msgText, icon ?? IconFont.InfoCircle, btnText, o, encsType, timer);
                        await page.Navigation.PushPopupAsync(snackBar);
                        await HelperClass.Sleep(100);
                        TrackerViewObject returnObj = await snackBar.PopupClosedTask; // returns when popup snackBar is closed.
                        await HelperClass.Sleep(100);
                        HelperClass.Log("SnackBar Closed #2: " + returnObj?.ToString());
                    }
                    catch { }
                });
        }

        /// <summary>
        /// Deletes the single package whose codigo matches case-insensitively. With no match, or
        /// with duplicates, it does nothing. A null or empty collection returns at once. Storage is
        /// updated first, then the view: types below 2 drop the item from the bound collection, and
        /// type 2 reloads the web-tracking page instead. All three tab badges are recounted last.
        /// Exceptions are only logged.
        /// </summary>
        public static async Task DeleteItem(ObservableRangeCollection<TrackerViewObject> Items, string codigo, int encType, BasePage page)
        {
            if (Items == null || !Items.Any())
                return;
            try
            {
                // q is a deferred LINQ query, never null. Count() and ElementAt(0) each enumerate
                // Items again, so Items must not change between these calls.
                var q = Items.Where(e => e.codigo.Equals(codigo, StringComparison.OrdinalIgnoreCase));
                if (q != null && q.Count() == 1)
                {
                    var o = q.ElementAt(0);
                    if (o != null)
                    {
                        await AppSettings.DelEncomenda(encType, o.codigo);
                        if (encType < 2)
                            Items.Remove(o);
                        else
                            WebTracking.webTracking.Reload();
                        // Awaited, so the badge counts below are read only after the snack bar has
                        // closed, including after its "desfazer" button has been used. The deleted
                        // object and encType are handed to it for that button.
                        await AppHelper.ShowSnackBar(page, "Encomenda removida", IconFont.TrashAlt, "desfazer", o, encType);
                        // The badges use the same 0, 1 and 2 list numbers passed to
                        // GetEncomendasTotal, one per tab: pending, finished and web.
                        TabBadge.SetBadgeText(RemoteItemsPage.remoteItemsPage, AppSettings.GetEncomendasTotal(0).ToString());
                        TabBadge.SetBadgeText(ItemsEntreguePage.itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());
                        TabBadge.SetBadgeText(WebTracking.webTracking, AppSettings.GetEncomendasTotal(2).ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("DeleteItem Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs as async void, so callers never wait and exceptions are only logged. Only trial
        /// users get an ad, and at most one every 120 seconds after the last shown one: last shown
        /// at 10:00:00, a call at 10:01:30 is 90 s and does nothing, a call at 10:02:01 is 121 s
        /// and loads. This method only starts loading; Current_OnInterstitialLoaded shows the ad.
        /// </summary>
        internal static async void ShowInterAd()
        {
            try
            {
                if (IsTrial)
                    if ((DateTime.Now - AppSettings.get<DateTime>("ShowInterAdLast")).TotalSeconds > 120)
                    {
                        // Removing the handler before adding it keeps exactly one subscription
                        // however many times this runs, so one loaded ad is not shown twice.
                        CrossMTAdmob.Current.OnInterstitialLoaded -= Current_OnInterstitialLoaded;
                        await HelperClass.Sleep(100);
                        CrossMTAdmob.Current.OnInterstitialLoaded += Current_OnInterstitialLoaded;
                        CrossMTAdmob.Current.LoadInterstitial("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX");
                    }
            }
            catch (Exception ex)
            {
                HelperClass.Log("ShowInterAd Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Synchronous entry point for the same request. Because ShowInterAd is async void, this
        /// returns before the ad has loaded or been shown.
        /// </summary>
        internal static void ShowInterAd2()
        {
            ShowInterAd();
        }

        /// <summary>
        /// Runs when the interstitial finishes loading. IsTrial is checked again, so a purchase
        /// recorded while the ad was loading stops it from showing. The time saved after showing
        /// starts the next 120-second window in ShowInterAd. The window counts from the last show,
        /// not from the last load.
        /// </summary>
        private static async void Current_OnInterstitialLoaded(object sender, EventArgs e)
        {
            try
            {
                if (IsTrial)
                {
                    await HelperClass.Sleep(100);
                    CrossMTAdmob.Current.ShowInterstitial();
                    AppSettings.set<DateTime>("ShowInterAdLast", DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("Current_OnInterstitialLoaded Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Prompts until the new name is valid or the user cancels, then saves it and returns o. A
        /// name is valid at 3 to 70 characters with no newline: "TV" (2) brings up the error and a
        /// new prompt, while "Relógio" (7) is accepted. A null or empty answer list means cancel
        /// and leaves o unchanged. Any exception is swallowed and o is returned as it stands.
        /// </summary>
        public static async Task<TrackerViewObject> RenameItem(BasePage page, TrackerViewObject o)
        {
            try
            {
                string ret = "";
                List<string> answers = null;
                while (ret == "")
                {
                    answers = await AppHelper.InputBox(page, o.nome, "Renomear encomenda   ", o.Info);
                    // A non-empty list yields its first entry and anything else yields null. A
                    // null first entry (empty Entry text) also ends up as null and is treated like
                    // a cancel.
                    ret = answers != null && answers.Any() ? answers[0] : (answers == null || !answers.Any() ? null : "");
                    if (ret == null || ((!ret.Contains("\n")) && (ret.Length <= 70) && (ret.Length >= 3)))
                        break;
                    else
                        await ShowDialog(page, "Erro", "A descrição precisa ter entre 3 e 70 caracteres.", "Ok");
                    // An invalid name is non-empty, so it is reset to "" here. Without this the
                    // while condition fails and the bad name falls through to the save below.
                    ret = "";
                }

                if (!string.IsNullOrEmpty(ret))
                {
                    // The name alone decides the save when the prompt returned one entry (system
                    // prompt). Info can count only when the custom popup returned two.
                    if (ret != o.nome || (answers.Count > 1 && answers[1] != o.Info))
                    {
                        // Apostrophes and line breaks are stripped before storing; newlines were
                        // already rejected above, so this mainly removes apostrophes and carriage
                        // returns.
                        o.nome = ret.Replace("'", "").Replace("\n", "").Replace("\r", "");
                        o.Info = answers != null && answers.Count == 2 ? answers[1] : o.Info;
                        // The renamed package is written to list 0 and list 0 is offered for sync,
                        // whichever list it was shown in.
                        await AppSettings.AddEncomenda(0, o);
                        await AskSaveOneDrive(0, page); // Pendentes
                    }
                }
            }
            catch { }
            return o;
        }

        /// <summary>
        /// Moves the single package whose codigo matches exactly (case-sensitive, unlike
        /// DeleteItem) to another list. From any list other than 1 it goes to list 1. From list 1
        /// it goes back to 0 when type is below 15000, otherwise to 2. Example: an item in list 1
        /// with type 120 returns to 0, with type 15001 to 2. Items must be non-null; nothing here
        /// catches errors.
        /// </summary>
        public static async Task ArchiveItem(ObservableRangeCollection<TrackerViewObject> Items, string codigo, int encType, BasePage page)
        {
            List<TrackerViewObject> q = Items.Where(e => e.codigo == codigo).ToList();
            if (q != null && q.Count == 1)
            {
                var o = q[0];
                if (o != null)
                {
                    // The delete comes before the add, so the entry is stored under the target
                    // list only.
                    await AppSettings.DelEncomenda(encType, o.codigo);
                    await AppSettings.AddEncomenda(encType != 1 ? 1 : (o.type < 15000 ? 0 : 2), o);
                    Items.Remove(o);

                    TabBadge.SetBadgeText(RemoteItemsPage.remoteItemsPage, AppSettings.GetEncomendasTotal(0).ToString());
                    TabBadge.SetBadgeText(ItemsEntreguePage.itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());
                    TabBadge.SetBadgeText(WebTracking.webTracking, AppSettings.GetEncomendasTotal(2).ToString());

                    // All lists (3) are offered for sync, because both the source and the target
                    // list changed.
                    await AskSaveOneDrive(3, page); // Todas

                    // Only the destination view is reloaded. Unarchiving refreshes the pending
                    // page. Archiving refreshes the finished page only if it already holds items,
                    // since an unloaded page will read storage when it is opened.
                    if (encType == 1) //Entregues
                        await RemoteItemsPage.ReloadItems(force: true, update: false);
                    else if ((ItemsEntreguePage.GetItems() != null && ItemsEntreguePage.GetItems().Any()))
                        await ItemsEntreguePage.ReloadItems();
                }
            }
        }

        /// <summary>
        /// Gate for paid features. It returns true at once for a non-trial user. A trial user who
        /// declines the dialog gets false. After "Ver detalhes" the store is asked for an earlier
        /// purchase: if none is found the result of MakeBuy is returned, otherwise a restored
        /// message is shown and true is returned.
        /// </summary>
        public static async Task<bool> CheckBuyStatus(BasePage page)
        {
            if (IsTrial)
            {
                bool ret = await ShowDialog(page, "Compra necessária", "Recurso disponível mediante um pequeno valor.\n\nEfetuando a compra, além de liberar o leitor de códigos de barras dos Correios para preencimendo automático do código de rastreio, as publicidades não serão mais exibidas, e também erá incentivar o desenvolvedor a melhorar cada vez mais o App.\n\nCaso já tenha efetuado a compra, ela será restaurada neste dispositivo sem custo adicional.\n\nGostaria de ver mais detalhes?", "Ver detalhes", "Cancelar");
                if (ret)
                {
                    if (!await AppHelper.WasItemPurchased(HelperClass.appProductId, page))
                        return await AppHelper.MakeBuy(HelperClass.appProductId, page);
                    await ShowDialog(page, "Compra restaurada", "Sua compra anterior foi localizada e restaurada neste dispositivo.\n\nObrigado pelo apoio!", "Ok");
                    return true;
                }
            }
            else
                return true;
            return false;
        }

        /// <summary>
        /// Opens the scanner for a search bar. The result handler accepts a code only if
        /// HelperClass.HasCode accepts it, or if it splits on ';' into exactly six fields. Six
        /// fields create a new package in list 0 unless codigo (the third field) already exists.
        /// Any other accepted code with no spaces is put into the search bar, and on AutoPage it
        /// also runs the search. The scanner page is popped before either branch runs.
        /// </summary>
        public static async Task BarCodeView(Xamarin.Forms.Page page, MySearchBar searchBar)
        {
            try
            {
                var scanPage = new ZXingScannerPage()
                {
                    DefaultOverlayTopText = "Posicione o código de barra dentro da área destacada",
                    DefaultOverlayBottomText = "Use o flash se necessário",
                    DefaultOverlayShowFlashButton = true,
                    Title = "Leitor de código de barras",
                    IsScanning = true,
                    IsAnalyzing = true
                };
                // The scanner is pushed before OnScanResult is subscribed. Scanning starts because
                // IsScanning and IsAnalyzing are set above.
                await page.Navigation.PushAsync(scanPage, PushAnimate);

                scanPage.OnScanResult += async (result) =>
                {
                    if (result != null && result.Text != null)
                    {
                        if (HelperClass.HasCode(result.Text) || result.Text.Split(";", StringSplitOptions.None).Count() == 6)
                        {
                            // Stops scanning before going to the UI thread, so further frames do
                            // not raise OnScanResult again while the page is closing.
                            scanPage.IsScanning = false;
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await page.Navigation.PopAsync(PushAnimate);
                                var rp = result.Text.Split(";", StringSplitOptions.None);
                                // Six fields are read by position: name, type, code, cookie, next
                                // code, tracker. Example "a;12;X1;c;X2;t" gives nome "a", type 12
                                // and codigo "X1". The type field must parse as an int.
                                if (rp.Count() == 6) // Melhor envio
                                {
                                    var nome = rp[0];
                                    var type2 = rp[1];
                                    var codigo2 = rp[2];
                                    var cookie = rp[3];
                                    var nCodigo = rp[4];
                                    var tracker = rp[5];
                                    if (!AppSettings.EncomendaExists(codigo2))
                                    {
                                        TrackerViewObject o = new TrackerViewObject()
                                        {
                                            nome = nome,
                                            codigo = codigo2,
                                            cookie = cookie,
                                            NextCodigo = nCodigo,
                                            Tracker = tracker,
                                            type = int.Parse(type2)
                                        };
                                        await AppSettings.AddEncomenda(0, o, false);
                                        // Not awaited, so the list reload below starts while the
                                        // confirmation is still on screen. The duplicate message
                                        // below is awaited, because nothing follows it.
                                        _ = AppHelper.ShowSnackBar(page, "Encomenda \"" + nome + "\" adicionada", IconFont.InfoCircle);
                                        await RemoteItemsPage.ReloadItems(force: true, update: true);
                                    }
                                    else
                                        await ShowSnackBar(page, "Encomenda já cadastrada", IconFont.InfoCircle);
                                }
                                else if (!string.IsNullOrEmpty(result.Text) && !result.Text.Contains(" "))
                                {
                                    searchBar.Text = result.Text;
                                    if (page.GetType() == typeof(AutoPage))
                                    {
                                        // Only on AutoPage does the scanned text also run the
                                        // page's search command. On other pages the search bar is
                                        // filled and the search is left to the user.
                                        AutoPage._addPage.SearchCommand.Execute(searchBar.Text);
                                    }
                                }
                            });
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                HelperClass.Log("AutoAddPage Cam Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Scanner variant for an Entry, usually inside a popup. The popup is removed first and
        /// kept in the scanner's BindingContext. If the user leaves without scanning,
        /// ScanPage_Disappearing shows the popup again. A scan writes the text to the entry, shows
        /// the popup again and pops the scanner. Without a popup it just fills the entry and pops.
        /// </summary>
        public static async Task BarCodeView(Xamarin.Forms.Page page, Entry entry, Rg.Plugins.Popup.Pages.PopupPage popup = null)
        {
            try
            {
                var scanPage = new ZXingScannerPage()
                {
                    DefaultOverlayTopText = "Posicione o código de barra dentro da área destacada",
                    DefaultOverlayBottomText = "Use o flash se necessário",
                    DefaultOverlayShowFlashButton = true,
                    Title = "Leitor de código de barras",
                    IsScanning = true
                };
                Xamarin.Forms.Shell.SetTabBarIsVisible(scanPage, false);
                if (popup != null)
                    await popup.Navigation.PopPopupAsync(false);
                await page.Navigation.PushAsync(scanPage, PushAnimate);
                Xamarin.Forms.Shell.SetTabBarIsVisible(scanPage, false);
                // This handler covers leaving the scanner by back navigation. The scan path below
                // unsubscribes it before popping.
                scanPage.Disappearing += ScanPage_Disappearing;
                if (popup != null)
                    scanPage.BindingContext = popup;
                scanPage.OnScanResult += async (result) =>
                {
                    if (result != null && result.Text != null)
                    {
                        scanPage.IsScanning = false;
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            // Unsubscribing first means the PopAsync below does not make
                            // ScanPage_Disappearing push the popup a second time.
                            scanPage.Disappearing -= ScanPage_Disappearing;
                            try
                            {
                                entry.Text = result.Text;
                                if (popup != null)
                                {
                                    // The context is cleared before the popup is pushed here, so
                                    // the Disappearing handler finds nothing to restore even if it
                                    // has already run.
                                    scanPage.BindingContext = null;
                                    await page.Navigation.PushPopupAsync(popup);
                                }
                            }
                            catch { }
                            await page.Navigation.PopAsync(false);
                        });
                    }
                };
            }
            catch (Exception ex)
            {
                HelperClass.Log("AutoAddPage Cam Exception: " + ex.Message + " - " + ex.StackTrace);
            }
        }
        /// <summary>
        /// async void event handler. It pushes the popup stored in the disappearing page's
        /// BindingContext back onto the popup stack. A page with no context, or one that is not a
        /// PopupPage, is ignored. Errors are only logged.
        /// </summary>
        private static async void ScanPage_Disappearing(object sender, EventArgs e)
        {
            try
            {
                Page attached = sender as Xamarin.Forms.Page;
                if (attached != null && attached.BindingContext != null)
                {
                    Rg.Plugins.Popup.Pages.PopupPage popup = attached.BindingContext as Rg.Plugins.Popup.Pages.PopupPage;
                    if (popup != null)
                        await attached.Navigation.PushPopupAsync(popup);
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("ScanPage_Disappearing Exception: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows a message and returns true only when the first (OK) button is chosen. With neither
        /// a page nor RemoteItemsPage.remoteItemsPage available it returns false without showing
        /// anything. The "AtivarDialog" setting, on by default only on Android, picks the custom
        /// popup. If that throws, the system alert is shown instead.
        /// </summary>
        public static async Task<bool> ShowDialog(Xamarin.Forms.Page page, string title, string msg, string btnOK = "OK", string btnCancelar = null)
        {
            if (RemoteItemsPage.remoteItemsPage == null && page == null)
                return false;
            bool ret = false;
            try
            {
                if (AppSettings.get("AtivarDialog", DeviceInfo.Platform == DevicePlatform.Android))
                    ret = await ShowDialogOwn(title, msg, btnOK, btnCancelar, page);
                else
                    ret = await ShowSystemDialog(page, title, msg, btnOK, btnCancelar);
            }
            catch (Exception ex)
            {
                HelperClass.Log("ShowDialog Exception: " + ex.Message);
                ret = await ShowSystemDialog(page, title, msg, btnOK, btnCancelar);
            }
            return ret;
        }

        /// <summary>
        /// Shows the platform alert on the UI thread, on page or else on
        /// RemoteItemsPage.remoteItemsPage. A null btnOK becomes "OK". With no cancel button the
        /// alert has one button and the result stays false. Errors are logged and also give false.
        /// </summary>
        public static async Task<bool> ShowSystemDialog(Xamarin.Forms.Page page, string title, string msg, string btnOK = "OK", string btnCancelar = null)
        {
            if (RemoteItemsPage.remoteItemsPage == null && page == null)
                return false;
            bool ret = false;
            if (btnOK == null)
                btnOK = "OK";
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    if (page != null)
                    {
                        if (btnCancelar != null)
                            ret = await page.DisplayAlert(title, msg, btnOK, btnCancelar);
                        else
                            await page.DisplayAlert(title, msg, btnOK);
                    }
                    else
                    {
                        if (btnCancelar != null)
                            ret = await RemoteItemsPage.remoteItemsPage.DisplayAlert(title, msg, btnOK, btnCancelar);
                        else
                            await RemoteItemsPage.remoteItemsPage.DisplayAlert(title, msg, btnOK);
                    }
                }
                catch (Exception ex)
                {
                    HelperClass.Log("ShowSystemDialog Exception: " + ex.Message);
                }
            });
            return ret;
        }

        /// <summary>
        /// Shows the custom popup and retries once if it is cancelled with TaskCanceledException. A
        /// second cancellation propagates to ShowDialog, which then shows the system alert.
        /// </summary>
        public static async Task<bool> ShowDialogOwn(string title, string msg, string btnOK = "OK", string btnCancelar = null, Xamarin.Forms.Page page = null)
        {
            if (RemoteItemsPage.remoteItemsPage == null && page == null)
                return false;
            bool ret = false;
            try
            {
                ret = await ShowMsgPopup(title, msg, btnOK, btnCancelar, page);
            }
            catch (TaskCanceledException)
            {
                ret = await ShowMsgPopup(title, msg, btnOK, btnCancelar, page);
            }
            return ret;
        }

        /// <summary>
        /// Builds a MsgPopup inside InputAlertDialogBase and waits for it. Each button handler
        /// records the choice in ret and completes PageClosedTaskCompletionSource, and that ends
        /// the await. The popup is then popped from the same navigation it was pushed on: page, or
        /// RemoteItemsPage.remoteItemsPage when page is null. Errors are logged and leave ret
        /// false.
        /// </summary>
        private static async Task<bool> ShowMsgPopup(string title, string msg, string btnOK = "OK", string btnCancelar = null, Xamarin.Forms.Page page = null)
        {
            bool ret = false;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    if (btnOK == null)
                        btnOK = "OK";
                    // When the page sits inside a BasePage, judged from the parent's type name,
                    // its Hide() is called before the popup appears.
                    if (page != null && page.Parent != null && page.Parent.ToString().Contains("BasePage"))
                        await (page as BasePage).Hide();
                    MsgPopup popUp = new MsgPopup(title, msg, btnOK, btnCancelar);
                    InputAlertDialogBase<string> popup = new InputAlertDialogBase<string>(popUp);
                    popUp.OkButtonEventHandler += (object sender, EventArgs obj) =>
                    {
                        ret = true;
                        popup.PageClosedTaskCompletionSource.SetResult("true");
                    };
                    popUp.CancelButtonEventHandler += (object sender, EventArgs obj) =>
                    {
                        ret = false;
                        popup.PageClosedTaskCompletionSource.SetResult("false");
                    };
                    // The margin comes from a dynamic resource whose key depends on the platform.
                    // Width is requested at 450 units.
                    popUp.GetFrameMaster().SetDynamicResource(Xamarin.Forms.View.MarginProperty, (DeviceInfo.Platform == DevicePlatform.Android ? "DialogSpaceAndroid" : "DialogSpace"));
                    popUp.GetFrameMaster().WidthRequest = 450;
                    if (page == null)
                        await RemoteItemsPage.remoteItemsPage.Navigation.PushPopupAsync(popup);
                    else
                        await page.Navigation.PushPopupAsync(popup);
                    // ret is captured by both button handlers, so it already holds the user's
                    // choice when this await resumes.
                    await popup.PageClosedTask; // returns when popup is closed.
                    if (page == null)
                        await RemoteItemsPage.remoteItemsPage.Navigation.PopPopupAsync();
                    else
                        await page.Navigation.PopPopupAsync();
                }
                catch (Exception ex)
                {
                    HelperClass.Log("ShowMsgPopup Exception: " + ex.Message);
                }
            });
            return ret;
        }

        /// <summary>
        /// Uploads changes only when OneDrive or Google Drive is authenticated; otherwise returns
        /// false. value picks the lists as the inline note says. If auto-send is off, the user is
        /// asked first. Unless force is set, the first "Enviar" also asks once whether to turn
        /// auto-send on, and AlwaysAskAutoSync is then cleared whatever the answer. Declining the
        /// upload keeps auto-send off and returns false. True means an upload was attempted;
        /// failures are reported inside SaveDrive and SaveGDrive.
        /// </summary>
        public static async Task<bool> AskSaveOneDrive(int value, BasePage page, bool force = false) //0 = rastreando, 1 = entregues, 2 = web, 3 = todas
        {
            try
            {
                await HelperClass.MakeNetworkHandler();
                if (App.ServiceInstance.CheckAuthenticate() || App.GDServiceInstance.CheckAuthStatus())
                {
                    bool AlwaysAsk = AppSettings.get("AlwaysAskAutoSync", true);

                    // Example: on the first change both dialogs appear. After "Sim, vamos ativar",
                    // later calls take the else branch and upload silently.
                    if (!AppSettings.get<bool>("cbEnviarOneDrive")) // If not types enabled, ask first time.
                    {
                        if (await ShowDialog(page, "Sincronização", "Enviar as alterações efetuadas para o " + SERVNAME + "?", "Enviar", "Agora não"))
                        {
                            if (AlwaysAsk && !force)
                            {
                                if (await ShowDialog(page, "Sincronização", "Gostaria de ativar o envio automático de alterações para o " + SERVNAME + "?", "Sim, vamos ativar", "Não"))
                                    AppSettings.set<bool>("cbEnviarOneDrive", true);
                                AppSettings.set<bool>("AlwaysAskAutoSync", false);
                            }

                            if (App.ServiceInstance.CheckAuthenticate())
                                await AppHelper.SaveDrive(value, page);
                            if (App.GDServiceInstance.CheckAuthStatus())
                                await AppHelper.SaveGDrive(value, page);
                            // Each Save method shows a busy overlay and leaves it up on success,
                            // so it is hidden here after both uploads.
                            await page.Hide();

                            return true;
                        }
                        else
                        {
                            AppSettings.set<bool>("cbEnviarOneDrive", false);
                            return false;
                        }
                    }
                    else
                    {
                        if (App.ServiceInstance.CheckAuthenticate())
                            await AppHelper.SaveDrive(value, page);
                        if (App.GDServiceInstance.CheckAuthStatus())
                            await AppHelper.SaveGDrive(value, page);
                        await page.Hide();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("AskSaveDrive Exception: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Uploads to OneDrive after showing an overlay, and only if CheckAuthStatus confirms the
        /// session. Each section named by value is tried once more if it returns -1. Sections not
        /// asked for are set to 0, so only the attempted ones can trigger the error. Any result
        /// other than -1 counts as success. Example: value 1, SaveFinalizadas returns -1 then 5, so
        /// ret2 is 5 and no error is shown. A value outside 0–3 leaves all three at -1 and shows
        /// the error.
        /// </summary>
        private static async Task SaveDrive(int value, BasePage page)
        {
            await page.Show("Salvando no\nOneDrive");
            if (await App.ServiceInstance.CheckAuthStatus())
            {
                int ret = -1, ret2 = -1;
                int c = -1;
                switch (value)
                {
                    case 0: // Atualizar Rastreamento
                        ret = await App.ServiceInstance.SavePendentes();
                        if (ret == -1)
                            ret = await App.ServiceInstance.SavePendentes();
                        ret2 = 0;
                        c = 0;
                        break;
                    case 1: // Atualizar Finalizadas
                        ret2 = await App.ServiceInstance.SaveFinalizadas();
                        if (ret2 == -1)
                            ret2 = await App.ServiceInstance.SaveFinalizadas();
                        ret = 0;
                        c = 0;
                        break;
                    case 2: // Atualizar Web Tracking
                        c = await App.ServiceInstance.SaveWeb();
                        if (c == -1)
                            c = await App.ServiceInstance.SaveWeb();
                        ret = 0;
                        ret2 = 0;
                        break;
                    case 3: // Atualizar Ambos
                        ret = await App.ServiceInstance.SavePendentes();
                        if (ret == -1)
                            ret = await App.ServiceInstance.SavePendentes();
                        ret2 = await App.ServiceInstance.SaveFinalizadas();
                        if (ret2 == -1)
                            ret2 = await App.ServiceInstance.SaveFinalizadas();
                        c = await App.ServiceInstance.SaveWeb();
                        if (c == -1)
                            c = await App.ServiceInstance.SaveWeb();
                        break;
                }
                if (ret == -1 || ret2 == -1 || c == -1)
                {
                    HelperClass.Log("AppHelper.Drive: " + ret.ToString() + " - " + ret2.ToString() + " - " + c.ToString());
                    HelperClass.Log("AppHelper: Error Saving OneDrive.");
                    // On failure the overlay is hidden before the error dialog. On success it
                    // stays up for AskSaveOneDrive to hide.
                    await page.Hide();
                    await AppHelper.ShowDialog(page, "Erro", "Não foi possível salvar as atualizações no OneDrive no momento. Tente sincronizar mais tarde.");
                }
            }
        }

        /// <summary>
        /// Google Drive counterpart of SaveDrive. It saves each list through SaveEncs with its list
        /// number, with no retry. It proceeds only when Autenticar returns a non-null value. The
        /// results start at 0, so a value outside 0–3 saves nothing and reports no error.
        /// </summary>
        private static async Task SaveGDrive(int value, BasePage page)
        {
            await page.Show("Salvando no\nGoogle Drive");
            if (await App.GDServiceInstance.Autenticar(page) != null)
            {
                int retg = 0, retg2 = 0, c = 0;
                switch (value)
                {
                    case 0: // Atualizar Rastreamento
                        retg = await App.GDServiceInstance.SaveEncs(0);
                        retg2 = 0;
                        c = 0;
                        break;
                    case 1: // Atualizar Finalizadas
                        retg2 = await App.GDServiceInstance.SaveEncs(1);
                        retg = 0;
                        c = 0;
                        break;
                    case 2: // Atualizar Web Tracking
                        c = await App.GDServiceInstance.SaveEncs(2);
                        retg = 0;
                        retg2 = 0;
                        break;
                    case 3: // Atualizar Ambos
                        retg = await App.GDServiceInstance.SaveEncs(0);
                        retg2 = await App.GDServiceInstance.SaveEncs(1);
                        c = await App.GDServiceInstance.SaveEncs(2);
                        break;
                }
                if (retg == -1 || retg2 == -1 || c == -1)
                {
                    HelperClass.Log("AppHelper.Drive: " + retg.ToString() + " - " + retg2.ToString() + " - " + c.ToString());
                    HelperClass.Log("AppHelper: Error Saving OneDrive.");
                    await page.Hide();
                    await AppHelper.ShowDialog(page, "Erro", "Não foi possível salvar as atualizações no Google Drive no momento. Tente sincronizar mais tarde.");
                }
            }
        }
        /// <summary>
        /// Written only by IsTrial. It keeps the last computed answer, and nothing in this class
        /// reads it back.
        /// </summary>
        private static bool _isTrial = true;
        /// <summary>
        /// Recomputed from the "BUY-STATE" setting on every read. Only Purchased or Restored count
        /// as bought, so a missing setting (Unknown), PaymentPending or any other state means
        /// trial. A purchase recorded by MakeBuy or WasItemPurchased takes effect on the next read.
        /// </summary>
        public static bool IsTrial
        {
            get
            {
                PurchaseState purchaseStateAux = AppSettings.get<PurchaseState>("BUY-STATE", PurchaseState.Unknown);
                _isTrial = !(purchaseStateAux == PurchaseState.Purchased || purchaseStateAux == PurchaseState.Restored);
                return _isTrial;
            }
        }

        /// <summary>
        /// n is not used. The column count depends only on isMobile: 2 on tablets, 1 on phones.
        /// </summary>
        private static int GetColumns(int n)
        {
            if (!isMobile)
                return 2;
            return 1;
        }

        /// <summary>
        /// Returns a new vertical grid layout on each call, with 6-unit spacing both ways, so views
        /// never share one layout instance.
        /// </summary>
        public static GridItemsLayout GetGridItemsLayout(int n) => new GridItemsLayout(ItemsLayoutOrientation.Vertical)
        {
            Span = GetColumns(n),
            HorizontalItemSpacing = 6,
            VerticalItemSpacing = 6
        };

        /// <summary>
        /// Reacts to the outcome of adding one package and returns what the add screen should do
        /// next: 0 means finish, 1 means add another, 2 means stay so the user can check or retry.
        /// Each branch calls page.Hide() first. Failure dialogs return 2 on their first button and
        /// 0 on the second. Statuses with no case (7, for instance) reach default, which always
        /// returns 2.
        /// </summary>
        public static async Task<int> ShowAddFinishedDialog(TrackerViewObject o, BasePage page)
        {
            switch (o.updatestatus)
            {
                case 0: //Exception
                    await page.Hide();
                    await HelperClass.Sleep(50);
                    if (await ShowDialog(page, "Falha no rastreio", "Não foi possível adicionar a encomenda " + o.nome + ".\n\nVerifique se digitou os dados corretamente, e se estes mesmos dados funcionam no site da transportadora.\n\nEm caso de dúvidas, use o menu Reportar para obter ajuda.", "Verificar", "Fechar"))
                        return 2;
                    else
                        return 0;
                case 1: //Success update
                    await page.Hide();
                    // Statuses 7 and 8 file the package under list 1. Any other status files it
                    // under list 0 when type is below 15000 and under list 2 otherwise. Only list
                    // 0 is reloaded, and the finished page is reloaded only if it already holds
                    // items. These reloads are not awaited.
                    if (o.status != 7 && o.status != 8)
                    {
                        await AppSettings.AddEncomenda((o.type < 15000 ? 0 : 2), o, false);
                        await AskSaveOneDrive((o.type < 15000 ? 0 : 2), page);
                        if (o.type < 15000)
                            _ = RemoteItemsPage.ReloadItems(force: true, update: false);
                    }
                    else
                    {
                        await AppSettings.AddEncomenda(1, o);
                        await AskSaveOneDrive(1, page);
                        if (ItemsEntreguePage.GetItems() != null && ItemsEntreguePage.GetItems().Any())
                            _ = ItemsEntreguePage.ReloadItems();
                    }
                    // The "add more or finish" question appears only for types below 15000 when
                    // the page is neither AddPage nor AutoPage, judged by the page's type name.
                    // Every other success shows a snack bar and returns 0.
                    if (o.type < 15000 && !page.ToString().Contains(".AddPage") && !page.ToString().Contains(".AutoPage"))
                    {
                        if (await ShowDialog(page, "Encomenda adicionada", "Encomenda " + o.nome + " adicionada com sucesso.\n\nAdicionar mais encomendas ou finalizar?", "Finalizar", "Adicionar"))
                            return 0;
                        else
                            return 1;
                    }
                    else
                    {
                        _ = AppHelper.ShowSnackBar(page, "Encomenda adicionada com sucesso", IconFont.InfoCircle);
                        return 0;
                    }
                case 2: //Not exists yet
                    await page.Hide();
                    if (await ShowDialog(page, "Encomenda não disponível", "O código \"" + o.codigo + "\" ainda não está disponível no sistema da transportadora.\n\nOBS: Em caso de postagens recentes, podem levar algumas horas, ou mesmo dias, para que as informações sejam lançadas no sistema.\n\nSe os dados digitados estiverem corretos, adicione a encomenda. Quando ela estiver disponível no sistema, o App atualizará.", "Adicionar", "Verificar"))
                    {
                        // For a code the carrier does not know yet, o is first prepared by
                        // loadEmptyPackage and then stored in list 0 anyway, so later updates can
                        // fill it in.
                        new FormatObject().loadEmptyPackage(o, false);
                        await AppSettings.AddEncomenda(0, o, false);
                        await AskSaveOneDrive(0, page);
                        _ = RemoteItemsPage.ReloadItems(force: true, update: false);
                        _ = AppHelper.ShowSnackBar(page, "Encomenda adicionada com sucesso", IconFont.InfoCircle);
                        return 0;
                    }
                    else
                        return (2);
                case 3: //Geral Exceptions
                case 4:
                    await page.Hide();
                    if (await ShowDialog(page, "Falha no rastreio", "A encomenda \"" + o.nome + "\" não pôde ser adicionada no momento devido restrições no sistema da transportadora.\n\nEm caso de dúvidas, use o menu Reportar para obter ajuda.", "Tentar novamente", "Fechar"))
                        return 2;
                    else
                        return 0;
                case 5: //Problemas Correios CNPJ
                    await page.Hide();
                    if (await ShowDialog(page, "Falha no rastreio", "Não foi possível identificar a transportadora para o código \"" + o.codigo + "\".\n\nVerifique se digitou os dados corretamente.\n\nEm caso de dúvidas, use o menu Reportar para obter ajuda.", "Verificar", "Fechar"))
                        return 2;
                    else
                        return 0;
                case 6: //invalid code
                    await page.Hide();
                    if (await ShowDialog(page, "Falha nos dados", "Os dados informados não condizem com os padrões que nos foi permitido pela transportadora e/ou não foram localizados em seu sistema.\n\nVerifique se os dados digitados condizem com o que foi solicitado.\n\nEm caso de dúvidas, use o menu Reportar para obter ajuda.", "Verificar", "Cancelar"))
                        return 2;
                    else
                        return 0;
                case 8:
                    await page.Hide();
                    if (await ShowDialog(page, "Transportadora Indisponível", "A Transportadora " + o.type_name + " está temporariamente indisponível com restrições em seu sistema de rastreio, e por este motivo não será possível atualizar a encomenda \"" + o.nome + "\" no momento.\n\nContinuaremos tentando nas próximas horas.\n\nEm caso de dúvidas, use o menu Reportar para obter ajuda.", "Entendi", "Cancelar"))
                        return 2;
                    else
                        return 0;
                case 9:
                    await page.Hide();
                    if (await ShowDialog(page, "Transportadora Indisponível", "A Transportadora " + o.type_name + " não está mais disponível devido restrições impostas em seu sistema de rastreio, e por este motivo não será possível atualizar a encomenda \"" + o.nome + "\".\n\nArquive este rastreio para evitar outras mensagens de erros.\n\nEm caso de dúvidas, use o menu Reportar para obter ajuda.", "Entendi", "Cancelar"))
                        return 2;
                    else
                        return 0;
                case 10:
                    await page.Hide();
                    if (await ShowDialog(page, "Rastreio não localizado", "Não obtivemos dados da encomenda no sistema da transportadora. Verifique se digitou as informações corretas conforme solicitado, e se estes mesmos dados funcionam no site da transportadora.\n\nEm caso de dúvidas, use o menu Reportar para obter ajuda.", "Verificar", "Fechar"))
                        return 2;
                    else
                        return 0;
                default:
                    await page.Hide();
                    await ShowDialog(page, "Falha no rastreio", "A encomenda \"" + o.nome + "\" não pôde ser adicionada no momento.\n\nVerifique se digitou as informações corretas conforme solicitado, e se estes mesmos dados funcionam no site da transportadora.\n\nEm caso de dúvidas, use o menu Reportar para obter ajuda.", "Entendi", null);
                    return 2;
            }
        }

        /// <summary>
        /// Batch version of the add outcome. Status 1 reloads the pending list and syncs list 2
        /// from a WebTracking page or list 0 from any other page, then returns 0. Any other status
        /// shows one generic failure message and returns 2. Hide is called both before and after
        /// the sync, because the sync shows its own overlay.
        /// </summary>
        public static async Task<int> ShowAddFinishedDialog(int updatestatus, BasePage page)
        {
            switch (updatestatus)
            {
                case 1: //Success update
                    await RemoteItemsPage.ReloadItems(force: true, update: false);
                    await page.Hide();
                    await AppHelper.AskSaveOneDrive(page.ToString().Contains("WebTracking") ? 2 : 0, page);
                    await page.Hide();
                    return 0;
                default:
                    await page.Hide();
                    await AppHelper.ShowDialog(page, "Falha no rastreio", "Algumas encomendas não puderam ser adicionadas no momento.\n\nVerifique se digitou as informações corretas conforme solicitado, e se estes mesmos dados funcionam no site da transportadora.\n\nEm caso de dúvidas, use o menu Reportar para obter ajuda.", "Entendi", null);
                    return 2;
            }
        }

        /// <summary>
        /// async void navigation by number, with errors swallowed. With a Shell, 0, 1, 2 and 4 map
        /// to routes, and 3 has no route, so it does nothing. With the tabbed MainPage, p is used
        /// directly as the tab index, and an index out of range is swallowed. In both layouts, 4
        /// also starts a sync if the sync page exists.
        /// </summary>
        internal static async void ChangePage(int p)
        {
            try
            {
                if (AppShell.appShell != null)
                {
                    switch (p)
                    {
                        case 0:
                            await Xamarin.Forms.Shell.Current.GoToAsync("//Encomendas/Pendentes");
                            break;
                        case 1:
                            await Xamarin.Forms.Shell.Current.GoToAsync("//Encomendas/WEB");
                            break;
                        case 2:
                            await Xamarin.Forms.Shell.Current.GoToAsync("//Encomendas/Adicionar");
                            break;
                        case 4:
                            await Xamarin.Forms.Shell.Current.GoToAsync("//Encomendas/Sincronizar");
                            if (OneDrivePage.oneDrivePage != null)
                                await OneDrivePage.oneDrivePage.StartSyncML(true);
                            break;
                    }
                    return;
                }
                else if (MainPage.mainPage != null)
                {
                    MainPage.mainPage.CurrentPage = MainPage.mainPage.Children[p];
                    if (p == 4 && OneDrivePage.oneDrivePage != null)
                        await OneDrivePage.oneDrivePage.StartSyncML(true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Reports the current tab with the numbering ChangePage uses. The tab is found by
        /// substrings of its type name, tested in the order shown. With a Shell, or when no name
        /// matches, the answer is always 0.
        /// </summary>
        internal static int GetPage()
        {
            try
            {
                if (AppShell.appShell != null)
                    return 0;
                else if (MainPage.mainPage != null)
                {
                    if (MainPage.mainPage.CurrentPage.ToString().Contains("Remote"))
                        return 0; //Pendentes
                    else if (MainPage.mainPage.CurrentPage.ToString().Contains("WebTracking"))
                        return 1; //Web
                    else if (MainPage.mainPage.CurrentPage.ToString().Contains("AutoPage"))
                        return 2; //PickApp
                    else if (MainPage.mainPage.CurrentPage.ToString().Contains("EntreguePage"))
                        return 3; //Finalizadas
                    else if (MainPage.mainPage.CurrentPage.ToString().Contains("OneDrivePage"))
                        return 4; //Sinc
                }
            }
            catch { }
            return 0; //Return to pendentes if none
        }

        /// <summary>
        /// Builds the user message for an update result and, when showMsg is set, also shows it for
        /// most statuses. The guard reads as toall == null || (page == null &amp;&amp; showMsg),
        /// because &amp;&amp; binds tighter. So a null page is fine when no dialog is needed.
        /// Statuses 1 and 2 never show a dialog. Unknown statuses include the number, as in "(11)",
        /// and skip the dialog once cancelAll has been requested.
        /// </summary>
        public static async Task<string> EncError(TrackerViewObject toall, bool showMsg = false, BasePage page = null)
        {
            if (toall == null || page == null && showMsg)
                return "";
            string ret = "";
            switch (toall.updatestatus)
            {
                case 1:
                    ret = "Encomenda " + toall.codigo + " atualizada com sucesso.";
                    break;
                case 2:
                    ret = "Encomenda " + toall.codigo + " não encontrada em " + toall.type_name; 
                    // A package the carrier did not find gets LastNetUpdate set 60 minutes into
                    // the future.
                    toall.LastNetUpdate = DateTime.Now.AddMinutes(60);
                    HelperClass.Log(ret);
                    break;
                case 3:
                case 4:
                    ret = "A encomenda \"" + toall.codigo + "\" não pode ser atualizada no momento devido restrições no sistema de rastreio.\n\nAtualizaremos automaticamente assim que o site normalizar o acesso."; HelperClass.Log(ret);
                    if (showMsg) await ShowDialog(page, "Erro na atualização", ret);
                    break;
                case 5:
                    ret = "Não foi possível detectar qual a transportadora da encomenda \"" + toall.nome + "\".\n\nVerifique se o código \"" + toall.codigo + "\" está correto."; HelperClass.Log(ret);
                    if (showMsg) await ShowDialog(page, "Erro na detecção", ret);
                    break;
                case 6:
                    ret = "Os dados informados não condizem com os padrões da transportadora \"" + toall.type_name + "\" ou não foram localizados.\n\nVerifique se os dados digitados estão corretos."; HelperClass.Log(ret);
                    if (showMsg) await ShowDialog(page, "Erro no código", ret);
                    break;
                case 7:
                    ret = "Efetue o Login para poder atualizar encomendas da transportadora \"" + toall.type_name + "\"."; HelperClass.Log(ret);
                    if (showMsg) await ShowDialog(page, "Login não efetuado", ret);
                    break;
                case 8:
                    ret = "A Transportadora " + toall.type_name + " está temporariamente indisponível devido restrições em seu sistema de rastreio, e por este motivo não será possível atualizar a encomenda \"" + toall.nome + "\" no momento.\nContinuaremos tentando nas próximas horas."; HelperClass.Log(ret);
                    if (showMsg) await ShowDialog(page, "Transportadora Temporariamente Indisponível", ret);
                    break;
                case 9:
                    ret = "A Transportadora " + toall.type_name + " não está mais disponível devido restrições impostas em seu sistema de rastreio, e por este motivo não será mais possível atualizar a encomenda \"" + toall.nome + "\".\nArquive este rastreio para evitar outras mensagens de erros."; HelperClass.Log(ret);
                    if (showMsg) await ShowDialog(page, "Transportadora Indisponível", ret);
                    break;
                default:
                    ret = "Não foi possível atualizar a encomenda \"" + toall.codigo + "\" no momento.\n\nTente mais tarde. (" + toall.updatestatus.ToString() + ")"; HelperClass.Log(ret);
                    if (showMsg && !HelperClass.cancelAll.IsCancellationRequested) await ShowDialog(page, "Erro na atualização", ret);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Asks for a package description and returns a list or null. The custom popup returns
        /// [description, info], or null on cancel. The system prompt (70-character limit, prefilled
        /// with texto) yields one entry, or none on cancel. Wording switches to rename when the
        /// title contains "RENOMEAR". Any exception falls back to the system prompt. An empty
        /// result becomes null, so callers treat cancel as null.
        /// </summary>
        public static async Task<List<string>> InputBox(BasePage opage, string texto, string title, string info = null)
        {
            string ret = null;
            List<string> retl = new List<string>();
            try
            {
                if (AppSettings.get("AtivarDialog", DeviceInfo.Platform == DevicePlatform.Android))
                    retl = await AppHelper.InputBoxOwn(opage, texto, title, info);
                else
                    ret = await opage.DisplayPromptAsync(title, title.ToUpper().Contains("RENOMEAR") ? "Entre com a nova descrição" : "Entre com uma descrição", title.ToUpper().Contains("RENOMEAR") ? "RENOMEAR" : "ADICIONAR", "CANCELAR", "Exemplo: Relógio, tênis, etc...", 70, Keyboard.Default, texto);
            }
            catch (Exception ex)
            {
                HelperClass.Log("InputBox Exception: " + ex.Message);
                ret = await opage.DisplayPromptAsync(title, title.ToUpper().Contains("RENOMEAR") ? "Entre com a nova descrição" : "Entre com uma descrição", title.ToUpper().Contains("RENOMEAR") ? "RENOMEAR" : "ADICIONAR", "CANCELAR", "Exemplo: Relógio, tênis, etc...", 70, Keyboard.Default, texto);
            }
            if (ret != null)
                retl.Add(ret);
            return retl != null && retl.Any() ? retl : null;
        }

        /// <summary>
        /// async void handler behind the popup's camera button. The scanner is a paid feature, so
        /// CheckBuyStatus comes first. On Android 6.0 and later, a missing camera permission is
        /// requested and the method returns without scanning. Nothing here waits for the permission
        /// result, so the user taps again after granting it.
        /// </summary>
        private static async void ScanBarcode(BasePage page, Rg.Plugins.Popup.Pages.PopupPage mpage, Entry entry)
        {
            if (!await AppHelper.CheckBuyStatus(page))
                return;
            bool cameraPermission = true;
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M) //Android 6.0
                {
                    cameraPermission = MainActivity.Instance.CheckSelfPermission(Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted;
                    if (!cameraPermission)
                    {
                        MainActivity.Instance.RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, 0);
                        return;
                    }
                }
                if (cameraPermission)
                    await BarCodeView(page, entry, mpage);
            }
            catch (Exception ex)
            {
                HelperClass.Log("AutoAddPage Cam Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the description popup in code and returns a task. OK completes it with
        /// [description, info]; CANCELAR completes it with null. Both buttons pop the popup before
        /// completing. Background taps are disabled, so only these buttons end it and the task
        /// always gets a result. The push is not awaited; the task is handed back at once.
        /// </summary>
        public static Task<List<string>> InputBoxOwn(BasePage opage, string texto, string title, string info)
        {
            var tcs = new TaskCompletionSource<List<string>>();
            var lblTitle = new Label //Page Title
            {
                Text = title.ToUpper(),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#f2b655"),
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Small"),
            };

            var lblComent = new Label
            {
                Text = "Entre com uma descrição",
                TextColor = AppTheme.LookupColor("LightTextColor"),
                Margin = new Thickness(0, 5, 0, 0),
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Small")

            };
            var entTrackComents = new Entry
            {
                TextColor = AppTheme.LookupColor("LightTextColor"),
                Text = texto,
                BackgroundColor = AppTheme.LookupColor("BGInputColor"),
                Placeholder = "Ex: Relógio, tênis, etc...",
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                PlaceholderColor = Color.SlateGray
            };

            var lblComent2 = new Label
            {
                Text = "Informações adicionais",
                TextColor = AppTheme.LookupColor("LightTextColor"),
                Margin = new Thickness(0, 5, 0, 0),
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Small")
            };
            var entTrackComents2 = new Entry
            {
                TextColor = AppTheme.LookupColor("LightTextColor"),
                Text = info,
                BackgroundColor = AppTheme.LookupColor("BGInputColor"),
                Placeholder = "Opcional",
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                PlaceholderColor = Color.SlateGray
            };

            var camButton = new ImageButton
            {
                Margin = new Thickness(10, 0, 10, 0),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = IconFont.Barcode,
            };

            var okButton = new Button
            {
                Text = (title.ToUpper().Contains("RENOMEAR") ? "RENOMEAR" : "ADICIONAR"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 38,
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("13"),
                TextColor = Color.FromHex("#f2b655")
            };
            // The entry texts are read after the popup is popped, so the result holds whatever was
            // typed or scanned into them.
            okButton.Clicked += async (s, e) =>
            {
                await opage.Navigation.PopPopupAsync(PushAnimate);
                List<string> input = new List<string>();
                input.Add(entTrackComents.Text);
                input.Add(entTrackComents2.Text);
                tcs.SetResult(input);
            };

            var cancelButton = new Button
            {
                Text = "CANCELAR",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 38,
                FontSize = (Double)new FontSizeConverter().ConvertFromInvariantString("13"),
                TextColor = AppTheme.LookupColor("BoldTextColor"),
            };

            cancelButton.Clicked += async (s, e) =>
            {
                await opage.Navigation.PopPopupAsync(PushAnimate);
                tcs.SetResult(null);
            };

            // Thin 0.5-unit frames serve as separator lines: one above the button row and one
            // between the two buttons.
            var btnLineHoriz = new Frame { Padding = new Thickness(0), Margin = new Thickness(-5, 0, -5, 3), HeightRequest = 0.5, HasShadow = false, BackgroundColor = Color.FromHex("#f2b655"), VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand };
            var btnLineVert = new Frame { Padding = new Thickness(0), Margin = new Thickness(0, DeviceInfo.Platform == DevicePlatform.Android ? -3 : -5, 0, -5), WidthRequest = 0.5, HasShadow = false, BackgroundColor = Color.FromHex("#f2b655"), VerticalOptions = LayoutOptions.FillAndExpand };

            var btnStack = new StackLayout { Padding = new Thickness(0), Margin = new Thickness(-1, 0, -1, 0), Orientation = StackOrientation.Horizontal, Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { cancelButton, btnLineVert, okButton } };
            // The description entry fills the star column, and the camera button sits at its
            // natural size in the auto column to its right.
            var gridList = new Grid { Padding = new Thickness(0), Margin = new Thickness(0), ColumnSpacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } }, };
            gridList.Children.Add(entTrackComents, 0, 0);
            gridList.Children.Add(camButton, 1, 0);

            var stackInput = new StackLayout { Margin = new Thickness(10, 10, 10, 10), Spacing = 10, VerticalOptions = LayoutOptions.StartAndExpand, HorizontalOptions = LayoutOptions.Fill, Orientation = StackOrientation.Vertical, Children = { lblTitle, lblComent, gridList, lblComent2, entTrackComents2 } };
            var mainFrame = new StackLayout { Padding = new Thickness(0), Margin = new Thickness(0), Spacing = 0, Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = AppTheme.LookupColor("BGCircleColor"), Children = { stackInput, btnLineHoriz, btnStack } };
            var popFrame = new Frame { Padding = new Thickness(3, 3, 3, 3), CornerRadius = 4, HasShadow = true, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = AppTheme.LookupColor("BGCircleColor"), BorderColor = AppTheme.LookupColor("BGCircleColor"), Content = mainFrame };
            popFrame.WidthRequest = 450;
            PopUpBase page = new PopUpBase();
            popFrame.SetDynamicResource(Xamarin.Forms.View.MarginProperty, (DeviceInfo.Platform == DevicePlatform.Android ? "DialogSpaceAndroid" : "DialogSpace"));
            page.Content = popFrame;
            // With background-tap closing off, the TaskCompletionSource cannot be left without a
            // result by dismissing the popup.
            page.CloseWhenBackgroundIsClicked = false;
            opage.Navigation.PushPopupAsync(page);
            // The static click handler gets the host page, this popup and the entry to fill
            // through BindingContext, in exactly this order.
            camButton.BindingContext = new object[] { opage, page, entTrackComents };
            camButton.Clicked += BtnScan_Clicked;
            return tcs.Task;
        }

        /// <summary>
        /// Unpacks the three-item array set on the camera button, in the fixed order page, popup,
        /// entry, and starts a scan that fills the entry.
        /// </summary>
        private static void BtnScan_Clicked(object s, EventArgs e)
        {
            var p = (s as ImageButton).BindingContext as object[];
            ScanBarcode(p[0] as BasePage, p[1] as Rg.Plugins.Popup.Pages.PopupPage, p[2] as Entry);
        }

        /// <summary>
        /// Opens a screen or link by key and logs an OPEN event first. All navigation and dialogs
        /// use RemoteItemsPage.remoteItemsPage, and if it is missing the exception is only logged.
        /// "buy" stops if the store already reports the purchase, otherwise it confirms and buys.
        /// "email" opens a prefilled support message. "about", "search" and "add" push their pages.
        /// Other keys open only when they start with "http". An email failure is handled after the
        /// switch, which offers to copy the report details to the clipboard.
        /// </summary>
        public static async Task OpenPage(string page)
        {
            Exception ex = null;
            try
            {
                HelperClass.SendEvent("OPEN", "URL", page);
                var navigation = RemoteItemsPage.remoteItemsPage.Navigation;
                switch (page)
                {
                    case "buy":
                        if (await WasItemPurchased(HelperClass.appProductId, RemoteItemsPage.remoteItemsPage, false))
                            break;
                        else if (!await ShowDialog(RemoteItemsPage.remoteItemsPage, "Compra", "Gostaria de liberar todas as funcionalidades e remover a exibição de publicidades mediante um pequeno valor?\n\nOBS: Se uma compra anterior tiver sido efetuada e finalizada, ou ainda estiver em processamento, tentaremos restaurá-la assim que possível. A Loja de aplicativos não permite mais de uma compra do mesmo produto para o mesmo usuário.", "Ok, dê mais detalhes", "Cancelar"))
                            break;
                        else
                            await AppHelper.MakeBuy(HelperClass.appProductId, RemoteItemsPage.remoteItemsPage);
                        break;
                    case "email":
                        // The first button is labelled CANCELAR, so a true result means stop. Only
                        // CONTINUAR goes on to compose the email.
                        if (await ShowDialog(RemoteItemsPage.remoteItemsPage, "IMPORTANTE", "Não trabalhamos para Transportadoras ou Lojas.\n\nEm caso de dúvidas sobre entregas ou produtos, entre em contato diretamente com a Loja.\n\nE-mails com esses tipos de questionamentos não serão respondidos.", "CANCELAR", "CONTINUAR"))
                            break;
                        try
                        {
                            await AppHelper.SendEmail2("suporte@app-suporte.example", HelperClass.AppName + " - Reportar Problemas ou sugestões", "App Version: " + HelperClass.GetFullVersion() + "\n*************************\nNão trabalhamos para Lojas ou Transportadoras.\n\nEscreva entre os asteriscos sua dúvida ou problema com o App, com o máximo de detalhes possível.\nSe possível, adicione capturas de tela com o erro, se for o caso.\n*************************\n\r\n\r\n\r\n\n\r\n*************************\n\rPREMIUM VERSION: " + !IsTrial + "\nBatery Saver Active: " + Battery.EnergySaverStatus + "\nDevice Model: " + DeviceInfo.Manufacturer + " " + DeviceInfo.Model + " - " + DeviceInfo.Name + "\nOS Version: " + DeviceInfo.Version.Major + " (" + DeviceInfo.VersionString + ") [" + DeviceInfo.Idiom + "]\n");
                        }
                        catch (Exception ex2)
                        {
                            // The failure is kept instead of handled here, so the recovery dialog
                            // after the switch can offer the clipboard route.
                            ex = ex2;
                        }
                        break;
                    case "config":
                        new ConfigPage();
                        break;
                    case "about":
                        await navigation.PushAsync(new AboutPage(), PushAnimate);
                        break;
                    case "search":
                        await navigation.PushAsync(new SearchPage(), PushAnimate);
                        break;
                    case "add":
                        await navigation.PushAsync(new AutoPage(), PushAnimate);
                        break;
                    default:
                        if (page.StartsWith("http"))
                        {
                            // The carrier-suggestion link shows two warnings. The second appears
                            // only after CONTINUAR on the first, and CANCELAR on either one aborts
                            // before the page opens.
                            if (page.Contains("https://app-suporte.example/indicar-transportadora"))
                                if (await ShowDialog(RemoteItemsPage.remoteItemsPage, "IMPORTANTE", "Não trabalhamos para Transportadoras ou Lojas.\n\nEm caso de dúvidas sobre entregas ou produtos, entre em contato diretamente com a Loja.\n\n", "CANCELAR", "CONTINUAR") ||
                                    await ShowDialog(RemoteItemsPage.remoteItemsPage, "IMPORTANTE", "Transportadoras com Captcha (não sou um robô), reCaptcha ou outros dispositivos de segurança podem não ser suportadas.\n\nNão utilize essa opção se não sabe qual o site correto ou o código/dados de rastreio de sua encomenda, ou se não quiser enviar todas as informações necessárias para que possamos ter acesso ao rastreio.\n\nExistem diversos fatores que podem impedir a inclusão de uma transportadora. Se for possível a inclusão, retornaremos o contato.\n\nVerifique se digitou seu e-mail corretamente ao enviar sua solicitação.\n\nAgradecemos sua compreensão.", "CANCELAR", "CONTINUAR"))
                                    break;
                            await navigation.PushAsync(new ViewWebPage(page), PushAnimate);
                        }
                        break;
                }
                if (ex != null)
                {
                    HelperClass.Log("Report e-mail error: " + ex.Message);
                    if (await ShowDialog(RemoteItemsPage.remoteItemsPage, "Erro", "Não foi possível enviar o e-mail neste momento.\n\nDeseja copiar as informações do App para que você possa enviar manualmente para o e-mail do Desenvolvedor?", "SIM, COPIAR", "NÂO"))
                        try
                        {
                            var log = AppSettings.GetLog();
                            // The clipboard text repeats the device and version details of the
                            // email body and adds the full log from AppSettings.GetLog(), so the
                            // user can paste everything into a manually opened email.
                            await Clipboard.SetTextAsync("E-mail do suporte: suporte@app-suporte.example" + "\n\nApp version: " + HelperClass.GetFullVersion() + "\n" +
                                " * ************************" +
                                "\nNão trabalhamos para nenhuma Loja ou transportadora." +
                                "\n\nEscreva entre os asteriscos sua dúvida ou problema com o App, com o máximo de detalhes possível.\nSe possível, adicione capturas de tela com o erro, se for o caso." +
                                "\n*************************\n\r\n\r\n\r\n\n\r\n*************************\n\rPREMIUM VERSION: " + !IsTrial + "\nBatery Saver Active: " + Battery.EnergySaverStatus +
                                "\nDevice Model: " + DeviceInfo.Manufacturer + " " + DeviceInfo.Model + " - " + DeviceInfo.Name + "\nOS Version: " + DeviceInfo.Version.Major + " (" + DeviceInfo.VersionString + ") [" + DeviceInfo.Idiom + "]\n" +
                                "\n\n" + log
                                );
                            await Xamarin.Essentials.Email.ComposeAsync(new EmailMessage()
                            {
                                Subject = HelperClass.AppName + " - Reportar Problemas ou sugestões",
                                Body = "\n\n*** COLE AQUI O TEXTO COPIADO ***\n\n",
                                To = new List<string>() { "suporte@app-suporte.example" }
                            });
                        }
                        catch (Exception ex2)
                        {
                            HelperClass.Log("Exception abrindo App de e-mail: " + ex2.Message);
                        }
                }
            }
            catch (Exception ex2)
            {
                HelperClass.Log("OpenPage Exception: " + ex2.Message);
            }
        }

        /// <summary>
        /// Composes an email through the system mail app. The LOGSTR.log file in the settings
        /// folder is attached and the %LOGS% token is removed. If attaching throws, the token is
        /// replaced with the log text itself. The body from OpenPage holds no token, so there only
        /// the attachment carries the log.
        /// </summary>
        public static async Task SendEmail2(string toAddress, string subject, string body)
        {
            var message = new EmailMessage()
            {
                To = new List<string> { toAddress },
                Subject = subject
            };
            try
            {
                var LogName = $"LOGSTR.log";
                var tempLogPath = Path.Combine(AppSettings.settingsPath, LogName);
                message.Attachments.Add(new EmailAttachment(tempLogPath));
                message.Body = body.Replace("%LOGS%", "");
            }
            catch
            {
                message.Body = body.Replace("%LOGS%", AppSettings.GetLog());
            }
            await Xamarin.Essentials.Email.ComposeAsync(message);
        }

        /// <summary>
        /// Buys productId through the store and returns true only for a Purchased or Restored
        /// result, or for an "already yours" error. The price is shown for each product the store
        /// returns, and declining any of them returns false. The store connection is always closed
        /// in finally. The purchase ID and token are saved for every non-null purchase. States
        /// other than Purchased, Restored or PaymentPending end quietly with false.
        /// </summary>
        public static async Task<bool> MakeBuy(string productId, BasePage page)
        {
            bool ret = false;
            try
            {
                IInAppBilling billing = CrossInAppBilling.Current;
                // On an unsupported platform this returns before connecting; finally still calls
                // DisconnectAsync.
                if (!CrossInAppBilling.IsSupported)
                {
                    await AppHelper.ShowDialog(page, "Erro", "Compras no Aplicativo não suportado no seu dispositivo.");
                    return false;
                }
                await page.Show("Conectando à Loja");
                bool connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    await page.Hide();
                    await AppHelper.ShowDialog(page, "Erro na Loja", "Não foi possível conectar à Loja de aplicativos no momento.\n\nTente novamente mais tarde.");
                    return false;
                }

                var items = await billing.GetProductInfoAsync(ItemType.InAppPurchase, productId);
                await page.Hide();
                foreach (var item in items)
                {
                    if (!await AppHelper.ShowDialog(page, "Compra", "Liberar o leitor de códigos de barra e remover as publicidades custará " + item.LocalizedPrice + "\n\nDeseja prosseguir e acessar a Loja?", "Ir à Loja", "Cancelar"))
                        return false;
                }

                await page.Show("Conectando à Loja");
                var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, null);
                if (purchase == null)
                {
                    await page.Hide();
                    HelperClass.Log("Buy Failed: purchase null");
                    await AppHelper.ShowDialog(page, "Compra não efetuada", "A compra não pode ser efetuada no momento.\n\nTente novamente em alguns instantes.");
                }
                else
                {
                    await page.Show("Verificando a compra");
                    // Waits 1000 ms with the "Verificando a compra" overlay up before reading the
                    // purchase state.
                    await HelperClass.Sleep(1000);
                    PurchaseState purchaseState = purchase.State;
                    string pid = purchase.Id;
                    string pp = purchase.PurchaseToken;

                    AppSettings.set<string>("BUY-ID", pid);
                    AppSettings.set<string>("BUY-TOKEN", pp);

                    if (purchaseState == PurchaseState.Purchased || purchaseState == PurchaseState.Restored)
                    {
                        if (purchaseState == PurchaseState.Purchased)
                        {
                            // Only a fresh Purchased result is finalized with its transaction ID;
                            // a Restored one is stored as it is. The finalize result is logged and
                            // sent as an event, and any error while formatting that event is
                            // ignored.
                            var finalizePurchaseTask = await billing.FinalizePurchaseAsync(purchase.TransactionIdentifier);
                            HelperClass.Log("MakeBuy: FinalizePurchaseAsync: " + finalizePurchaseTask);
                            try
                            {
                                HelperClass.SendEvent("PURCHASE", "FinalizePurchaseAsync", (finalizePurchaseTask == null || !finalizePurchaseTask.Any()) ? purchase.TransactionIdentifier : purchase.TransactionIdentifier + " : " + finalizePurchaseTask.ToList()[0].Item1 + " : " + finalizePurchaseTask.ToList()[0].Item2.ToString());
                            }
                            catch { }
                        }

                        AppSettings.set<PurchaseState>("BUY-STATE", purchaseState);
                        AppSettings.set<bool>("BUY-STATEB", true);

                        ret = true;

                        // LastCheckBuy is set to a future time whose distance depends on the
                        // result: 3 days after success, 1 minute while payment is pending, 4 days
                        // after an AlreadyOwned error.
                        AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddDays(3));

                        await page.Hide();

                        await ShowDialog(page, "Compra concluída", "A compra foi finalizada com sucesso.\n\nReinicie o App para refletir as mudanças.\n\nAgradecemos seu apoio!");
                    }
                    else
                    {
                        await page.Hide();

                        // A pending payment is stored as BUY-STATE, so IsTrial stays true until a
                        // later check finds it Purchased.
                        if (purchaseState == PurchaseState.PaymentPending)
                        {
                            AppSettings.set<PurchaseState>("BUY-STATE", purchaseState);

                            AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddMinutes(1));

                            await ShowDialog(page, "Compra em processamento", "A compra ainda está em processamento pela Loja de aplicativos.\n\nTente acessar a opção Premium em alguns instantes para verificar novamente o status do processamento.\n\nQuando o processamento for concluído e a compra autorizada pela Loja, iremos remover as publicidades e liberar todos os recursos do App.");

                            ret = false;
                        }
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                await page.Hide();
                string msg2 = "Erro buscando informações na Loja.";
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AlreadyOwned:
                        msg2 = "Este ítem já é seu e sua compra foi restaurada.";
                        AppSettings.set<PurchaseState>("BUY-STATE", PurchaseState.Restored);
                        AppSettings.set<bool>("BUY-STATEB", true);
                        AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddDays(4));
                        break;
                    case PurchaseError.UserCancelled:
                        msg2 = "O processo de compra/restauração foi cancelado.";
                        break;
                    case PurchaseError.GeneralError:
                    case PurchaseError.AppStoreUnavailable:
                        msg2 = "Loja não disponível no momento. Tente mais tarde.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        msg2 = "Serviço de pagamento não disponível no momento. Tente mais tarde.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        msg2 = "Pagamento inválido. Tente mais tarde.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        msg2 = "Pagamento não foi aprovado no momento. Tente mais tarde.";
                        break;
                    case PurchaseError.ItemUnavailable:
                        msg2 = "o Item Premium não foi localizado na Loja no momento. Tente mais tarde.";
                        break;
                }
                HelperClass.Log("Buy Failed #4: " + msg2 + " -> " + purchaseEx.Message);
                HelperClass.SendEvent("PURCHASE", "MakeBuy", "Exception: " + purchaseEx.Message);
                await ShowDialog(page, "Sobre a compra", (!string.IsNullOrEmpty(msg2) ? msg2 + "\n\n" + purchaseEx.Message : purchaseEx.Message + "\n\nEm caso de dúvidas, use o menu Reportar para falar com o Desenvolvedor."));
            }
            catch (Exception ex)
            {
                await page.Hide();
                HelperClass.Log("Buy Failed #3: " + ex.Message);
                // The store error is matched by the text of its message. A match marks the item
                // Restored and returns true, just as a successful purchase does.
                if (ex.Message.Contains("Este item já é seu"))
                {
                    AppSettings.set<PurchaseState>("BUY-STATE", PurchaseState.Restored);
                    AppSettings.set<bool>("BUY-STATEB", true);
                    AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddDays(3));
                    await ShowDialog(page, "Sobre a compra", "Compra restaurada com sucesso!");
                    ret = true;
                }
                else
                    await ShowDialog(page, "Erro na compra", "Não foi possível efetuar a compra no momento.\n\n" + ex.Message);
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            await page.Hide();
            return ret;
        }

        /// <summary>
        /// Looks through the store's in-app purchases for productId and records what it finds.
        /// Bought or restored: stores Restored, shows a dialog and returns true. Found in another
        /// state: stores that state and returns false, showing a dialog only for PaymentPending. No
        /// purchases at all: resets to Unknown. showMsg controls only the overlay and the error
        /// dialogs; the restored and pending dialogs always show. Exceptions are kept and handled
        /// after the try, so their dialogs appear before finally disconnects.
        /// </summary>
        public static async Task<bool> WasItemPurchased(string productId, BasePage page, bool showMsg = true)
        {
            InAppBillingPurchaseException purchaseEx = null;
            Exception ex = null;
            IInAppBilling billing = CrossInAppBilling.Current;
            try
            {
                try
                {
                    if (showMsg) await page.Show("Verificando");
                    bool connected = await billing.ConnectAsync(true);
                    if (!connected)
                    {
                        // With no store connection the state is left unchanged and LastCheckBuy is
                        // set only 10 minutes ahead, so the check comes round again soon.
                        AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddMinutes(10));
                        return false;
                    }

                    var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                    await page.Hide();
                    if (purchases != null && purchases.Any())
                    {
                        foreach (var purchase in purchases)
                        {
                            HelperClass.Log("Check Buy Products: " + purchase.ProductId);
                            if (purchase.ProductId == productId)
                            {
                                if (purchase.State == PurchaseState.Purchased || purchase.State == PurchaseState.Restored)
                                {
                                    try
                                    {
                                        AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddDays(3));
                                        HelperClass.Log("Purchase Restored from: " + purchase.TransactionDateUtc.ToShortDateString());

                                        AppSettings.set<PurchaseState>("BUY-STATE", PurchaseState.Restored);
                                        AppSettings.set<bool>("BUY-STATEB", true);

                                        await ShowDialog(page, "Compra restaurada", "A compra efetuada em " + purchase.TransactionDateUtc.ToShortDateString() + " foi restaurada com sucesso. Você não foi cobrado por isso.\n\nReinicie o App para refletir as mudanças.\n\nAgradecemos seu apoio!");

                                        AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddDays(3));
                                        return true;
                                    }
                                    catch (Exception ex2)
                                    {
                                        HelperClass.Log("WasItemPurchased Exception: Purchase Ack After Pending: " + ex2.Message);
                                    }
                                }
                                else if (purchase.State != PurchaseState.Purchased && purchase.State != PurchaseState.Restored)
                                {
                                    HelperClass.Log("Purchase Not Found/completed: " + purchase.State.ToString());
                                    AppSettings.set<PurchaseState>("BUY-STATE", purchase.State);
                                    AppSettings.set<bool>("BUY-STATEB", false);
                                    // A pending payment sets LastCheckBuy 1 minute ahead; any
                                    // other incomplete state sets it one day ahead.
                                    AppSettings.set<DateTime>("LastCheckBuy", purchase.State == PurchaseState.PaymentPending ? DateTime.Now.AddMinutes(1) : DateTime.Now.AddDays(1));
                                    if (purchase.State == PurchaseState.PaymentPending)
                                        await ShowDialog(page, "Compra em processamento", "A compra ainda está em processamento pela Loja de aplicativos.\n\nTente acessar a opção Premium em alguns minutos para verificar o status do processamento.\n\nQuando o processamento for concluído e a compra autorizada pela Loja, as publicidades não serão mais exibidas e todos os recursos Premium do App serão liberados.");
                                    return false;
                                }
                            }
                        }
                    }
                    else if (purchases != null && !purchases.Any())
                    {
                        HelperClass.Log("Purchases Empty");
                        AppSettings.set<PurchaseState>("BUY-STATE", PurchaseState.Unknown);
                        AppSettings.set<bool>("BUY-STATEB", false);
                        AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddDays(3));
                        return false;
                    }
                }
                catch (InAppBillingPurchaseException ex3)
                {
                    purchaseEx = ex3;
                }
                catch (Exception ex4)
                {
                    ex = ex4;
                }

                if (purchaseEx != null)
                {
                    await page.Hide();
                    string msg = "Erro buscando informações na Loja.";
                    switch (purchaseEx.PurchaseError)
                    {
                        // AlreadyOwned stores Restored, so IsTrial reads false from now on, yet
                        // this call still returns false.
                        case PurchaseError.AlreadyOwned:
                            msg = "Este ítem já é seu e sua compra foi restaurada.";
                            AppSettings.set<PurchaseState>("BUY-STATE", PurchaseState.Restored);
                            AppSettings.set<bool>("BUY-STATEB", true);
                            AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddDays(3));
                            break;
                        case PurchaseError.AppStoreUnavailable:
                            msg = "Loja não disponível no momento. Tente mais tarde.";
                            break;
                        case PurchaseError.BillingUnavailable:
                            msg = "Serviço de pagamento não disponível no momento. Tente mais tarde.";
                            break;
                        case PurchaseError.PaymentInvalid:
                            msg = "Pagamento inválido. Tente mais tarde.";
                            break;
                        case PurchaseError.PaymentNotAllowed:
                            msg = "Pagamento não foi aprovado no momento. Tente mais tarde.";
                            break;
                        // These errors keep the generic "Erro buscando informações na Loja." text.
                        case PurchaseError.InvalidProduct:
                        case PurchaseError.ProductRequestFailed:
                        case PurchaseError.ServiceUnavailable:
                            break;
                        case PurchaseError.RestoreFailed:
                            msg = "Não localizamos uma compra prévia na Loja.";
                            break;
                    }
                    HelperClass.Log("Purchase Failed #1: " + msg + " -> " + purchaseEx.Message);
                    AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddMinutes(10));
                    if (showMsg) await ShowDialog(page, "Informação", msg);
                }
                else if (ex != null)
                {
                    if (showMsg) await ShowDialog(page, "Erro na Loja", ex.Message);
                    HelperClass.Log("Purchase Failed #2: " + ex.Message);
                    AppSettings.set<DateTime>("LastCheckBuy", DateTime.Now.AddMinutes(10));
                }
            }
            finally
            {
                await billing.DisconnectAsync();
            }
            return false;
        }

        /// <summary>
        /// Posts a local notification for a package when notifications are enabled, which is the
        /// default. Packages with no situacao, or one containing "aguardando cadastro", are
        /// skipped. It fires when newText is given or the last event is under 2 days old; if the
        /// date cannot be parsed it fires anyway. Example: last event 3 days ago and no newText, so
        /// nothing is posted. The notification is built on the UI thread without waiting.
        /// </summary>
        internal static void Notify(TrackerViewObject obj, int count, Context context, string newText = null)
        {
            try
            {
                bool cbAtivarNotificacoes = AppSettings.get<bool>("cbAtivarNotificacoes", true);
                if (obj.situacao != null && !obj.situacao.ToLower().Contains("aguardando cadastro"))
                {
                    bool v = true;
                    try
                    {
                        DateTime dateLast = HelperClass.ConvertDateD(obj.lastDate);
                        v = !string.IsNullOrEmpty(newText) || ((DateTime.Now - dateLast).TotalDays < 2);
                    }
                    catch { v = true; }
                    if (cbAtivarNotificacoes && v)
                    {
                        HelperClass.Log("OBJ Notificando: " + obj.nome);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // With newText, that text replaces the upper-cased situacao and
                            // NextCodigo is appended to the code passed on. Without it, the code
                            // is passed alone.
                            new NotificationActivity().AddNotification(count, obj.nome.ToUpper(), (string.IsNullOrEmpty(newText) ? obj.situacao.ToUpper() : newText), obj.codigo + (!string.IsNullOrEmpty(newText) ? obj.NextCodigo : ""), context);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("OBJ Notify() : " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a push notification through the OneSignal REST API to one player ID and returns
        /// whether the response names a recipient. The title and the content (status plus an
        /// optional location line) are upper-cased. codigo is sent as data and also used as the
        /// thread and group key, so a package's messages are grouped together. The ttl of 86400
        /// seconds keeps an undelivered message for one day. Any failure, including an HTTP error
        /// status, which HttpWebRequest raises as an exception, is logged and returns false.
        /// </summary>
        public static async Task<bool> SendPushNotification(string userid, string codigo, string title, string status, string local, string transportadora)
        {
            bool ret = false;
            var request = WebRequest.Create("https://onesignal.com/api/v1/notifications") as HttpWebRequest;
            request.KeepAlive = false;
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            string cont = status + (string.IsNullOrEmpty(local) ? "" : "\n" + local);
            // The anonymous object is turned into the JSON body by HelperClass.JsonEncode, and its
            // field names are the API's parameter names.
            string req = HelperClass.JsonEncode(new { app_id = "YOUR_ONESIGNAL_APP_ID", headings = new { en = title.ToUpper() }, contents = new { en = cont.ToUpper() }, data = new { codigo }, ttl = "86400", priority = "10", thread_id = codigo, android_group = codigo, ios_badgeCount = 1, ios_badgeType = "Increase", existing_android_channel_id = "RennoToHigh01", include_player_ids = new[] { userid } });
            byte[] byteArray = Encoding.UTF8.GetBytes(req);
            string result = null;
            try
            {
                using (var writer = await request.GetRequestStreamAsync()) 
                {
                    await writer.WriteAsync(byteArray, 0, byteArray.Length);
                    using (var response = await request.GetResponseAsync() as HttpWebResponse)
                    {
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            result = await reader.ReadToEndAsync();
                            HelperClass.Log("Notification Result: " + result);
                            // Success is judged only by the response text containing
                            // "recipients":1. Any other response leaves the result false.
                            if (result != null && result.Contains("recipients\":1"))
                                ret = true;
                            reader.Close();
                        }
                        response.Close();
                        response.Dispose();
                    }
                    writer.Dispose();
                    return ret;
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("Send Notification Exception: " + ex.Message + " - " + ex.StackTrace);
            }
            return ret;
        }
    }
}
