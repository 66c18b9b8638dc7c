/*
 * Builds the flyout side menu's entries and handles taps on them. Each entry carries either an
 * in-app page id or a web link. The list depends on trial status and device maker. Both tap
 * handlers close the flyout when the main page is a FlyoutPage, then hand a page id or URL string
 * to AppHelper.OpenPage.
 */
using System;
using System.Collections.Generic;
using RennoTo.Helpers;
using RennoTo.ViewModels;
using Xamarin.Forms;

namespace RennoTo.Views
{
    public partial class MenuPage : ContentPage
    {

        static MenuPage menuPage;


        public MenuPage()
        {

            InitializeComponent();

            menuPage = this;

            this.Title = "Rastreador de Encomendas";

            var Models = new List<MenuModel>();

            // IsTrial is read once, while the page is being built, and the list is not rebuilt
            // anywhere here. A change in trial status shows only when a new MenuPage is created.
            if (AppHelper.IsTrial)
            {
                Models.Add(new MenuModel()
                {
                    Title = "Versão Premium",
                    IconSource = IconFont.Star,
                    PageId = "buy"
                });
            }

            Models.Add(new MenuModel()
            {
                Title = "Reportar Problemas e Sugestões",
                IconSource = IconFont.At,
                PageId = "email"
            });

            Models.Add(new MenuModel()
            {
                Title = "Indicar nova Transportadora",
                IconSource = IconFont.Truck,
                Url = new Uri("https://package-tracker.example/indicar-transportadora/")
            });

            // The check is case-insensitive and looks for a substring, so "Xiaomi", "XIAOMI" or
            // any maker name containing it adds the help entry.
            if (Android.OS.Build.Manufacturer.Contains("xiaomi", StringComparison.InvariantCultureIgnoreCase))
            {
                Models.Add(new MenuModel()
                {
                    Title = "Ajuda sobre as atualizações e notificações automáticas",
                    IconSource = IconFont.InfoCircle,
                    Url = new Uri("https://package-tracker.example/problemas-de-atualizacoes-e-notificacoes-em-dispositivos-xiaomi/")
                });
            }

            Models.Add(new MenuModel()
            {
                Title = "FAQ - Perguntas e Respostas",
                Url = new Uri("https://package-tracker.example/faq"),
                IconSource = IconFont.QuestionCircle
            });

            Models.Add(new MenuModel()
            {
                Title = "Sobre a Privacidade",
                IconSource = IconFont.InfoCircle,
                Url = new Uri("https://package-tracker.example/privacidade-html/")
            });

            Models.Add(new MenuModel()
            {
                Title = "Sobre o App",
                IconSource = IconFont.ExclamationCircle,
                PageId = "about"
            });

            // The order of the Add calls above is the order in which entries are displayed.
            listView.ItemsSource = Models;

            version.Text = "v" + HelperClass.GetFullVersion();
        }

        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The empty catch swallows any error from the cast or from navigation. If navigation
            // fails, the flyout is already closed and the selection is left set.
            try
            {
                var selecteditem = e.SelectedItem as MenuModel;
                if (selecteditem != null)
                {
                    // The `as` cast yields null when the main page is not a FlyoutPage; in that
                    // case only the hiding step is skipped.
                    var menu = Application.Current.MainPage as FlyoutPage;

                    if (menu != null)
                    {
                        menu.IsPresented = false;
                    }

                    // Url takes priority over PageId: an entry with both opens the link. An entry
                    // with neither only closes the menu.
                    if (selecteditem.Url != null)
                    {
                        await AppHelper.OpenPage(selecteditem.Url.AbsoluteUri);
                    }
                    else if (selecteditem.PageId != null)
                    {
                        await AppHelper.OpenPage(selecteditem.PageId);
                    }

                    // Clearing the selection lets the same entry fire ItemSelected again. The
                    // event that clearing raises carries a null item, which the null check above
                    // ignores.
                    listView.SelectedItem = null;
                }
            }
            catch
            { }
        }

        async void Config_Tapped(object sender, EventArgs e)
        {
            var menu = Application.Current.MainPage as FlyoutPage;

            if (menu != null)
            {
                menu.IsPresented = false;
            }
            // The flyout is closed before the navigation is awaited, the same order the selection
            // handler uses.
            await AppHelper.OpenPage("config");
        }
    }
}
