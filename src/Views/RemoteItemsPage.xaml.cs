/*
 * Shows the in-transit tracked items, which are stored list 0 in AppSettings, and keeps them
 * refreshed, moves finished or stale ones to list 1, and opens items whose codes were queued. The
 * constructor stores the single page instance in the static remoteItemsPage, and the static
 * methods work through that instance's view model and controls, so the page must be built before
 * they run. ReloadItems is the main path: UpdateRemoteBase loads stored items, the view model's
 * LoadItems updates them, FormatEncomendas moves items between lists, and a second
 * UpdateRemoteBase shows the result. The static flags loading, updated and loaded record how far a
 * reload has got. AddToOpen and the end of ReloadItems check these flags to decide when the codes
 * queued in toOpen can be opened through OpenEncomenda and OpenEnc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoTo.Helpers;
using Xamarin.Essentials;
using System.Threading.Tasks;
using ZXing.Common;
using Android.App;
using RennoTo.Models;
using Plugin.InAppBilling;
using Plugin.Badge.Abstractions;
using System.Windows.Input;
using AndroidX.Core.App;
using System.Collections.Specialized;
using RastreadorBasics.Shared.Plugins;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteItemsPage : BasePage
    {
        /// <summary>
        /// The page's binding context. Its Items collection is what the list shows and what every
        /// static helper reads through remoteItemsPage.
        /// </summary>
        internal PendentesViewModel pendentesViewModel;
        /// <summary>
        /// Codes waiting to be opened. The list is null until the first AddToOpen call, and
        /// OpenEncomenda empties it after it starts the opens.
        /// </summary>
        private static List<string> toOpen = null;
        /// <summary>
        /// Set to true once a reload has finished. IsLoading treats false as still loading, and
        /// AddToOpen will not open anything while it is false. The constructor, ClearToOpen and
        /// OnAppearing reset it to false.
        /// </summary>
        internal static bool updated = false;
        /// <summary>
        /// Empty-list view built by the first constructor and reused after that. Its add button
        /// stays wired to the page that built it.
        /// </summary>
        private static DataTemplate emptyDataTemplate = null;
        /// <summary>
        /// Single page instance, set in the constructor. ReloadItems, SetViewLoading and
        /// UpdateRemoteBase use it without checking for null.
        /// </summary>
        public static RemoteItemsPage remoteItemsPage;
        /// <summary>
        /// True while a ReloadItems call that got past its reentry guard is still running.
        /// Handle_Refreshing, OnAppearing and makeReaded_Clicked check it and do nothing while it
        /// is set.
        /// </summary>
        public static bool loading = false;
        /// <summary>
        /// Set to true once any ReloadItems call has finished, because its finally block sets it
        /// every time. ClearToOpen clears it only when the queue list exists.
        /// </summary>
        public static bool loaded = false;
        /// <summary>
        /// Only AddToOpen takes this lock around its work on toOpen.
        /// </summary>
        private static readonly object toOpenLock = new object();

        /// <summary>
        /// A new Command is created each time this property is read. It passes the bound item code,
        /// list 0 and this page to AppHelper.DeleteItem, which works on the live Items collection.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return new Command<string>(async (string codigo) =>
                {
                    await AppHelper.DeleteItem(pendentesViewModel.Items, codigo, 0, this);
                });
            }
        }

        /// <summary>
        /// Works like DeleteCommand, but calls AppHelper.ArchiveItem for list 0.
        /// </summary>
        public ICommand ArchiveCommand
        {
            get
            {
                return new Command<string>(async (string codigo) =>
                {
                    await AppHelper.ArchiveItem(pendentesViewModel.Items, codigo, 0, this);
                });
            }
        }


        /// <summary>
        /// Queues a code and opens it at once if the page is ready. Ready means items are shown, a
        /// reload has finished (loaded), no reload is running, and updated is set. Otherwise the
        /// code waits until the end of the next ReloadItems.
        /// </summary>
        public static void AddToOpen(string codigo)
        {
            try
            {
                lock (toOpenLock)
                {
                    // A null code returns before the list is created, so nothing is queued.
                    if (codigo == null)
                        return;

                    if (toOpen == null)
                        toOpen = new List<string>();

                    // Duplicates are matched without regard to case, so queuing "abc" and then
                    // "ABC" stores only the first. A duplicate still reaches the readiness check
                    // below.
                    if (!toOpen.Where(a => a.Equals(codigo, StringComparison.OrdinalIgnoreCase)).Any())
                    {
                        toOpen.Add(codigo);
                        HelperClass.Log("AddToOpen Add: " + codigo);
                    }

                    // GetItems never returns null, so when no page exists the empty list fails
                    // this check and the code stays queued.
                    if (toOpen.Any() && (GetItems()).Any() && loaded && (!loading && updated))
                    {
                        HelperClass.Log("AddToOpen Loaded: " + codigo);

                        // Opening navigates and shows pages, so a call from a background thread is
                        // posted to the main thread. The posted open runs after this lock is
                        // released.
                        if (!MainThread.IsMainThread)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                OpenEncomenda();
                            });
                        }
                        else
                        {
                            OpenEncomenda();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure is only logged. The code may already be in the queue by then.
                HelperClass.Log("AddToOpen Exception: " + e.Message);
            }
        }
        /// <summary>
        /// Empties the queue and resets the flags, so IsLoading reports true until the next
        /// ReloadItems finishes. loaded is reset only when the queue list already exists.
        /// </summary>
        public static void ClearToOpen()
        {
            try
            {
                HelperClass.Log("ClearToOpen.");

                if (toOpen != null)
                {
                    toOpen.Clear();
                    loaded = false;
                }

                updated = false;
                loading = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts OpenEnc for each distinct queued code, then clears the queue. OpenEnc is async
        /// void, so the queue is cleared as soon as every open has reached its first await, not
        /// when the opens finish.
        /// </summary>
        private static void OpenEncomenda()
        {
            try
            {
                if (toOpen != null && toOpen.Any())
                {
                    HelperClass.Log("OpenEncomenda -> " + toOpen.Count.ToString());

                    // Distinct uses the default case-sensitive string comparison. AddToOpen has
                    // already removed case-insensitive duplicates.
                    List<string> all = toOpen.Distinct().ToList();

                    foreach (string codigo in all)
                    {
                        OpenEnc(codigo);
                    }

                    toOpen.Clear();
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Returns the live collection, or a new empty one when the page or view model does not
        /// exist yet. Callers can therefore call Any or Where without checking for null, but
        /// anything added to the empty fallback is lost.
        /// </summary>
        public static ObservableRangeCollection<TrackerViewObject> GetItems()
        {
            if (remoteItemsPage != null && remoteItemsPage.pendentesViewModel != null)
                return remoteItemsPage.pendentesViewModel.Items;
            else
                return new ObservableRangeCollection<TrackerViewObject>();
        }

        /// <summary>
        /// True while a reload is running, and also after ClearToOpen or the constructor until a
        /// reload sets updated again.
        /// </summary>
        public static bool IsLoading()
        {
            return (loading || !updated);
        }

        /// <summary>
        /// Clears only the shown collection. The stored list 0 in AppSettings is not changed.
        /// </summary>
        public static void ClearList()
        {
            if (remoteItemsPage != null && remoteItemsPage.pendentesViewModel != null && remoteItemsPage.pendentesViewModel.Items != null)
                remoteItemsPage.pendentesViewModel.Items.Clear();
        }

        static bool _SortOrder;

        /// <summary>
        /// The setter saves the value to "OrderByLastUpdate" on every assignment. Sort_Clicked
        /// reads that setting back to toggle it, and its snackbar text shows that true means
        /// ordering by the most recent movement.
        /// </summary>
        public static bool SortOrder
        {
            get
            {
                return _SortOrder;
            }
            internal set
            {
                _SortOrder = value;
                AppSettings.set<bool>("OrderByLastUpdate", _SortOrder);
            }
        }
        /// <summary>
        /// Pull-to-refresh handler. It is ignored while a reload runs or before the first one has
        /// finished. The handler unsubscribes itself for the length of the forced update, so a
        /// Refreshing event raised during that reload cannot start a nested one.
        /// </summary>
        private async void Handle_Refreshing(object sender, EventArgs e)
        {
            if (loading == false && loaded)
            {
                remoteItemsPage.refreshView.Refreshing -= remoteItemsPage.Handle_Refreshing;
                refreshView.IsEnabled = true;

                await ReloadItems(true, true);

                remoteItemsPage.refreshView.Refreshing += remoteItemsPage.Handle_Refreshing;
            }
        }

        /// <summary>
        /// Runs on every change to Items while subscribed. It updates the tab badge from the stored
        /// total, shows the empty template when the list becomes empty, and rebuilds the grid
        /// layout for the new count. ReloadItems detaches it during bulk updates.
        /// </summary>
        private async void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            TabBadge.SetBadgeText(remoteItemsPage, AppSettings.GetEncomendasTotal(0).ToString());

            if (!pendentesViewModel.Items.Any())
            {
                remoteItemsPage.ItemsListView.EmptyViewTemplate = emptyDataTemplate;
            }

            remoteItemsPage.ItemsListView.ItemsLayout = AppHelper.GetGridItemsLayout(AppSettings.GetEncomendasTotal(0));        
        }

        /// <summary>
        /// Changes the refresh spinner only when the state would actually change. If nothing is
        /// stored and the spinner is off, or the spinner already matches lo, it just waits 350 ms.
        /// Example: lo true, spinner off and 3 stored items, so the spinner turns on and the method
        /// waits 500 ms. Turning the spinner off does not wait.
        /// </summary>
        public static async Task SetViewLoading(bool lo)
        {
            if ((AppSettings.GetEncomendasTotal(0) == 0 && !remoteItemsPage.refreshView.IsRefreshing) || (lo && remoteItemsPage.refreshView.IsRefreshing) || (!lo && !remoteItemsPage.refreshView.IsRefreshing))
            {
                await HelperClass.Sleep(350);
                return;
            }

            if (remoteItemsPage != null && remoteItemsPage.refreshView != null)
            {
                remoteItemsPage.refreshView.IsRefreshing = lo;
            }

            if (lo)
            {
                await HelperClass.Sleep(500);
            }
        }

        /// <summary>
        /// Automatic search for new items, gated by the "TryAutoCheck" setting. ReloadItems starts
        /// it without awaiting it because it is async void. It runs the OneDrivePage sync when that
        /// page exists and its check passes. For non-trial users it also searches a saved CPF or
        /// CNPJ that passes validation.
        /// </summary>
        static async void SearchNewItems()
        {
            if (AppSettings.get("TryAutoCheck", false))
            {
                // The search interval in minutes, compared against the elapsed time since
                // "LastAutoCheck" in the condition below.
                int minutos = 360;

                // Compares elapsed minutes, so with minutos at 360 the automatic search runs at most
                // once every 360 minutes; the time is saved before searching so a failing search
                // still waits the full interval.
                if ((DateTime.Now - AppSettings.get<DateTime>("LastAutoCheck")).TotalMinutes >= minutos)
                {
                    AppSettings.set<DateTime>("LastAutoCheck", DateTime.Now);

                    DateTime dtInit = DateTime.Now;

                    MercadoLivreEnvios mercadoLivre = new MercadoLivreEnvios();

                    if (OneDrivePage.oneDrivePage != null && mercadoLivre.IsAuthenticate())
                    {
                        HelperClass.Log("Auto check Mercado Livre");

                        await OneDrivePage.oneDrivePage.StartSyncML(false);
                    }

                    string cpf = AppSettings.get("CPFCNPJ", string.Empty);

                    if (!AppHelper.IsTrial && !string.IsNullOrEmpty(cpf))
                    {
                        if (HelperClass.IsCnpj(cpf) || HelperClass.IsCpf(cpf))
                        {
                            HelperClass.Log("Auto check CPF: " + cpf);

                            AutoPage.SetSearch(cpf);
                        }
                    }

                    // Time is measured from dtInit, so it covers the awaited sync and the search
                    // setup above. Only a run longer than 45 seconds asks the user, and a true
                    // result from the dialog turns the automatic search off.
                    if ((DateTime.Now - dtInit).TotalSeconds > 45)
                    {
                        if (await AppHelper.ShowDialog(remoteItemsPage, "Busca automática", "A busca automática de novas encomendas está levando mais tempo que o previsto devido alguma instabilidade/lentidão nas transportadoras pesquisadas.\n\nGostaria de manter a busca ativa mesmo assim?", "Desativar", "Manter ativa"))
                        {
                            AppSettings.set<bool>("TryAutoCheck", false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the shown list. With update true, items are refreshed through the view model and
        /// remote plugins, and the version and purchase prompts, automatic search, error check and
        /// remote version fetch run too. With force true alone, LoadItems runs without update. With
        /// both false, as Sort_Clicked and makeReaded_Clicked use it, stored items are shown again
        /// and only their dates are refreshed.
        /// </summary>
        public static async Task ReloadItems(bool force = false, bool update = true)
        {
            // Marks this call as the one that set loading, so the finally block clears loading
            // only for the call that owns it.
            bool running = false;
            try
            {
                try
                {
                    // Reentry guard: a second call while loading is true does nothing except reset
                    // the notify count and badges below, then run the finally block. Only the
                    // reload that set loading, and has not cleared it yet, clears it there.
                    if (remoteItemsPage != null && !loading)
                    {
                        loading = true;
                        running = true;
                        // Cleared so that AddToOpen and IsLoading treat the list as not ready
                        // until this reload decides the outcome.
                        updated = false;

                        HelperClass.Log("ReloadItems Started");

                        // With nothing stored there is nothing to update, so updated is set at
                        // once and the empty template is shown.
                        if (AppSettings.GetEncomendasTotal(0) == 0)
                        {
                            HelperClass.Log("ReloadItens Empty.");

                            remoteItemsPage.ItemsListView.EmptyView = "";
                            updated = true;
                            remoteItemsPage.ItemsListView.EmptyViewTemplate = emptyDataTemplate;
                        }
                        else
                        {
                            // The sort and search toolbar items are turned off while the list is
                            // rebuilt. The code below and the finally block turn them back on.
                            remoteItemsPage.sort.IsEnabled = false;
                            remoteItemsPage.search.IsEnabled = false;
                        }

                        await HelperClass.MakeNetworkHandler();

                        // The spinner is shown only when there are stored items. With update
                        // false, SetViewLoading(false) normally just waits.
                        if (AppSettings.GetEncomendasTotal(0) > 0)
                        {
                            await SetViewLoading(update);
                        }

                        // This first load shows the stored items before any network update, and
                        // makes sure ItemsSource is set.
                        await UpdateRemoteBase(update);

                        // When not updating, items keep their stored state, and only UpdateDates
                        // is called on each one.
                        if (!update)
                        {
                            foreach (TrackerViewObject t in GetItems())
                                t.UpdateDates();
                        }

                        if (AppSettings.GetEncomendasTotal(0) > 0)
                        {
                            // The change handler is detached so that ReplaceRange and the per-item
                            // changes during the update do not recompute badges and layout each
                            // time. It is attached again near the end.
                            remoteItemsPage.pendentesViewModel.Items.CollectionChanged -= remoteItemsPage.Items_CollectionChanged;

                            // Stays true when LoadItems is skipped, so a plain reload still marks
                            // the list as updated.
                            bool ret = true;

                            if (update || force)
                            {
                                // The second argument is true when force is set or codes are
                                // waiting in toOpen.
                                ret = await remoteItemsPage.pendentesViewModel.LoadItems(remoteItemsPage.pendentesViewModel.Items, (force || (toOpen != null && toOpen.Any())), update);

                                // FormatEncomendas moves stale or finished items to list 1 in
                                // storage only. The UpdateRemoteBase that follows reloads list 0
                                // so those items leave the screen, so this order matters.
                                await FormatEncomendas(remoteItemsPage.pendentesViewModel.Items);

                                await SetViewLoading(false);
                                await UpdateRemoteBase(update);

                                // "UpdateStatusRemote" is stamped only when SwitchPushRemote
                                // returns true for the current items.
                                if (await AppSettings.SwitchPushRemote(remoteItemsPage.pendentesViewModel.Items.ToList()))
                                {
                                    AppSettings.set<DateTime>("UpdateStatusRemote", DateTime.Now);
                                }
                            }

                            // updated takes the LoadItems result. If every item was moved away,
                            // the empty template is shown and the list counts as updated.
                            if (remoteItemsPage.pendentesViewModel.Items.Any())
                            {
                                updated = ret;
                            }
                            else
                            {
                                remoteItemsPage.ItemsListView.EmptyView = "";
                                updated = true;
                                remoteItemsPage.ItemsListView.EmptyViewTemplate = emptyDataTemplate;
                            }
                        }

                        // The search button doubles as a mark-as-read button. Search_Clicked
                        // compares its icon, so CheckDouble here means at least one item has
                        // WasUpdate set.
                        if ((GetItems()).Where(p => p.WasUpdate).Any())
                        {
                            remoteItemsPage.search.IconImageSource = IconFont.CheckDouble;
                        }
                        else
                        {
                            remoteItemsPage.search.IconImageSource = IconFont.Search;
                        }

                        remoteItemsPage.sort.IsEnabled = true;
                        remoteItemsPage.search.IsEnabled = true;


                        if (update)
                        {
                            // Runs when the stored "AppVersion" equals the default given here,
                            // which includes when no version has been saved yet. It resets several
                            // settings and shows three information dialogs in turn.
                            if (AppSettings.get("AppVersion", "2.3.0") == "2.3.0")
                            {
                                AppSettings.set<bool>("PushNotificationsOnly", false);
                                AppSettings.set<bool>("cbAtivarNotificacoes", true);
                                AppSettings.set<bool>("TryAutoCheck", false);
                                AppSettings.set<bool>("AtivarSwipe", false);
                                AppSettings.set<bool>("AtivarDialog", false);
                                AppSettings.set<bool>("IgnoreCorreiosCheck", false);

                                await AppHelper.ShowDialog(remoteItemsPage, "Informação", "Obrigado por utilizar nosso App de rastreamento de encomendas!\n\nCaso tenha algum problema com o App, sugestão ou dúvida, use a opção \"Reportar problemas\" disponível no menu lateral para falar conosco.\n\nNão trabalhamos para Correios, Transportadoras ou Lojas.\n\nCaso tenha problemas ou dúvidas sobre sua entrega ou produto, entre em contato diretamente com o Loja.", "ENTENDI", null);
                                await AppHelper.ShowDialog(remoteItemsPage, "Informação", "Nosso App também está disponível para iPhone, iPad e Windows 10.", "OK", null);
                                await AppHelper.ShowDialog(remoteItemsPage, "NOVA FUNCIONALIDADE", "Adicionamos o rastreio Via WEB.\n\nEsta nova forma de rastreio foi criada para minimizar a falta de algumas transportadoras (como a Total Express), cujo site de rastreio não pode ser acessado por Apps devido utilização de Captcha e outros dispositivos de segurança.\n\nEsta forma de rastreio não possui atualização automática nem notificação das movimentações.\n\nNosso objetivo foi simplificar o acesso aos sites das transportadoras, onde os dados de rastreio são previamente preenchidos e salvos como uma encomenda, e ao ser aberta, o site da transportadora é carregado e os dados de rastreio preenchidos automaticamente (para a maior parte das transportadoras).\n\nUse o menu Reportar se tiver alguma dúvida.", "ENTENDI", null);
                            }

                            // Runs when the stored version differs from the running one. Because
                            // the running version is saved here, the block runs once after each
                            // version change.
                            if (AppSettings.get("AppVersion", "2.6.14") != HelperClass.GetFullVersion())
                            {
                                AppSettings.set<bool>("IgnoreCorreiosCheck", false);
                                AppSettings.set<bool>("cbAtivarNotificacoes", true);
                                AppSettings.set<bool>("PushNotificationsOnly", false);
                                AppSettings.set<string>("AppVersion", HelperClass.GetFullVersion());

                                // Trial users have the alternate server, automatic search, swipe
                                // and dialog options turned off.
                                if (AppHelper.IsTrial)
                                {
                                    AppSettings.set<bool>("ServidorAlternativo", false);
                                    await ConfigPage.UpdateAltServer(remoteItemsPage, false);

                                    AppSettings.set<bool>("TryAutoCheck", false);
                                    AppSettings.set<bool>("AtivarSwipe", false);
                                    AppSettings.set<bool>("AtivarDialog", false);
                                }

                                // The battery-optimization explanation and request are shown only
                                // when CheckBatteryAndroidStatus returns false.
                                if (!ConfigPage.CheckBatteryAndroidStatus())
                                {
                                    await AppHelper.ShowDialog(remoteItemsPage, "IMPORTANTE", "Para o funcionamento adequado do aplicativo, será necessário permitir sua execução em segundo plano.\n\nIsso irá garantir que as atualizações automáticas e as notificações ocorram com menor interferência do sistema.\n\nOBS: Se a permissão não for concedida, as atualizações e notificações poderão não ocorrer.", "ENTENDI",
                                        null);

                                    await ConfigPage.CheckBatteryAndroid(remoteItemsPage, false);
                                }

                                await ConfigPage.CheckAutoStart(remoteItemsPage, false);
                            }
                        }

                        try
                        {
                            // Only a pending purchase is rechecked, and only after the saved
                            // LastCheckBuy time has passed.
                            if (AppSettings.get("BUY-STATE", PurchaseState.FreeTrial) == PurchaseState.PaymentPending)
                            {
                                if (DateTime.Now > AppSettings.get<DateTime>("LastCheckBuy"))
                                {
                                    await AppHelper.WasItemPurchased(HelperClass.appProductId, remoteItemsPage, true);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            HelperClass.Log("HelperClass.GetAppStoreVersion() Exception: " + e.Message + " - " + e.StackTrace);
                        }

                        // loaded and loading are updated before OpenEncomenda and the follow-up
                        // calls. A later AddToOpen can then open its item directly, and
                        // ReloadItems calls made by CheckErrorItems get past the reentry guard.
                        loaded = true;

                        loading = false;
                        running = false;

                        // Removing the handler before adding it leaves exactly one subscription,
                        // however many reloads have run.
                        remoteItemsPage.pendentesViewModel.Items.CollectionChanged -= remoteItemsPage.Items_CollectionChanged;
                        remoteItemsPage.pendentesViewModel.Items.CollectionChanged += remoteItemsPage.Items_CollectionChanged;

                        // Queued codes are opened only when the update succeeded. After a failed
                        // LoadItems they stay queued for the next reload or AddToOpen call.
                        if (updated)
                        {
                            OpenEncomenda();
                        }

                        if (update)
                        {
                            // Not awaited, so the automatic search can still be running while
                            // CheckErrorItems and the version fetch go ahead.
                            SearchNewItems();
                            await CheckErrorItems();
                            await HelperClass.GetRemoteAppVersion(remoteItemsPage);
                        }
                    }

                    // These lines also run for a call stopped by the reentry guard, so the notify
                    // count and all three tab badges are reset either way.
                    AppSettings.set<int>("LastNotifyCount", 0);

                    TabBadge.SetBadgeText(remoteItemsPage, (GetItems()).Count.ToString());
                    TabBadge.SetBadgeText(ItemsEntreguePage.itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());
                    TabBadge.SetBadgeText(WebTracking.webTracking, AppSettings.GetEncomendasTotal(2).ToString());

                    HelperClass.Log("ReloadItems Finished #2.");
                }
                catch (Exception e)
                {
                    HelperClass.Log("ReloadItems Exception: " + e.Message);
                }
            }
            finally
            {
                // Every call, including one stopped by the guard or one that threw, leaves loaded
                // and updated true, turns the toolbar items back on and asks for the spinner to be
                // hidden.
                if (running)
                    loading = false;
                loaded = true;
                updated = true;
                remoteItemsPage.sort.IsEnabled = true;
                remoteItemsPage.search.IsEnabled = true;
                await SetViewLoading(false);

                HelperClass.Log("ReloadItems Finished.");
            }
        }

        /// <summary>
        /// Retries a few problem items. It picks either items of type Constants.CORREIOS with
        /// updatestatus other than 0 or 1 and "Via" in Descricao, or any item whose code becomes a
        /// valid CPF or CNPJ once punctuation is removed. Because &amp;&amp; binds tighter than ||,
        /// the document test applies to items of any type.
        /// </summary>
        private static async Task CheckErrorItems()
        {
            bool update = false;

            try
            {
                var items = (GetItems()).Where(p => p.type == Constants.CORREIOS && p.updatestatus != 1 && p.updatestatus != 0 && !String.IsNullOrEmpty(p.Descricao) && p.Descricao.Contains("Via") || HelperClass.IsCnpj(p.codigo.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty)) || HelperClass.IsCpf(p.codigo.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty))).ToList();

                // Runs only for 1 to 4 matches. With 5 or more matches, nothing is retried.
                if (items.Any() && items.Count() < 5)
                {
                    foreach (TrackerViewObject ob in items)
                    {
                        // Removes '.', '-' and '/', so "1.2-3/4" becomes "1234".
                        string code = ob.codigo.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty);

                        // A document code written with dots is retried in stripped form, but only
                        // for the three listed types. The clone keeps the original item unchanged
                        // unless the lookup succeeds.
                        if ((ob.codigo.Contains(".")) && (ob.codigo != code) && (HelperClass.IsCnpj(code) || HelperClass.IsCpf(code)))
                        {
                            if (ob.type == Constants.SEQUOIATEXLOG || ob.type == Constants.SSW || ob.type == Constants.GFL)
                            {
                                TrackerViewObject nt = ob.clone();

                                nt.codigo = code;

                                HelperClass.Log("Checking DOC error Object: " + ob.codigo + " -> " + ob.situacao + " -> " + ob.updatestatus);

                                List<TrackerViewObject> rets = await App.CE.Atualiza(nt, false);

                                if (rets != null && rets.Any())
                                {
                                    // Results with status 7 or 8 are left out, and these are the
                                    // finished statuses that FormatEncomendas moves to list 1.
                                    // Only results with updatestatus 1 replace the old item.
                                    var ret2 = rets.Where(p => p.status != 7 && p.status != 8 && p.updatestatus == 1);

                                    if (ret2.Any())
                                    {
                                        HelperClass.Log("Checking DOC Delete Old Object: " + ob.codigo + " -> " + ob.situacao);

                                        // The old dotted entry is deleted before the returned
                                        // items are added as highlighted. A reload follows for
                                        // each restored item.
                                        await AppSettings.DelEncomenda(0, ob.codigo, true);

                                        foreach (TrackerViewObject r in ret2)
                                        {
                                            nt = r;
                                            nt.WasUpdate = true;
                                            await AppSettings.AddEncomenda(0, nt, true);

                                            HelperClass.Log("Checking DOC Restored Object: " + nt.codigo + " -> " + nt.situacao + " -> " + nt.updatestatus);
                                        }

                                        await ReloadItems(true, false);
                                    }
                                }
                            }

                        }
                        else if (ob.idaysago > 10080d && ob.type == Constants.CORREIOS)
                        {
                            TrackerViewObject nt = ob.clone();

                            // The carrier is looked up offline only when the clone has none. The
                            // cookie is then chosen from markers in Descricao, and without
                            // Descricao the type and cookie are left as they are.
                            if (String.IsNullOrEmpty(nt.Tracker))
                                nt.Tracker = await TrackingMore.GetCarrierOffline(nt.codigo, true);

                            if (nt.Descricao != null)
                            {
                                nt.type = Constants.INTERNACIONAL;

                                if (nt.Descricao.Contains("Cainiao") || nt.cookie == "CAINIAOSITE2" || nt.cookie == "CAINIAOSITE")
                                {
                                    nt.cookie = "CAINIAOSITE2";
                                    nt.Tracker = "cainiao";
                                }
                                else if (nt.Descricao.Contains("OrderTracking"))
                                    nt.cookie = "ORDERTRACKING";
                                else if (nt.Descricao.Contains("17Track"))
                                    nt.cookie = "17TRACK";
                                else if (nt.Descricao.Contains("TrackingMore"))
                                    nt.cookie = "TRACKINGMORE";
                            }

                            if (!String.IsNullOrEmpty(nt.Tracker))
                            {
                                HelperClass.Log("Checking error Object: " + nt.codigo + " -> " + nt.updatestatus);

                                await App.CE.Atualiza(nt, false);

                                // The original is updated and saved only when the retry returned
                                // updatestatus 1 with events and IsWaitingPost is false for the
                                // result. One reload after the loop covers all restored items.
                                if (nt.updatestatus == 1 && nt.objetos.Any() && !ob.IsWaitingPost(nt))
                                {
                                    ob.Update(nt);
                                    ob.WasUpdate = false;
                                    await AppSettings.AddEncomenda(0, ob, true);

                                    update = true;

                                    HelperClass.Log("Object Restored: " + nt.type_name + " -> " + nt.codigo + " -> " + nt.cookie + " -> " + nt.Tracker + " -> " + nt.updatestatus);
                                }
                            }
                        }
                    }

                    if (update)
                        await ReloadItems(true, false);
                }
            }
            catch (Exception e)
            {
                HelperClass.Log("Check Fail Objects Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Goes through each item that has events. An item whose objetos[0] date is at least
        /// HelperClass.MAXDAYS days old is marked expired, the user is notified, and it is moved
        /// from list 0 to list 1. Otherwise an item with status 7 or 8 is moved according to
        /// "MoverFinalizadasPckr". Only storage is changed, and the return value tells whether
        /// anything moved.
        /// </summary>
        private static async Task<bool> FormatEncomendas(ObservableRangeCollection<TrackerViewObject> OldItems)
        {
            bool removing = false;

            if (OldItems != null && OldItems.Any())
            {
                foreach (TrackerViewObject item in OldItems)
                {
                    try
                    {
                        if (item == null)
                            continue;

                        if (item.objetos != null && item.objetos.Any())
                        {
                            try
                            {
                                if ((DateTime.Now - HelperClass.ConvertDateD(item.objetos[0].data)).TotalDays >= HelperClass.MAXDAYS)
                                {
                                    // A null situacao also counts as not expired, so it becomes "
                                    // (PRAZO VENCIDO)". Text already containing VENCIDO is not
                                    // marked again.
                                    if (item.objetos[0].situacao?.ToUpper().Contains("VENCIDO") != true)
                                        item.objetos[0].situacao = item.objetos[0].situacao + " (PRAZO VENCIDO)";

                                    HelperClass.Log("Prazo vencido: " + item.nome);

                                    var msg = "Esta encomenda está há mais de " + HelperClass.MAXDAYS + " dias sem nenhuma atualização e será arquivada. Ela poderá ser encontrada na lista Finalizadas.";
                                    AppHelper.Notify(item, 0, Android.App.Application.Context, msg);

                                    await AppSettings.DelEncomenda(0, item.codigo, false);
                                    await AppSettings.AddEncomenda(1, item, false);

                                    removing = true;

                                    // An expired item is not checked again for the finished-status
                                    // move.
                                    continue;
                                }

                                if (item.objetos.Any())
                                {
                                    if (item.status == 7 || item.status == 8)
                                    {
                                        // Setting value 1 always moves finished items, and 2 moves
                                        // them only when they are not highlighted. Any other value
                                        // keeps them in transit.
                                        int mfp = AppSettings.get<int>("MoverFinalizadasPckr", 1);

                                        if (mfp == 1 || (mfp == 2 && !item.WasUpdate))
                                        {
                                            HelperClass.Log("Movendo para finalizadas: " + item.nome);

                                            await AppSettings.DelEncomenda(0, item.codigo, false);
                                            await AppSettings.AddEncomenda(1, item, false);

                                            removing = true;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        HelperClass.Log("formatEncs: " + e.Message + " - " + e.StackTrace);
                    }
                }

                // The delivered page is reloaded only when its list already holds items and its
                // count differs from the stored list 1 total. An empty delivered list is not
                // reloaded here.
                if (removing && ItemsEntreguePage.GetItems() != null && ItemsEntreguePage.GetItems().Any() && (ItemsEntreguePage.GetItems()).Count != AppSettings.GetEncomendasTotal(1))
                    await ItemsEntreguePage.ReloadItems();
            }

            return removing;
        }

        /// <summary>
        /// Replaces the shown items with stored list 0 in a single ReplaceRange. It sets
        /// ItemsSource the first time and updates all three tab badges. With refresh set and
        /// plugins present, it also builds the plugin status list and updates remote plugins,
        /// logging any failure.
        /// </summary>
        private static async Task UpdateRemoteBase(bool refresh)
        {
            List<TrackerViewObject> items = await AppSettings.GetEncomendas(0);
            remoteItemsPage.pendentesViewModel.Items.ReplaceRange(items);

            await HelperClass.Sleep(50);

            if (remoteItemsPage.ItemsListView.ItemsSource == null)
            {
                remoteItemsPage.ItemsListView.ItemsSource = remoteItemsPage.pendentesViewModel.Items;
            }

            TabBadge.SetBadgeText(remoteItemsPage, AppSettings.GetEncomendasTotal(0).ToString());
            TabBadge.SetBadgeText(ItemsEntreguePage.itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());
            TabBadge.SetBadgeText(WebTracking.webTracking, AppSettings.GetEncomendasTotal(2).ToString());

            if (refresh && App.PL != null)
            {
                try
                {
                    await App.PL.MakeStatusList(40);
                    await App.PL.UpdateRemotePlugins(50, false);
                }
                catch (Exception e)
                {
                    HelperClass.Log("UpdateRemoteBase Exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Looks for the code in the shown list with a case-sensitive match and takes it only when
        /// exactly one item matches. Otherwise it loads the item from list 1 and sets status 1.
        /// Items from list 1 are never refreshed before they are shown.
        /// </summary>
        private async static void OpenEnc(string codigo)
        {
            try
            {               
                HelperClass.Log("OpenEnc: " + codigo);

                int status = 0;

                TrackerViewObject obj = null;

                var items2 = (GetItems()).Where(o => o.codigo == codigo);

                if (items2 != null && items2.Count() == 1)
                {
                    obj = items2.ToList()[0];
                }

                if (obj == null)
                {
                    status = 1;
                    obj = await AppSettings.GetEncomenda(1, codigo);
                }

                if (obj != null && obj.codigo != null)
                {
                    // Types below 15000 get the details page, and the item is refreshed first when
                    // its LastNetUpdate is in the past. Higher types open in a ViewWebPage.
                    if (obj.type < 15000)
                    {
                        if (obj.LastNetUpdate < DateTime.Now && status == 0)
                        {
                            await remoteItemsPage.Show("Atualizando\n" + obj.nome);
                            await App.CE.Atualiza(obj, false);
                            await remoteItemsPage.Hide();
                        }

                        new EncomendaDetailsPage(status, obj);
                    }
                    else
                    {
                        ViewWebPage vw = new ViewWebPage(obj);

                        await remoteItemsPage.Navigation.PushAsync(vw, AppHelper.PushAnimate);
                    }

                    await HelperClass.Sleep(300);
                }
            }
            catch (Exception e)
            {
                HelperClass.Log("OpenEnc Exception: " + codigo + " -> " + e.Message);
            }
        }

        /// <summary>
        /// Must run before any static member that reads remoteItemsPage. Reading the SortOrder
        /// setting and assigning it back also saves the default true when no value is stored.
        /// </summary>
        public RemoteItemsPage()
        {
            InitializeComponent();

            SizeChanged += PageSizeChanged;

            updated = false;

            Title = "Em trânsito";

            BindingContext = pendentesViewModel = new PendentesViewModel(App.CE);

            remoteItemsPage = this;

            SortOrder = AppSettings.get<bool>("OrderByLastUpdate", true);
            sort.IconImageSource = SortOrder ? IconFont.Clock : IconFont.TruckLoading;

            refreshView.Refreshing += Handle_Refreshing;

            if (emptyDataTemplate == null)
            {
                // A 60-unit spacer row comes first, then the message label in row 1 and the add
                // button in row 2.
                emptyDataTemplate = new DataTemplate(() =>
                {
                    var grid = new Grid()
                    {
                        RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) },
                            new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                            new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) }
                        },
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(10, 10, 10, 10),
                        RowSpacing = 10
                    };

                    Label label = new Label()
                    {
                        Text = "NENHUMA ENCOMENDA EM TRÂNSITO.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = AppTheme.LookupColor("LightTextColor"),
                        FontSize = 15,
                    };

                    var button = new ImageButton() { Source = IconFont.PlusCircle, BackgroundColor = Color.Transparent, HeightRequest = 46, WidthRequest = 46 };
                    button.Clicked += Add_Clicked;

                    grid.Children.Add(label, 0, 1);
                    grid.Children.Add(button, 0, 2);

                    return grid;
                });
            }
        }

        /// <summary>
        /// Rebuilds the grid layout from the stored item count whenever the page size changes.
        /// </summary>
        private void PageSizeChanged(object sender, EventArgs e)
        {
            remoteItemsPage.ItemsListView.ItemsLayout = AppHelper.GetGridItemsLayout(AppSettings.GetEncomendasTotal(0));
        }

        /// <summary>
        /// The icon set by ReloadItems and OnAppearing decides what happens. The Search icon opens
        /// the search page, and any other icon clears highlights through makeReaded_Clicked.
        /// </summary>
        private async void Search_Clicked(object sender, EventArgs e)
        {
            if (search.IconImageSource == IconFont.Search)
                await Navigation.PushAsync(new SearchPage(), AppHelper.PushAnimate);
            else
                makeReaded_Clicked(this, e);
        }

        private void Add_Clicked(object sender, EventArgs e)
        {
            AppHelper.ChangePage(2);
        }

        /// <summary>
        /// Flips the stored order, shows the matching icon, and turns the button off until any
        /// reload finishes. The list is reloaded from storage with (false, false) only when items
        /// are shown.
        /// </summary>
        private async void Sort_Clicked(object sender, EventArgs e)
        {
            if (sender is ToolbarItem item)
            {
                SortOrder = !AppSettings.get<bool>("OrderByLastUpdate", true);
                item.IconImageSource = SortOrder ? IconFont.Clock : IconFont.TruckLoading;
                item.IsEnabled = false;

                if (ItemsListView != null && pendentesViewModel != null && pendentesViewModel.Items != null && pendentesViewModel.Items.Any())
                {
                    AppHelper.ShowSnackBar(this, SortOrder ? "Ordenando pela movimentação mais recente" : "Ordenando pela primeira movimentação", IconFont.InfoCircle, null, null, 0, 2000);

                    await ReloadItems(false, false);
                }

                item.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reacts only to a single selection. OnAppearing clears SelectedItem when the page comes
        /// back, so the same item can be chosen again.
        /// </summary>
        private async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.CurrentSelection != null && e.CurrentSelection.Count == 1)
                {
                    TrackerViewObject obj = e.CurrentSelection[0] as TrackerViewObject;

                    if (obj != null)
                    {
                        if (obj.type < 15000)
                        {
                            new EncomendaDetailsPage(0, obj);
                        }
                        else
                        {
                            ViewWebPage vw = new ViewWebPage(obj);

                            await Navigation.PushAsync(vw, AppHelper.PushAnimate);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("OnCollectionViewSelectionChanged: " + ex.Message + " - " + ex.StackTrace);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            HelperClass.DestroyAdMob(adMob, false);
        }

        /// <summary>
        /// Trial users get a banner ad, and other users have it hidden. An empty list triggers a
        /// full reload. Otherwise a forced update runs when no reload is active and "LATESTBGRUN2"
        /// is more than 5 minutes old, so a value from 3 minutes ago causes no reload.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                if (ItemsListView.SelectedItem != null)
                {
                    ItemsListView.SelectedItem = null;

                    if ((GetItems()).Where(p => p.WasUpdate).Any())
                    {
                        search.IconImageSource = IconFont.CheckDouble;
                    }
                    else
                    {
                        search.IconImageSource = IconFont.Search;
                    }
                }

                if (AppHelper.IsTrial)
                {
                    await HelperClass.GetAdDefs();

                    if (adMob != null && adMob.Children != null && !adMob.Children.Any())
                    {
                        adMob.IsVisible = true;

                        adMob.Children.Add(new AdControlView("ca-app-pub-0000000000000000/0000000000"));
                    }
                    else
                    {
                        HelperClass.ReloadAdMob(adMob);
                    }
                }
                else
                {
                    if (adMob != null)
                        adMob.IsVisible = false;
                }

                TabBadge.SetBadgeText(remoteItemsPage, AppSettings.GetEncomendasTotal(0).ToString());
                TabBadge.SetBadgeText(ItemsEntreguePage.itemsEntreguePage, AppSettings.GetEncomendasTotal(1).ToString());
                TabBadge.SetBadgeText(WebTracking.webTracking, AppSettings.GetEncomendasTotal(2).ToString());

                if (pendentesViewModel != null && pendentesViewModel.Items != null)
                {
                    if (!pendentesViewModel.Items.Any())
                    {
                        updated = false;

                        await ReloadItems(false, true);

                        return;
                    }
                    else
                    {
                        if (!loading && pendentesViewModel.Items.Any() && AppSettings.GetEncomendasTotal(0) > 0)
                        {
                            if ((DateTime.Now - AppSettings.get<DateTime>("LATESTBGRUN2")).TotalMinutes > 5)
                            {
                                updated = false;

                                await ReloadItems(true, true);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ignored while loading. It clears WasUpdate on every highlighted item and saves each one.
        /// </summary>
        private async void makeReaded_Clicked(object sender, EventArgs e)
        {
            if (!loading)
            {
                bool showmsg = false;

                foreach (TrackerViewObject item in pendentesViewModel.Items)
                {
                    if (item.WasUpdate && !showmsg)
                    {
                        showmsg = true;
                    }

                    if (item.WasUpdate)
                    {
                        item.WasUpdate = false;
                        item.objetos = item.objetos;

                        await AppSettings.AddEncomenda(0, item, false);
                    }
                }

                // Highlights have just been cleared, so with "MoverFinalizadasPckr" at 2, finished
                // items that were held back now move to list 1. The reload then shows the result,
                // and all app notifications are cancelled.
                if (showmsg)
                {
                    await FormatEncomendas(pendentesViewModel.Items);

                    await ReloadItems(false, false);

                    try
                    {
                        NotificationManagerCompat.From(Android.App.Application.Context).CancelAll();
                    }
                    catch
                    {
                    }

                    await AppHelper.ShowSnackBar(this, "Encomendas em destaque redefinidas", IconFont.InfoCircle, null, null, 0, 2000);
                }
                else
                {
                    await AppHelper.ShowSnackBar(this, "Não existem encomendas em destaque", IconFont.InfoCircle, null, null, 0, 2000);
                }

                search.IconImageSource = IconFont.Search;
            }
        }
    }
}
