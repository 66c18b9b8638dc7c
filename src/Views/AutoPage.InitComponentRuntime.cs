/*
 * Loads the page's XAML markup at runtime, then looks up each named element and stores it in its
 * matching field.
 */
using RennoTo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Share;
using System.Net.Http;
using Newtonsoft.Json;
using OneSignalSDK.Xamarin;

namespace RennoTo.Views
{
    public partial class AutoPage : BasePage
    {
        void __InitComponentRuntime()
        {
            // Loading must come first, since it creates the elements and registers their names
            // that the lookups below search.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(RennoTo.Views.AutoPage));
            // A missing name leaves the field null; an element of another type makes the cast
            // throw.
            ThisPage = (global::RennoTo.Views.AutoPage)global::Xamarin.Forms.NameScopeExtensions.FindByName<object>(this, "ThisPage");
            codView = (global::RennoTo.MySearchBar)global::Xamarin.Forms.NameScopeExtensions.FindByName<object>(this, "codView");
            listViewEncomendas = (global::Xamarin.Forms.CollectionView)global::Xamarin.Forms.NameScopeExtensions.FindByName<object>(this, "listViewEncomendas");
            adMob = (global::Xamarin.Forms.Grid)global::Xamarin.Forms.NameScopeExtensions.FindByName<object>(this, "adMob");
            adMob2 = (global::Xamarin.Forms.Grid)global::Xamarin.Forms.NameScopeExtensions.FindByName<object>(this, "adMob2");
        }
    }
}
