/*
 * Gives derived pages a shared busy indicator built from one MyProgressBar popup that each page
 * creates in its constructor. Show pushes the popup with a caption and Hide dismisses it. Both run
 * on the main thread, ignore any exception, and do nothing once Destroy has cleared the popup.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RennoTo.Views
{
    public class BasePage : ContentPage
    {
        MyProgressBar ProgressBarPopup { get; set; }
        public BasePage()
        {
            Title = " ";

            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetBackButtonTitle(this, "Voltar");

            // The popup is given this page, and the same page is passed again when Hide dismisses
            // it.
            ProgressBarPopup = new MyProgressBar(this);
        }

        #region ProgressBar

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public virtual void Destroy()
        {
            // After this, Show and Hide find a null popup and return without acting.
            ProgressBarPopup = null;
        }

        public virtual async Task Show(string s = "Atualizando")
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (ProgressBarPopup != null)
                    {
                        // When the popup is already up, only its caption changes, so repeated Show
                        // calls never push a second copy.
                        if (!ProgressBarPopup.IsShowed())
                        {
                            ProgressBarPopup.SetText(s);

                            await Navigation.PushPopupAsync(ProgressBarPopup, false);
                        }
                        else
                        {
                            ProgressBarPopup.SetText(s);
                        }
                    }
                });

            }
            catch
            {
            }
        }

        public virtual async Task Hide()
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (ProgressBarPopup != null)
                    {
                        try
                        {
                            // This check makes Hide do nothing when it is called twice or before
                            // any Show.
                            if (ProgressBarPopup.IsShowed())
                                await ProgressBarPopup.Hide(this);
                        }
                        catch
                        {  }
                    }
                });

            }
            catch
            {

            }
        }
        #endregion

    }
}
