/*
 * Sets up a form page for adding a tracking entry. The constructor fills the prompt labels, shows
 * the optional second and third input rows, and picks an on-screen keyboard for each entry from a
 * one-letter format code. OnAppearing hides the tab bar, shows one-time dialogs gated by
 * AppSettings flags, and adds an ad view for trial users; OnDisappearing undoes the tab bar change
 * and hands the ad container to HelperClass.DestroyAdMob. Handle_Clicked checks purchase status
 * and camera permission before opening a barcode scanner that fills the code entry.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RennoTo.Helpers;
using System.Linq;
using Rg.Plugins.Popup.Pages;

namespace RennoTo.Views
{
    public partial class NewAddPage : BasePage
    {
        /// <summary>
        /// The constructor always overwrites this with its parameter, whose default is 0, so this
        /// initializer value does not survive construction.
        /// </summary>
        int Transportadora = Constants.AUTODETECT;
        /// <summary>
        /// Format codes for the main, second and third entries as passed in; each stays empty when
        /// its input or format is not given.
        /// </summary>
        string codetype = "";
        string ask2Type = "";
        string ask3Type = "";

        public NewAddPage(int Transportadora=0, string Ask1 = "Entre com o código de rastreio", string Ask2 = "", string Ask3 = "", string info = "", string AskFormat = "", string Ask2Format = "", string Ask3Format = "", string codigo = null, string cookie=null, string tracker = null)
        {
            InitializeComponent();
            // The entries are cleared first so that only a non-empty codigo pre-fills the code
            // field.
            docView.Text = String.Empty;
            codView.Text = String.Empty;
            docView3.Text = String.Empty;
            descView.Text = String.Empty;
            descInfo.Text = String.Empty;

            if (!String.IsNullOrEmpty(codigo))
            {
                codView.Text = codigo;
            }

            this.Transportadora = Transportadora;
           

            // Values below 15000 show the info grid; OnAppearing uses the same 15000 boundary to
            // title its dialog as web tracking.
            if(this.Transportadora< 15000)
            {
                gridInfo.IsVisible = true;
            }

            lblAsk1.Text = Ask1;

            if (!String.IsNullOrEmpty(Ask2))
            {
                lblAsk2.Text = Ask2;
                ask2Type = Ask2Format;
                gridAsk2.IsVisible = true;
                // D and N give a numeric keyboard, U a URL keyboard, T a text keyboard, and any
                // other code, such as "X", a plain one.
                if (!String.IsNullOrEmpty(Ask2Format))
                {
                    switch (Ask2Format)
                    {
                        case "D":
                        case "N":
                            docView.Keyboard = Keyboard.Numeric;
                            break;
                        case "U":
                            docView.Keyboard = Keyboard.Url;
                            break;
                        case "T":
                            docView.Keyboard = Keyboard.Text;
                            break;
                        default:
                            docView.Keyboard = Keyboard.Plain;
                            break;
                    }
                }
                else
                {
                    docView.Keyboard = Keyboard.Plain;
                }
            }
                
            // Same format-to-keyboard mapping as the second input, applied to the third entry.
            if (!String.IsNullOrEmpty(Ask3)) {
                lblAsk3.Text = Ask3;
                gridAsk3.IsVisible = true;
                ask3Type = Ask3Format;
                if (!String.IsNullOrEmpty(Ask3Format))
                {
                    switch (Ask3Format)
                    {
                        case "D":
                        case "N":
                            docView3.Keyboard = Keyboard.Numeric;
                            break;
                        case "U":
                            docView3.Keyboard = Keyboard.Url;
                            break;
                        case "T":
                            docView3.Keyboard = Keyboard.Text;
                            break;
                        default:
                            docView3.Keyboard = Keyboard.Plain;
                            break;
                    }
                }
                else
                {
                    docView3.Keyboard = Keyboard.Plain;
                }
            }

            // The main code entry gets the same mapping; without AskFormat, codetype stays empty
            // and the keyboard is plain.
            if (!String.IsNullOrEmpty(AskFormat))
            {
                codetype = AskFormat;

                switch (AskFormat)
                {
                    case "D":
                    case "N":
                        codView.Keyboard = Keyboard.Numeric;
                        break;
                    case "U":
                        codView.Keyboard = Keyboard.Url;
                        break;
                    case "T":
                        codView.Keyboard = Keyboard.Text;
                        break;
                    default:
                        codView.Keyboard = Keyboard.Plain;
                        break;
                }
            }
            else
            {
                codView.Keyboard = Keyboard.Plain;
            }

            // Text of 10 characters or fewer is ignored, leaving infoLabel as the XAML set it; its
            // text later decides whether OnAppearing shows the info dialog.
            if (!String.IsNullOrEmpty(info) && info.Length > 10)
            {
                this.infoLabel.Text = info;
            }

            this.Cookie = cookie;
            this.Tracker = tracker;
        }

        protected override async void OnAppearing()
        {
            Shell.SetTabBarIsVisible(this, false);

            base.OnAppearing();

            if(AppSettings.get("ShowInfoAuto-V2", true) && Transportadora== Constants.AUTODETECT )
            {
                // The flag is cleared before the dialog is awaited, so the notice appears only
                // once even if the page is left while it is open.
                AppSettings.set("ShowInfoAuto-V2", false);
                await AppHelper.ShowDialog(this, "Sobre a Detecção Automática (BETA)", "A Detecção Automática está em fase experimental. Usando este método, você poderá pesquisar usando um código de rastreio ou um CPF/CNPJ (para transportadoras suportadas).\n\nAlgumas transportadoras como a Transfolha, TotalExpress, Primor e Patrus não são detectadas neste método por questões técnicas.\n\nMétodo Experimental. Em caso de dúvidas ou problemas, use o menu Reportar para obter ajuda.", "OK", null);

            }

            if (AppHelper.IsTrial)
            {
                // The ad is only added when the container is empty, so appearing again does not
                // stack a second ad view.
                if (adMob != null && adMob.Children != null && !adMob.Children.Any())
                {
                    adMob.IsVisible = true;
                    adMob.Children.Add(new AdControlView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX"));
                }
            }
            else
            {
                adMob.IsVisible = false;
            }

            HelperClass.SendView("NewAddPage");

            // Each carrier has its own flag key, for example "ShowInfo-3" for Transportadora 3.
            // The dialog needs a non-negative carrier, non-empty info text and an unset flag.
            if (Transportadora >= 0 && !string.IsNullOrEmpty(infoLabel.Text) && AppSettings.get("ShowInfo-" + Transportadora.ToString(), true))
            {
                AppSettings.set("ShowInfo-" + Transportadora.ToString(), false);
                await AppHelper.ShowDialog(this, Transportadora>=15000?"Informações sobre o rastreio Via WEB":"Informações sobre este rastreio", infoLabel.Text, "OK", null);
            }
                
        }

        async void Handle_Clicked(object sender, System.EventArgs e)
        {
            // Stops here when the purchase check returns false.
            if (!await AppHelper.CheckBuyStatus(this))
                return;

            // Below Android 6.0 (API 23) no runtime check is made, so this stays true and the
            // scanner opens directly.
            bool accessPermission = true;
            try
            {
                //Check build version for Android
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                {
                    accessPermission = Droid.MainActivity.Instance.CheckSelfPermission(Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted;

                    if (!accessPermission)
                    {
                        // The permission is only requested here; accessPermission stays false, so
                        // the scanner does not open on this tap and the user must tap again after
                        // granting.
                        Droid.MainActivity.Instance.RequestPermissions(new String[] { Android.Manifest.Permission.Camera }, 0);
                    }
                }

                if (accessPermission)
                {
                    // The scanned value is written into the main code entry.
                    await AppHelper.BarCodeView(this, codView, null);

                }
            }
            catch (Exception ex)
            {
                // Because this is an async void handler, exceptions are logged here rather than
                // rethrown.
                HelperClass.Log("AutoAddPage Cam Exception: " + ex.Message);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Brings back the tab bar hidden in OnAppearing.
            Shell.SetTabBarIsVisible(this, true);
            HelperClass.DestroyAdMob(this.adMob, true);
        }
    }
}
