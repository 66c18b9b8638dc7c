/*
 * Opens the side menu's items through TestApp.Menu and answers their dialogs by button text. It
 * checks the effects through what Email, Clipboard, Browser, CrossMTAdmob and CrossInAppBilling
 * record or hold. Tests that change shared state put it back in a finally block, so later tests
 * see the app as before. That shared state covers stored settings, the email app flag, a test
 * purchase and the announced version. Pages opened from the menu are closed with Close, which also
 * clears a leftover loading popup and returns to Em trânsito.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MarcTron.Plugin;
using Plugin.InAppBilling;
using RennoTo.Helpers;
using RennoTo.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RennoTo.Tests
{
    /// <summary>
    /// The side menu's items, the ads of the trial and the new version notice, driven as a user does.
    /// </summary>
    public class MenuTests
    {
        public MenuTests()
        {
            // A constructor cannot await, so the start blocks with Wait. xUnit runs this before
            // each test.
            TestApp.Start().Wait();
        }

        private static async Task<T> Pushed<T>() where T : Page
        {
            // Waits until navigation has pushed a page of type T, then returns that page.
            await TestApp.Until(() => Shell.Current.CurrentPage is T);
            return (T)Shell.Current.CurrentPage;
        }

        /// <summary>
        /// Pops the page, and the loading popup a web page leaves up while it waits, back to the
        /// first tab.
        /// </summary>
        private static async Task Close(Page page)
        {
            await page.Navigation.PopAsync(false);
            // ToList copies the popups first, because removing pages changes the stack being
            // walked.
            foreach (var popup in PopupNavigation.Instance.PopupStack.OfType<MyProgressBar>().ToList())
                await PopupNavigation.Instance.RemovePageAsync(popup);
            // Showing Em trânsito leaves every test on the first tab.
            TestApp.Tab<RemoteItemsPage>("Em trânsito");
        }

        /// <summary>The search page, from Finalizadas (from Em trânsito the search finds no Finalizadas page).</summary>
        private static async Task<SearchPage> OpenSearch()
        {
            ((IMenuItemController)TestApp.Tab<ItemsEntreguePage>("Finalizadas").ToolbarItems.First(t => t.Text == "Pesquisar")).Activate();
            return await Pushed<SearchPage>();
        }

        /// <summary>Searches on the search page and waits until the search is over.</summary>
        private static async Task Search(SearchPage page)
        {
            var bar = page.FindByName<SearchBar>("stackSearch");
            bar.Text = "MNU-TESTE";
            bar.OnSearchButtonPressed();
            // The loading popup going away marks the search's end. The extra 300 ms lets an
            // interstitial request that follows the search happen before ad counts are read.
            await TestApp.Until(() => !PopupNavigation.Instance.PopupStack.OfType<MyProgressBar>().Any());
            await Task.Delay(300);
        }

        [Fact]
        public async Task PremiumPurchaseFailsUnpaidAndAppStaysInTrial()
        {
            TestApp.Menu("Premium");
            // With no Premium product found in the store, the purchase fails, the dialog says so,
            // and the app stays in trial.
            await TestApp.Answer("OK, DÊ MAIS DETALHES");
            Assert.StartsWith("o Item Premium não foi localizado na Loja", await TestApp.Answer("OK"));
            Assert.True(AppHelper.IsTrial);
        }

        [Fact]
        public async Task ReportSendsAnEmailToSupportWithTheAppLog()
        {
            // Counts mails composed so far, so only the one this test composes is checked.
            var sent = Email.Composed.Count;
            TestApp.Menu("Reportar problemas no App");
            await TestApp.Answer("CONTINUAR");
            await TestApp.Until(() => Email.Composed.Count > sent);
            var mail = Email.Composed.Last();
            Assert.Equal("suporte@app-suporte.example", mail.To.Single());
            // The attachment is LOGSTR.log under the settings path, and it already records the
            // email being opened.
            Assert.Equal(Path.Combine(AppSettings.settingsPath, "LOGSTR.log"), mail.Attachments.Single().FullPath);
            Assert.Contains("Event: OPEN - URL - email", File.ReadAllText(mail.Attachments.Single().FullPath));
        }

        [Fact]
        public async Task ReportCopiesTheInformationWhenEmailFails()
        {
            // Marks no email app as installed, so composing fails and the report offers to copy
            // its information instead.
            Email.AppInstalled = false;
            try
            {
                TestApp.Menu("Reportar problemas no App");
                await TestApp.Answer("CONTINUAR");
                await TestApp.Answer("SIM, COPIAR");
                // The clipboard is polled through Result inside the predicate, because Until takes
                // a plain condition.
                await TestApp.Until(() => Clipboard.GetTextAsync().Result?.Contains("Report e-mail error") == true);
                Assert.StartsWith("E-mail do suporte: suporte@app-suporte.example", await Clipboard.GetTextAsync());
            }
            finally
            {
                Email.AppInstalled = true;
            }
        }

        [Fact]
        public async Task IndicarTransportadoraWarnsThenOpensTheLink()
        {
            TestApp.Menu("Indicar Transportadora");
            await TestApp.Answer("CONTINUAR");
            // Two warnings, each answered CONTINUAR, come before the link opens in a ViewWebPage.
            await TestApp.Answer("CONTINUAR");
            var page = await Pushed<ViewWebPage>();
            var web = page.FindByName<WebView>("webView");
            await TestApp.Until(() => WebViewRenderer.Get(web)?.Url == "https://app-suporte.example/indicar-transportadora/");
            await TestApp.Until(() => WebViewRenderer.Get(web).Html.Contains("<h1>Indicar Transportadora</h1>") && !PopupNavigation.Instance.PopupStack.Any(), 5);
            await Close(page);
        }

        [Fact]
        public async Task AboutShowsTheVersionAndLoadsItsPage()
        {
            TestApp.Menu("Sobre o App/Privacidade");
            var page = await Pushed<AboutPage>();
            // The version label reads v followed by the full version.
            Assert.Contains(TestApp.All(page), e => e is Label l && l.Text == "v" + HelperClass.GetFullVersion());
            var web = page.FindByName<WebView>("webView2");
            await TestApp.Until(() => WebViewRenderer.Get(web)?.Url == "https://site.example/sobre/");
            await Close(page);
        }

        [Fact]
        public async Task ConfiguracoesShowsTheStoredSettings()
        {
            // The three settings are saved as a tuple, so the finally block can restore them
            // whatever the assertions do.
            var stored = (AppSettings.get("DesativarIndicadoresQuantitativos", false), AppSettings.get("MoverFinalizadasPckr", 1), AppSettings.get("CPFCNPJ", ""));
            AppSettings.set("DesativarIndicadoresQuantitativos", true);
            AppSettings.set("MoverFinalizadasPckr", 0);
            AppSettings.set("CPFCNPJ", "11222333000181");
            try
            {
                TestApp.Menu("Configurações");
                var page = await Pushed<ConfigPage>();
                // Each control shows its stored value: switch on, picker at index 0 and the stored
                // text in the entry.
                Assert.True(page.FindByName<Switch>("DesativarIndicadoresQuantitativos").IsToggled);
                Assert.Equal(0, page.FindByName<Picker>("pickerMove").SelectedIndex);
                Assert.Equal("11222333000181", page.FindByName<Entry>("CPFCNPJ").Text);
                await Close(page);
            }
            finally
            {
                AppSettings.set("DesativarIndicadoresQuantitativos", stored.Item1);
                AppSettings.set("MoverFinalizadasPckr", stored.Item2);
                AppSettings.set("CPFCNPJ", stored.Item3);
            }
        }

        [Fact]
        public async Task TrialShowsBannerOfTheBackendSizeAndInterstitialsAtMostEvery120s()
        {
            // Waits until the backend's AdSize has been stored as 0. The banner checked below is
            // then 320 by 50.
            await TestApp.Until(() => AppSettings.get("AdSize", 5) == 0);
            // The last interstitial is set three minutes back, past the 120 s gap, so the first
            // search may request one.
            AppSettings.set("ShowInterAdLast", DateTime.Now.AddMinutes(-3));
            var asked = CrossMTAdmob.Current.Requested.Count;
            var page = await OpenSearch();
            try
            {
                var ad = page.FindByName<Grid>("adMob").Children.OfType<AdControlView>().Single();
                var banner = ((AdViewRenderer)ad._renderer).Control;
                Assert.Equal((320, 50), (banner.AdSize.Width, banner.AdSize.Height));
                Assert.Equal(ad.adUnit, banner.AdUnitId);

                await Search(page);
                Assert.Equal(asked + 1, CrossMTAdmob.Current.Requested.Count);
                // Moving the last interstitial to one minute back, inside the 120 s gap, means the
                // next search requests none.
                AppSettings.set("ShowInterAdLast", DateTime.Now.AddMinutes(-1));
                await Search(page);
                Assert.Equal(asked + 1, CrossMTAdmob.Current.Requested.Count);
            }
            finally
            {
                await Close(page);
            }

            // Adicionar's banner is its list's footer, added on the page's first appearance.
            var footer = (Grid)TestApp.All(TestApp.Tab<AutoPage>("Adicionar")).OfType<CollectionView>().First().Footer;
            TestApp.Tab<RemoteItemsPage>("Em trânsito");
            // Leaving the tab, clearing the footer and showing Adicionar again checks that the
            // banner comes back on appearance with an AdViewRenderer attached.
            footer.Children.Clear();
            TestApp.Tab<AutoPage>("Adicionar");
            await TestApp.Until(() => footer.Children.OfType<AdControlView>().SingleOrDefault()?._renderer is AdViewRenderer);
            TestApp.Tab<RemoteItemsPage>("Em trânsito");
        }

        [Fact]
        public async Task PurchaseRestoredShowsNoAds()
        {
            // A purchased Premium item makes the Premium menu report a restored purchase instead
            // of buying.
            CrossInAppBilling.SetPurchaseForTest(new InAppBillingPurchase { ProductId = HelperClass.appProductId, State = PurchaseState.Purchased });
            try
            {
                TestApp.Menu("Premium");
                Assert.StartsWith("A compra efetuada em", await TestApp.Answer("OK"));
                AppSettings.set("ShowInterAdLast", DateTime.Now.AddMinutes(-3));
                var asked = CrossMTAdmob.Current.Requested.Count;
                var page = await OpenSearch();
                // No banner is placed in the grid, and the search below requests no interstitial.
                Assert.Empty(page.FindByName<Grid>("adMob").Children);
                await Search(page);
                Assert.Equal(asked, CrossMTAdmob.Current.Requested.Count);
                await Close(page);
            }
            finally
            {
                // Clears the test purchase and resets the stored BUY-STATE to Unknown for the
                // other tests.
                CrossInAppBilling.SetPurchaseForTest(null);
                AppSettings.set("BUY-STATE", PurchaseState.Unknown);
            }
        }

        [Fact]
        public async Task RefreshTellsOfANewerVersionTheBackendAnnounces()
        {
            // Announces a build one above the app's own. Starting a refresh then shows a dialog
            // naming the newer version.
            Servers.ReplacementServers.PublishAppVersion(HelperClass.AppBuild + 1, "2.7.1");
            try
            {
                RemoteItemsPage.remoteItemsPage.FindByName<RefreshView>("refreshView").IsRefreshing = true;
                Assert.Contains("2.7.1", await TestApp.Answer("OK"));
            }
            finally
            {
                // Puts the announcement back to the app's own build and version.
                Servers.ReplacementServers.PublishAppVersion(HelperClass.AppBuild, HelperClass.GetFullVersion());
            }
        }
    }
}
