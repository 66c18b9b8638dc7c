/*
 * A Xamarin.Forms view that carries an ad unit id and passes load and destroy requests to the
 * renderer stored in _renderer. LoadAd and Destroy act only when that object is an AdViewRenderer,
 * and they swallow every exception. The finalizer calls Destroy too.
 */
using RennoTo.Helpers;
using Xamarin.Forms;

namespace RennoTo
{
    public class AdControlView : View
    {
        public string adUnit;

        internal object _renderer { get; set; }

        /// <summary>
        /// Outside trial mode the constructor sets nothing, so adUnit stays null and the layout
        /// properties keep their defaults.
        /// </summary>
        public AdControlView(string adUnit)
        {

            if (AppHelper.IsTrial)
            {
                this.adUnit = adUnit;
                Margin = 0;
                VerticalOptions = LayoutOptions.Fill;
                HorizontalOptions = LayoutOptions.Fill;
                BackgroundColor = Color.Transparent;

            }
        }

        internal void LoadAd()
        {
            try
            {
                // The view reference is kept, so a later Destroy still reaches the renderer.
                if (_renderer != null)
                {
                    var renderer = _renderer as AdViewRenderer;
                    if (renderer != null)
                        renderer.LoadAd();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A second Destroy, from the finalizer or a caller, finds _renderer null and does nothing.
        /// </summary>
        ~AdControlView()
        {
            this.Destroy();
        }

        public void Destroy()
        {
            try
            {
                if (_renderer != null)
                {
                    var renderer = _renderer as AdViewRenderer;
                    if (renderer != null)
                        renderer.Destroy();

                    // These fields are cleared only when a renderer was attached.
                    adUnit = null;
                    _renderer = null;
                }
            }
            catch
            {
                //if it fails then don't matter, better go ahead and destroy our object!
            }
        }
    }

}
