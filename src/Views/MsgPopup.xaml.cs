/*
 * A message view that shows an uppercase title, a message and one or two buttons, and passes
 * button clicks to handlers the caller assigns. The constructor fills the text and shows the
 * cancel button only when a caption is given. A size-change handler on the frame caps its
 * requested size and splits the width between the two buttons. Each click detaches that size
 * handler before invoking the matching callback.
 */
using System;
using RennoTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MsgPopup : ContentView
    {
        /// <summary>
        /// Assigned by the caller and invoked with the popup as sender; when unset, a click only
        /// detaches the resize handler.
        /// </summary>
        internal EventHandler OkButtonEventHandler { get; set; }
        internal EventHandler CancelButtonEventHandler { get; set; }
        
        public Frame GetFrameMaster()
        {
            return frameMaster;
        }

        public MsgPopup(string title, string msg, string btnOK = "Ok", string btnCancelar = null)
        {
            InitializeComponent();
            frameMaster.SizeChanged += MsgPopup_SizeChanged;
            // title and btnOK must be non-null, since ToUpper is called on them directly.
            txtTitle.Text = title.ToUpper();
            txtMsg.Text = msg;
            btnOk.Text = btnOK.ToUpper();

            if (!string.IsNullOrEmpty(btnCancelar))
            {
                btnCancel.Text = btnCancelar.ToUpper();
                btnCancel.IsVisible = true;
            }
            else
            {
                btnCancel.IsVisible = false;
            }

        }

        private void MsgPopup_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (frameMaster.Width > 1200)
                {
                    frameMaster.WidthRequest = 1200;
                }
                if (frameMaster.Height > 1900)
                {
                    frameMaster.HeightRequest = 1900;
                }
                if (btnCancel.IsVisible)
                {
                    // Example: a frame width of 800 gives each button 399, leaving 2 units of
                    // slack so the pair fits.
                    btnOk.WidthRequest = frameMaster.Width / 2 - 1;
                    btnCancel.WidthRequest = frameMaster.Width / 2 - 1;
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("MsgPopup Resize Exception: " + ex.Message);
            }
        }
        private void Handle_OkClicked(object sender, EventArgs e)
        {

            try
            {
                // The resize handler is never reattached, so after the first answer the frame no
                // longer reacts to size changes.
                frameMaster.SizeChanged -= MsgPopup_SizeChanged;
                OkButtonEventHandler?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                HelperClass.Log("MsgPopup OK Exception: " + ex.Message + " - " + ex.StackTrace);
                // Only the OK path hides the popup when its callback throws, and any failure while
                // hiding is ignored.
                try
                {
                    IsVisible = false;
                }
                catch
                {
                    // ignored
                }
            }

        }
        private void Handle_CancelClicked(object sender, EventArgs e)
        {
            try
            {
                frameMaster.SizeChanged -= MsgPopup_SizeChanged;
                CancelButtonEventHandler?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                HelperClass.Log("MsgPopup CANCEL Exception: " + ex.Message + " - " + ex.StackTrace);
            }
        }

    }
}
