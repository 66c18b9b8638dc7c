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
            Assert.IsType<RemoteItemsPage>(TestApp.FirstPage);
            Assert.Equal("Em trânsito", TestApp.FirstPage.Title);
            Assert.NotNull(App.PL);
            Assert.NotNull(App.CE);
        }
    }
}
