using System.Linq;
using RennoTo.Views;
using Xamarin.Forms;
using Xunit;

namespace RennoTo.Tests
{
    public class StartTests
    {
        [Fact]
        public void LauncherActivityStartsTheShellOnEmTransito()
        {
            TestApp.Start().Wait();
            var shell = Assert.IsType<AppShell>(Application.Current.MainPage);
            Assert.IsType<RemoteItemsPage>(shell.CurrentPage);
            Assert.Equal("Em trânsito", shell.CurrentPage.Title);
            Assert.NotNull(App.PL);
            Assert.NotNull(App.CE);
        }
    }
}
