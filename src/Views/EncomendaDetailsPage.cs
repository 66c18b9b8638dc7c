/*
 * Shows one tracked item with its list of events, and offers toolbar actions to rename, delete,
 * archive or unarchive, share, translate, refresh and open its web page. The page displays itself.
 * Assigning the binding context in the constructor fires the BindingContextChanged handler, which
 * compares the item with its stored copy, may start a refresh, and then calls RefreshEnter to push
 * the page onto Shell navigation. The status field picks which stored list the item lives in, and
 * from that which list page is used for deletes and archiving. The bound item's Updating flag acts
 * as a busy marker shared by Refresh, translation and OnDisappearing. On leaving, a finished item
 * in list 0 may be moved to list 1.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using Rg.Plugins.Popup.Extensions;
using Plugin.Share.Abstractions;
using RennoTo.Helpers;

namespace RennoTo.Views
{
    public partial class EncomendaDetailsPage : BasePage
    {
        /// <summary>
        /// Index of the stored list holding the item. 0 pairs with RemoteItemsPage and anything
        /// else with ItemsEntreguePage, as Handle_DeleteClicked shows. Callers pass 0 or 1, and 1
        /// also hides rename.
        /// </summary>
        int status = -1;

        /// <summary>
        /// The item passed in, kept apart from BindingContext. Rename copies new values into it,
        /// and the BindingContextChanged handler reads its codigo, type and objetos.
        /// </summary>
        TrackerViewObject obj;
        public EncomendaDetailsPage(int status, TrackerViewObject item)
        {
            InitializeComponent();
            this.Title = "  ";
            obj = item;
            // Opacity 0 marks the page as not yet pushed, and RefreshEnter checks it to push only
            // once.
            refreshView.Opacity = 0;
            this.status = status;
            // Removing before adding keeps exactly one subscription.
            this.BindingContextChanged -= EncomendaDetailsPage_BindingContextChanged;
            this.BindingContextChanged += EncomendaDetailsPage_BindingContextChanged;
            // Setting the context fires the handler, which ends by pushing this page, so building
            // the page is enough to show it.
            this.BindingContext = obj;
            if (string.IsNullOrEmpty(obj.url) || obj.url.Length < 4 || !obj.url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                ToolbarItems.Remove(btnWeb);
            }
            // Translation is offered per item type.
            if (!App.PL.GetCanTranslate(obj.type))
            {
                ToolbarItems.Remove(btnTraduzir);
            }
            try
            {         
                // Status 1 is the archived list, where renaming is not offered.
                if (status == 1)
                {
                    ToolbarItems.Remove(btnRename);
                    obj.objetos = obj.objetos;
                }
            }
            catch { }
        }
        /// <summary>
        /// Runs on every binding context change, including the one made in the constructor.
        /// </summary>
        async void EncomendaDetailsPage_BindingContextChanged(object sender, EventArgs e)
        {
            try
            {
                bool updating = false;
                // Updating is read before the await, so later changes to the flag don't count
                // here.
                if (BindingContext is TrackerViewObject oo)
                {
                    updating = oo.Updating;
                }
                // A null stored copy throws inside the try, and that skips the refresh check.
                TrackerViewObject st = await AppSettings.GetEncomenda(status, obj.codigo);
                await HelperClass.Sleep(50);
                // Refreshes when an update is flagged, or when the stored copy has more events of
                // the same type. Example: stored 5 events, shown 3, same type gives a refresh.
                // Refresh itself does nothing while the bound item's Updating is still set.
                if (updating || (st.objetos != null && st.objetos.Count() > obj.objetos.Count() && st.type == obj.type))
                {
                    // Not awaited, so the page is pushed and faded in while the update continues.
                    Refresh();
                }
            }
            catch { }
            // This runs whether or not a refresh started, including after an exception above.
            RefreshEnter();
        }

        /// <summary>
        /// Shows the page: it is pushed onto the current navigation on the first call, while
        /// refreshView is still hidden, and refreshView is faded in.
        /// </summary>
        async void RefreshEnter()
        {
            // Only the first call sees 0, because the fade below leaves it at 1. A later context
            // change, such as after a rename, just fades.
            if (refreshView.Opacity == 0)
                await Shell.Current.Navigation.PushAsync(this, AppHelper.PushAnimate);
            await refreshView.FadeTo(1, 300, Easing.Linear);
        }

        /// <summary>
        /// Releases the page. Clearing the context also fires the BindingContextChanged handler,
        /// and with no item bound, Refresh finds nothing to update.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            this.BindingContext = null;
            GC.Collect();
        }


        /// <summary>
        /// On leaving list 0, an item whose status is 7 or 8 is moved to list 1. This happens only
        /// if it is not updating, has events, was not just updated, its first event isn't shown
        /// translated, and it is still stored in list 0.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is TrackerViewObject oo)
            {
                if (!oo.Updating && status == 0)
                {
                    // Any() is checked first so that objetos[0] exists.
                    if (oo.objetos.Any() && !oo.WasUpdate && !oo.objetos[0].isTranslate && AppSettings.EncomendaExists(oo.codigo, 0))
                    {
                        if (oo.status == 7 || oo.status == 8)
                        {
                            // The setting defaults to 1, so the move happens unless it was set to
                            // 0 or below.
                            int moverFinalizadas = AppSettings.get<int>("MoverFinalizadasPckr", 1);
                            if (moverFinalizadas > 0)
                            {
                                HelperClass.Log($"Movendo encomenda Finalizada após visualizada: {oo.codigo} -> {oo.status}");
                                // The item is deleted from list 0 before being added to list 1, so
                                // it is never in both. The short wait comes before the list page
                                // reloads from storage.
                                await AppSettings.DelEncomenda(0, oo.codigo, false);
                                await AppSettings.AddEncomenda(1, oo);
                                await HelperClass.Sleep(100);
                                await RemoteItemsPage.ReloadItems(false, false);
                            }
                        }
                    }
                }
            }
            // Runs on every exit, whether or not the item was moved.
            HelperClass.DestroyAdMob(adMob, true);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Trial users get an ad. The view is created the first time, when the container is
            // empty, and reloaded on later appearances.
            if (AppHelper.IsTrial)
            {
                if (adMob != null && adMob.Children != null && !adMob.Children.Any())
                {
                    adMob.IsVisible = true;
                    adMob.Children.Add(new AdControlView("ca-app-pub-0000000000000000/0000000000"));
                }
                else
                    HelperClass.ReloadAdMob(adMob);
            }
            else
            {
                // Non-trial users never see the container.
                adMob.IsVisible = false;
            }
        }
        
        /// <summary>
        /// A toolbar item's BindingContext is used as the item to rename.
        /// </summary>
        async void Handle_RenameClicked(object sender, System.EventArgs e)
        {
            var resp = (sender as MenuItem).BindingContext;
            if (resp is TrackerViewObject objeto)
            {
                objeto = await AppHelper.RenameItem(this, objeto);
                // Copying the result into obj keeps later reads of obj, such as in the handler, in
                // line with the new name.
                obj.Update(objeto);
                this.BindingContext = objeto;
            }
        }
        async void Handle_DeleteClicked(object sender, System.EventArgs e)
        {
            var resp = (sender as MenuItem).BindingContext;
            if (resp is TrackerViewObject objeto)
            {
                // The page is popped first, and the short wait lets navigation settle before the
                // item is removed from the list chosen by status.
                await Navigation.PopAsync(AppHelper.PushAnimate);
                await HelperClass.Sleep(100);
                await AppHelper.DeleteItem(status == 0 ? RemoteItemsPage.GetItems() : ItemsEntreguePage.GetItems(), objeto.codigo, status, RemoteItemsPage.remoteItemsPage);
            }
        }
        void Handle_CloseClicked(object sender, System.EventArgs e)
        {
            // The pop is fire-and-forget; the discard drops the task.
            _ = Navigation.PopAsync(AppHelper.PushAnimate);
        }
        async void Handle_ShareClicked(object sender, System.EventArgs e)
        {
            try
            {
                // Does nothing on platforms where sharing isn't supported.
                if(Plugin.Share.CrossShare.IsSupported)
                {
                    var resp = BindingContext;
                    if (resp is TrackerViewObject objeto)
                    {
                        // The link is the URL, a blank line, then the code. A code longer than 20
                        // characters is dropped.
                        string link = objeto.url ?? "";
                        string codigo = objeto.codigo; if(codigo == null || codigo.Length>20){ codigo = ""; }
                        link = $"{link}\n\n{codigo}";
                        // With no URL and no code, link is just "\n\n", which is under 5
                        // characters and becomes empty. Example: URL null, code "AB123" gives
                        // "\n\nAB123", 7 characters, kept.
                        if(link == null || link.Length < 5){ link = ""; }
                        string resposta = await DisplayActionSheet("Compartilhar", "Cancelar", null, new string[] {
                                                    "Apenas o código/URL",
                                                    "Apenas a última movimentação",
                                                    "Código/URL e a última movimentação",
                                                    "Toda movimentação",
                                                    "Copiar o código",
                                                    "QRCode para inclusão em outro dispositivo"
                                                    });
                        string text = "";
                        // A null answer matches no case, leaves text empty, and shares nothing.
                        switch (resposta)
                        {
                            case "Cancelar":
                            case "":
                                return;
                            case "Código/URL e a última movimentação":
                                text = objeto.nome + " - " + objeto.situacao + "\n" + link;
                                break;
                            case "Apenas a última movimentação":
                                text = objeto.nome + " - " + objeto.situacao;
                                break;
                            case "Toda movimentação":
                                string txt = "";
                                foreach (StatusObject o in objeto.objetos)
                                {
                                    txt += $"{o.data} - {o.situacao}\n";
                                }
                                text = $"{objeto.nome}:\n\n{txt}\n\n{link}";
                                break;
                            case "Apenas o código/URL":
                                text = $"{objeto.nome}\n{link}";
                                break;
                            case "QRCode para inclusão em outro dispositivo":
                                // The explanation appears once; the flag is cleared before the
                                // dialog so it won't repeat.
                                if (AppSettings.get<bool>("ShowQRCodeInfo-V1", true))
                                {
                                    AppSettings.set<bool>("ShowQRCodeInfo-V1", false);
                                    await AppHelper.ShowDialog(this, "Compartilhar via QRCode", "O QRCode gerado é para ser lido por este mesmo App em outro dispositivo, e adicionará esta encomenda à lista de rastreio.", "OK");
                                }
                                // Six fields joined by semicolons in a fixed order: nome, type,
                                // codigo, cookie, NextCodigo, Tracker.
                                ZXingBarcodeImageView barcodeView = GenerateQR($"{objeto.nome};{objeto.type};{objeto.codigo};{objeto.cookie};{objeto.NextCodigo};{objeto.Tracker}");
                                PopupImagePage popup = new PopupImagePage(this, barcodeView);
                                await Navigation.PushPopupAsync(popup, AppHelper.PushAnimate);
                                break;
                            // When a secondary code exists, the user picks. ShowDialog returning
                            // true means the first button, the main code.
                            case "Copiar o código":
                                if(!string.IsNullOrEmpty(objeto.NextCodigo))
                                {
                                    bool useCodigo = await AppHelper.ShowDialog(this, "Copiar código", $"Deseja copiar o código principal \"{objeto.codigo}\", ou o secundário \"{objeto.NextCodigo}\"?", "Principal", "Secundário");
                                    if(useCodigo)
                                        await SetTextClipboard(objeto.codigo);
                                    else
                                        await SetTextClipboard(objeto.NextCodigo);
                                }
                                else
                                    await SetTextClipboard(objeto.codigo);
                                break;
                        }
                        // The QR and copy options leave text empty, so only the text options reach
                        // the share sheet.
                        if (!string.IsNullOrEmpty(text) && text != "Cancelar")
                        {
                            await Plugin.Share.CrossShare.Current.Share(new ShareMessage { Title = objeto.nome, Text = text }, null);
                        }
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Builds a QR view encoded at 900 by 900, requested at that same size and centered; the
        /// popup page displays it.
        /// </summary>
        ZXingBarcodeImageView GenerateQR(string codeValue)
        {
            ZXingBarcodeImageView barcodeView = new ZXingBarcodeImageView();
            barcodeView.BarcodeFormat = ZXing.BarcodeFormat.QR_CODE;
            barcodeView.BarcodeOptions = new ZXing.QrCode.QrCodeEncodingOptions() { Height = 900, Width = 900 };
            barcodeView.BarcodeValue = codeValue;
            barcodeView.VerticalOptions = LayoutOptions.CenterAndExpand;
            barcodeView.HorizontalOptions = LayoutOptions.CenterAndExpand;
            barcodeView.WidthRequest = 900;
            barcodeView.HeightRequest = 900;
            return barcodeView;
        }

        /// <summary>
        /// Status 0 archives the item from the pending list, and any other status moves it back.
        /// The page is popped only after the user confirms and the move completes. Errors are
        /// logged and the page stays.
        /// </summary>
        async void Handle_FinalizarClicked(object sender, System.EventArgs e)
        {
            try
            {
                var resp = (sender as MenuItem).BindingContext;
                if (resp is TrackerViewObject objeto)
                {
                    if (status == 0)
                    {
                        if (await AppHelper.ShowDialog(this, "Arquivar", $"Arquivar a Encomenda {objeto.nome}?\n\nEla será movida para Finalizadas e não será mais atualizada.", "Arquivar", "Cancelar"))
                        {
                            await AppHelper.ArchiveItem(RemoteItemsPage.remoteItemsPage.pendentesViewModel.Items, objeto.codigo, 0, this);
                            await Navigation.PopAsync(AppHelper.PushAnimate);
                        }
                    }
                    else
                    {
                        if (await AppHelper.ShowDialog(this, "Desarquivar", $"Desarquivar a Encomenda {objeto.nome}?\n\nEla será movida para Pendentes e voltará a ser atualizada.", "Desarquivar", "Cancelar"))
                        {
                            await AppHelper.ArchiveItem(ItemsEntreguePage.itemsEntreguePage.entreguesViewModel.Items, objeto.codigo, 1, this);
                            await Navigation.PopAsync(AppHelper.PushAnimate);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log($"Arquivar Exception: {ex.Message}");
            }
        }        

        /// <summary>
        /// Translates events that have no translation yet. When there are none, or when the result
        /// is discarded, it flips each translated event between original and translated text.
        /// Example: 4 events all showing the translation switch back to the original.
        /// </summary>
        async void Handle_TraduzirClicked(object sender, System.EventArgs e)
        {
            var resp = BindingContext;
            if (resp is TrackerViewObject obj)
            {
                try
                {
                    // Set for the whole operation and cleared in finally, so Refresh and
                    // OnDisappearing stay away from the item meanwhile.
                    obj.Updating = true;
                    if (obj.objetos.Any() && String.IsNullOrEmpty(obj.objetos[0].situacaoTranslate))
                    {
                        // The loading overlay appears only when the first event still needs
                        // translating.
                        await Show("Traduzindo");
                    }
                    List<string> ret = null;
                    Translator tr = new Translator();
                    List<string> lista = new List<string>();
                    foreach (StatusObject o in obj.objetos)
                    {
                        if (String.IsNullOrEmpty(o.situacaoTranslate))
                        {
                            lista.Add(o.situacao);
                        }
                    }
                    if (lista.Any())
                    {
                        ret = await tr.Translate(lista);
                        // A result count differing from the input count is discarded, and the
                        // toggle branch runs instead.
                        if (ret.Count != lista.Count)
                        {
                            ret = null;
                        }
                    }
                    // The list fades out before its texts change and fades back in from finally.
                    await ItemsListView.FadeTo(0, 300, Easing.Linear);
                    await Hide();
                    if (ret != null && ret.Any())
                    {
                        // The i-th translated string is stored on the i-th event of objetos,
                        // starting at index 0.
                        for (int i = 0; i < ret.Count; i++)
                        {
                            obj.objetos[i].situacaoTranslate = ret[i];
                            obj.objetos[i].isTranslate = true;
                        }
                    }
                    else
                    {
                        foreach (StatusObject o in obj.objetos)
                        {
                            // Only events that have a translation are toggled; the rest keep their
                            // original text.
                            if (o.isTranslate || !String.IsNullOrEmpty(o.situacaoTranslate))
                            {
                                o.isTranslate = !o.isTranslate;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    await Hide();
                    HelperClass.Log($"Traduzir Exception: {ex.Message}");
                }
                finally
                {
                    obj.Updating = false;
                    // Runs even after an error. The item is saved to its list, then the context is
                    // set to null and back to force every binding to re-read the item. Each of
                    // those assignments fires the BindingContextChanged handler.
                    obj.objetos = obj.objetos;
                    await AppSettings.AddEncomenda(status, obj);
                    this.BindingContext = null;
                    this.BindingContext = obj;
                    await ItemsListView.FadeTo(1, 300, Easing.Linear);
                    HelperClass.SendEvent("TRADUZIR", obj.type_name, obj.codigo);
                }
            }
        }
        /// <summary>
        /// The URL is checked again because the context can change after the constructor's check,
        /// and it is trimmed before loading.
        /// </summary>
        async void Handle_WebClicked(object sender, System.EventArgs e)
        {
            try
            {
                if (this.BindingContext is TrackerViewObject objeto)
                {
                    if (string.IsNullOrEmpty(objeto.url) || !objeto.url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                    await Navigation.PushAsync(new ViewWebPage(objeto.url.Trim()) { Title = "Ver na Web" }, AppHelper.PushAnimate);
                }
            }
            catch { }
        }

        /// <summary>
        /// Keeps the pull spinner and the item's Updating flag in step. The flag is cleared here at
        /// the end of Refresh.
        /// </summary>
        void SetRefreshing(bool refresh)
        {
            refreshView.IsRefreshing = refresh;
            if (BindingContext is TrackerViewObject viewObject)
            {
                viewObject.Updating = refresh;
            }
        }
        /// <summary>
        /// The Updating guard stops overlapping runs, and the flag is set before the 500 ms wait.
        /// What happens next depends on updatestatus: 1 saves the item if it is still stored, and 2
        /// saves it if it exists in list 0. Otherwise an item not updated from the network in over
        /// 3 hours is reported. Example: last update at 10:00 and now 14:00 means 10:00 is before
        /// 11:00, so it is reported.
        /// </summary>
        async Task Refresh()
        {
            try
            {
                var resp = this.BindingContext;
                if (resp is TrackerViewObject obj && !obj.Updating)
                {
                    obj.Updating = true;
                    await HelperClass.Sleep(500);
                    await new CheckEncomendas(App.PL).Atualiza(obj, false);
                    if (obj.updatestatus == 1)
                    {
                        if (AppSettings.EncomendaExists(obj.codigo, true))
                        {
                            await AppSettings.AddEncomenda(status, obj, true);
                        }
                    }
                    else if (obj.updatestatus == 2)
                    {
                        if (AppSettings.EncomendaExists(obj.codigo, 0))
                        {
                            obj.Update(obj);
                            await AppSettings.AddEncomenda(status, obj, true);
                        }
                    }
                    else if (obj.LastNetUpdate < DateTime.Now.AddHours(-3))
                    {
                        await AppHelper.EncError(obj, true, this);
                    }
                    // The current list from RemoteItemsPage is passed on, and the time is recorded
                    // only when the call returns true.
                    if (await AppSettings.SwitchPushRemote(RemoteItemsPage.GetItems().ToList()))
                    {
                        AppSettings.set("UpdateStatusRemote", DateTime.Now);
                    }
                    SetRefreshing(false);
                    HelperClass.SendEvent("ATUALIZAR", obj.type_name, obj.codigo);
                }
            }
            catch { SetRefreshing(false); refreshView.Opacity = 1d; }
        }
        /// <summary>
        /// Pull-to-refresh handler.
        /// </summary>
        async void Handle_Refreshing(object sender, EventArgs e)
        {
            await Refresh();
        }

        /// <summary>
        /// Opens a link found in a tapped event. The text is searched in the order situacao,
        /// destino, then origem, and the first link found wins.
        /// </summary>
        async void Handle_ItemSelected(object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            try
            {
                if (ItemsListView.SelectionMode == SelectionMode.Single)
                {
                    if (ItemsListView.SelectedItem != null && e.CurrentSelection != null && e.CurrentSelection.Count == 1)
                    {
                        if (e.CurrentSelection[0] is StatusObject evento)
                        {
                            // Selection is switched off while the tap is handled, so changes made
                            // below don't start this handler again.
                            ItemsListView.SelectionMode = SelectionMode.None;
                            string url = null;
                            if (!String.IsNullOrEmpty(evento.situacao))
                            {
                                url = HelperClass.GetLink(evento.situacao);
                            }
                            if (String.IsNullOrEmpty(url) && !String.IsNullOrEmpty(evento.destino))
                            {
                                url = HelperClass.GetLink(evento.destino);
                            }
                            if (String.IsNullOrEmpty(url) && !String.IsNullOrEmpty(evento.origem))
                            {
                                url = HelperClass.GetLink(evento.origem);
                            }
                            await HelperClass.Sleep(100);
                            // Both selection properties are cleared before selection is turned
                            // back on, so the same entry can be tapped again and turning it on
                            // does not report the old selection a second time.
                            ItemsListView.SelectedItems = null;
                            ItemsListView.SelectedItem = null;
                            ItemsListView.SelectionMode = SelectionMode.Single;
                            if (!string.IsNullOrEmpty(url))
                            {
                                // URLs containing that text open outside the app; others open in
                                // an in-app web page.
                                if (url.Contains("correios", StringComparison.OrdinalIgnoreCase))
                                {
                                    await Xamarin.Essentials.Launcher.OpenAsync(url);
                                }
                                else
                                {
                                    await Navigation.PushAsync(new ViewWebPage(url) { Title = "WEB" }, AppHelper.PushAnimate);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log($"Details Handle_ItemSelected Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Clipboard errors are ignored, and the copy silently does nothing.
        /// </summary>
        private async Task SetTextClipboard(string codigo)
        {
            try
            {
                await Xamarin.Essentials.Clipboard.SetTextAsync(codigo);
            }
            catch { }
        }
    }
}
