/*
 * Starts the app as its launcher does, then checks that the first page is Em trânsito with five
 * tabs, that the OneSignal user id is saved under PushUserID, and that exactly one pending job
 * with JOBSERVICE_ID runs MyJobService.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App.Job;
using Android.Content;
using OneSignalSDK.Xamarin;
using RennoTo.Droid;
using RennoTo.Views;
using Xamarin.Forms;
using Xunit;

namespace RennoTo.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task LauncherActivityShowsEmTransitoStoresThePushIdAndSchedulesTheBackgroundJob()
        {
            // Awaited here directly, since this class has no constructor that starts the app.
            await TestApp.Start();
            var shell = Assert.IsType<AppShell>(Application.Current.MainPage);
            Assert.IsType<RemoteItemsPage>(TestApp.FirstPage);
            Assert.Equal("Em trânsito", TestApp.FirstPage.Title);
            var tabs = ((IShellItemController)shell.CurrentItem).GetItems().Select(s => s.Title);
            Assert.Equal(new[] { "Em trânsito", "Via WEB", "Adicionar", "Finalizadas", "Sincronizar" }, tabs);
            Assert.Equal(OneSignal.Default.UserId, AppSettings.get("PushUserID", ""));
            var scheduler = (JobScheduler)MainActivity.Instance.GetSystemService(Context.JobSchedulerService);
            var job = Assert.Single(scheduler.AllPendingJobs, j => j.Id == Constants.JOBSERVICE_ID);
            Assert.Equal("RennoTo.Droid.MyJobService", job.Service.ClassName);
        }
    }
}
