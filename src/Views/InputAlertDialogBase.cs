using System.Threading.Tasks;
using Xamarin.Forms;

namespace RennoTo.Views
{
    /// <summary>
    /// A popup that hosts a dialog view. The caller completes PageClosedTaskCompletionSource from
    /// the view's buttons, awaits PageClosedTask and then pops the popup itself, so neither the
    /// back key nor a tap outside closes it unanswered.
    /// </summary>
    public class InputAlertDialogBase<T> : PopUpBase
    {
        public TaskCompletionSource<T> PageClosedTaskCompletionSource { get; } = new TaskCompletionSource<T>();

        public Task<T> PageClosedTask => PageClosedTaskCompletionSource.Task;

        public InputAlertDialogBase(View contentBody)
        {
            Content = contentBody;
            CloseWhenBackgroundIsClicked = false;
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
