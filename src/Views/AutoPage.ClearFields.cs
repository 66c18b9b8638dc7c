/*
 * When codView is empty, deselects the item in listViewEncomendas and empties lista; otherwise the
 * handler does nothing.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using RennoTo.ViewModels;
using ZXing.Net.Mobile.Forms;
using Xamarin.Essentials;
using Plugin.Share;

namespace RennoTo.Views
{
    public partial class AutoPage : BasePage
    {
        async void OnClearFields(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Text that is null or "" both count as empty.
                if (string.IsNullOrEmpty(codView.Text))
                {
                    listViewEncomendas.SelectedItem = null;
                    // The null check must come first, since calling Any on a null lista would
                    // throw.
                    if (lista != null)
                        if (lista.Any())
                        {
                            lista.Clear();
                        }
                }
            }
            catch { }
        }
    }
}
