/*
 * Shows a modal popup with a spinning indicator and an optional message while the page that
 * created it works. Back-button presses and background taps are swallowed, so the popup can't be
 * dismissed by the user. Appearing starts the indicator, disappearing stops it and clears the
 * text, and Hide pops it only for a page whose title matches the creator's.
 */
using System.Threading.Tasks;
using RennoTo.Helpers;
using Rg.Plugins.Popup.Extensions;

namespace RennoTo.Views;

public partial class MyProgressBar : Rg.Plugins.Popup.Pages.PopupPage
{
    private readonly BasePage? basePage = null;

    public MyProgressBar(BasePage page, string? msgText = null)
    {
        InitializeComponent();
        basePage = page;
        if (msgText != null)
            labelText.Text = msgText;

        // The indicator stays stopped until OnAppearing, so IsShowed reports false before the
        // popup is pushed.
        indicator.IsRunning = false;
    }

    public bool IsShowed()
    {
        // This is true only between OnAppearing and OnDisappearing, because OnDisappearing stops
        // the indicator.
        return basePage != null && labelText.IsVisible && indicator.IsRunning;
    }

    public void SetText(string text)
    {
        if (basePage != null)
            labelText.Text = text;
    }

    protected override bool OnBackButtonPressed()
    {
        //No back button for this
        return true;
    }

    protected override bool OnBackgroundClicked()
    {
        //Disable background click;
        return true;
    }

    protected override void OnDisappearing()
    {
        indicator.IsRunning = false;
        labelText.Text = string.Empty;

        base.OnDisappearing();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        indicator.IsRunning = true;
        labelText.IsVisible = true;
    }

    /// <summary>
    /// Pages are matched by Title alone, so any page with the creator's title can hide the popup.
    /// </summary>
    internal async Task Hide(BasePage page)
    {
        //Check if caller is the creator;
        if (page.Title == basePage.Title)
        {
            // The popup is popped without animation, then Hide waits briefly before returning.
            await Navigation.PopPopupAsync(false);
            await HelperClass.Sleep(150);
        }
    }
}
