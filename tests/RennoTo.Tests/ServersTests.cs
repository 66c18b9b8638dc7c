/*
 * Checks that the app's outside calls get the answers the test servers hold. It covers the carrier
 * menu and status texts fetched from the backend, and two tracker lookups that return stored
 * events for a known code and a single placeholder event otherwise. Every test runs after
 * TestApp.Start has brought the app up, so App.PL and the settings store exist before any call.
 */
using System.Linq;
using System.Threading.Tasks;
using RennoTo.Views;
using Xunit;

namespace RennoTo.Tests
{
    /// <summary>
    /// The app's own outside calls answered by the replacement servers.
    /// </summary>
    public class ServersTests
    {
        public ServersTests()
        {
            // Waited on synchronously because a constructor cannot be async.
            TestApp.Start().Wait();
        }

        [Fact]
        public async Task CarrierListAndStatusListsComeFromTheBackend()
        {
            // The remote carrier list is fetched first, so the menu can mix remote entries
            // (IsLocal false) with local ones.
            await App.PL.UpdateRemotePlugins(0, true);
            var menu = App.PL.GetAddMenu();
            Assert.Contains(menu, c => c.Id == Constants.JADLOG && c.Nome == "Jadlog" && !c.IsLocal);
            Assert.Contains(menu, c => c.Id == Constants.INTERNACIONAL && c.IsLocal);
            Assert.True(App.PL.IsLoaded());

            // The fetched texts are saved under LastStringStatus, and GetStatus maps an event text
            // through them, here to 3.
            await App.PL.MakeStatusList(0);
            Assert.Contains("under transportation", AppSettings.get("LastStringStatus", ""));
            Assert.Equal(3, App.PL.GetStatus("Package under transportation"));
        }

        [Fact]
        public async Task TrackingMoreBringsTheStoredEventsOrAPlaceholder()
        {
            var found = new TrackerViewObject { codigo = "LP00123456789012", nome = "Fone", type = 50, Tracker = "cainiao" };
            // A known code returns 1, and the tracker records itself in cookie.
            Assert.Equal(1, await new TrackingMoreNew().VerificaEncomenda(found));
            Assert.Equal(3, found.objetos.Count);
            Assert.Equal("TRACKINGMORE", found.cookie);

            var missing = new TrackerViewObject { codigo = "LP00999999999999", nome = "Nada", type = 50, Tracker = "cainiao" };
            await new TrackingMoreNew().VerificaEncomenda(missing);
            // A code the server lacks still ends with exactly one event, the placeholder text.
            Assert.Equal("ITEM PRE-ADVICE RECEIVED", missing.objetos.Single().situacao);
        }

        [Fact]
        public async Task PostNordBringsTheStoredEventsOrAPlaceholder()
        {
            var found = new TrackerViewObject { codigo = "UA123456789SE", nome = "Livro", type = 50 };
            Assert.Equal(1, await new SwedenPost().VerificaEncomenda(found));
            Assert.Equal(2, found.objetos.Count);
            Assert.Equal("sweden-posten", found.Tracker);

            var missing = new TrackerViewObject { codigo = "UA999999999SE", nome = "Nada", type = 50 };
            await new SwedenPost().VerificaEncomenda(missing);
            Assert.Equal("ITEM PRE-ADVICE RECEIVED", missing.objetos.Single().situacao);
        }
    }
}
