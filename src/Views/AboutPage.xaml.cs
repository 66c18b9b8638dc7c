/*
 * Shows an about page as a modal: once it appears, a web view starts loading after a short pause
 * and the view is reported, and a click handler closes the modal.
 */
using System;
using RennoTo.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : BasePage
    {
        void Handle_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync();
        }
        public AboutPage()
        {
            InitializeComponent();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The 400 ms pause comes after base.OnAppearing, so the page is already shown before
            // the web view gets its source.
            await HelperClass.Sleep(400);
            webView2.Source = "https://site.example/sobre/";
            HelperClass.SendView("AboutPage");
        }
    }
}
