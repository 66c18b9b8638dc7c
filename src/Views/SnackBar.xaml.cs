/*
 * A popup page shows a short message with an icon and, when given both a button label and an
 * object, an action button that restores that object. A System.Timers.Timer closes the popup after
 * its interval. If an action button was shown and not pressed, closing first awaits
 * AppHelper.AskSaveOneDrive for the chosen list type. The shared undo flag keeps that save to a
 * single run across the timer path and OnDisappearing, and the button press cancels it. Callers
 * can await PopupClosedTask, which completes when the page disappears.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using RennoTo.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SnackBar : PopupPage
    {
        /// <summary>
        /// Created anew in OnAppearing and completed in OnDisappearing, so PopupClosedTask is only
        /// usable after the page has appeared.
        /// </summary>
        TaskCompletionSource<TrackerViewObject> _taskCompletionSource;
        int timer = 2300;
        // 0 - Remote Items
        // 1 - Itens Arquivados
        // 2 - WebTracking
        int encsType;
        /// <summary>
        /// False means a save is still pending on close; true means none will run, either because
        /// there was no button, the button was pressed or the save has already started.
        /// </summary>
        bool undo;

        System.Timers.Timer mTimer;

        /// <summary>
        /// The timer argument applies only without an action button; with both btnText and o the
        /// interval is fixed at 4200 ms. Example: SnackBar("Done", null) uses the InfoCircle icon
        /// and closes after 1600 ms.
        /// </summary>
        public SnackBar(string msgText, FontImageSource icon, string btnText = null, TrackerViewObject o = null, int encsType = 0, int timer = 1600)
        {
            InitializeComponent();
            // Showing without animation; Executa turns animation back on so the timed close is
            // animated.
            IsAnimationEnabled = false;

            try
            {
                if (icon == null)
                    icon = IconFont.InfoCircle;

                labelText.Text = msgText;
                this.icon.Source = icon;

                if (btnText != null && o != null)
                {
                    this.timer = 4200;
                    undo = false;
                    this.encsType = encsType;
                    actionButton.Text = btnText.ToUpper();
                    actionButton.IsVisible = true;
                    actionButton.BindingContext = o;
                }
                else
                {
                    this.timer = timer;
                    undo = true;
                }

            }
            catch (Exception ex)
            {
                RennoTo.Helpers.HelperClass.Log("SnackBar Create Exception #1: " + ex.Message);
            }

            // Runs even if setup threw, so the popup still closes by itself.
            StartTimer();
        }

        /// <summary>
        /// Detaches the handler before attaching it again, so a restart never makes Executa run
        /// twice per tick.
        /// </summary>
        private void StartTimer()
        {
            if (mTimer != null)
            {
                mTimer.Elapsed -= this.Executa;
                mTimer.Stop();
            }
            else
                mTimer = new System.Timers.Timer();

            mTimer.Elapsed += this.Executa;
            mTimer.Interval = timer;
            mTimer.Start();
        }

        private void StopTimer()
        {
            if (mTimer != null)
            {
                mTimer.Elapsed -= this.Executa;
                mTimer.Stop();
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread. The timer is stopped first because it would otherwise
        /// keep firing every interval, and all UI work is marshalled to the main thread.
        /// </summary>
        private void Executa(Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                StopTimer();

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        IsAnimationEnabled = true;

                        if (!undo)
                        {
                            undo = true;

                            await RennoTo.Helpers.AppHelper.AskSaveOneDrive(encsType, RemoteItemsPage.remoteItemsPage, true);
                        }

                        // Closing raises OnDisappearing, which finds undo already true and does
                        // not save a second time.
                        await Navigation.PopPopupAsync(true);
                    }
                    catch (Exception ex)
                    {
                        RennoTo.Helpers.HelperClass.Log("SnackBar Timer Exception #1: " + ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                RennoTo.Helpers.HelperClass.Log("SnackBar Timer Exception #2: " + ex.Message + " " + ex.StackTrace);
            }
        }

        async void Handle_Clicked(object sender, EventArgs ev)
        {
            try
            {
                var o = actionButton.BindingContext as TrackerViewObject;

                if (o != null)
                {
                    // Set before any await so that closing the popup does not save the removal
                    // being undone; the timer is stopped so it does not close the popup too.
                    undo = true;
                    // Stopping here keeps the timer from popping the page while the restore below
                    // is awaited.
                    StopTimer();

                    await AppSettings.AddEncomenda(encsType, o, false);

                    await RennoTo.Helpers.HelperClass.Sleep(150);

                    await Navigation.PopPopupAsync(true);

                    // Type 0 reloads remote items and type 2 reloads web tracking. Any other value
                    // reloads the delivered list, but only when that list already has items.
                    if (encsType == 0)
                    {
                        await RemoteItemsPage.ReloadItems(true, false);
                    }
                    else if (encsType == 2)
                    {
                        WebTracking.webTracking.Reload();
                    }
                    else
                    {
                        if (ItemsEntreguePage.GetItems().Any())
                            await ItemsEntreguePage.ReloadItems();
                    }
                }
            }
            catch (Exception ex)
            {
                RennoTo.Helpers.HelperClass.Log("SnackBar Handle_Clicked: " + ex.Message);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _taskCompletionSource = new TaskCompletionSource<TrackerViewObject>();
            frameMaster.IsVisible = true;
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // Covers closes that did not come from the timer, such as a background tap, so no
            // later tick fires on a page that is gone.
            StopTimer();

            RennoTo.Helpers.HelperClass.Log("SnackBar OnDisappearing.");
            try
            {
                if (!undo)
                {
                    undo = true;

                    await RennoTo.Helpers.AppHelper.AskSaveOneDrive(encsType, RemoteItemsPage.remoteItemsPage, true);
                }

            }
            catch (Exception ex)
            {
                RennoTo.Helpers.HelperClass.Log("SnackBar Timer Exception #1: " + ex.Message);
            }

            // Hands callers the restorable object bound to the button, or null when no action
            // button was configured.
            _taskCompletionSource.SetResult(actionButton.BindingContext as TrackerViewObject);
        }

        public Task<TrackerViewObject> PopupClosedTask => _taskCompletionSource.Task;
    }
}
