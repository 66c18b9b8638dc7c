/*
 * Exercises the Em trânsito list against test carrier servers. Each test stores parcels whose
 * events also sit in the server store, adds a new event only on the server, and then pulls the
 * list to see what the app makes of it. Refresh and Idle wait on the page's static loaded and
 * loading flags, so a change is made only after an update ends. Notifications are read back by
 * tag, and the background job is run by creating its service from the scheduler's pending job.
 * Each test ends with Forget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using RennoTo.Droid;
using RennoTo.Servers;
using RennoTo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RennoTo.Tests
{
    /// <summary>
    /// Em trânsito keeping parcels up to date: pull-to-refresh, notifications and their tap, the
    /// move to Finalizadas, the sort and "mark all read" items, and the background job.
    /// </summary>
    public class TrackingTests
    {
        public TrackingTests()
        {
            TestApp.Start().Wait();
            // Each test starts from a loaded, idle list, so a refresh it starts does not run into
            // one already going.
            Idle().Wait();
        }

        private static RemoteItemsPage Page => RemoteItemsPage.remoteItemsPage;

        /// <summary>
        /// Notifications read from the notification manager; each is matched by its Tag, which
        /// carries the parcel code.
        /// </summary>
        private static List<Notification> Notifications => ((NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService)).Notifications;

        /// <summary>
        /// A Jadlog parcel kept on Em trânsito whose events, in the carrier's store too, are these
        /// (one from yesterday by default).
        /// </summary>
        private static async Task Kept(string code, params (string text, DateTime date)[] events)
        {
            // With no events given, one creation event a day old is used.
            events = events.Any() ? events : new[] { ("Emissão em Curitiba", DateTime.Now.AddDays(-1)) };
            ReplacementServers.AddShipment(code, 4, "jadlog");
            // The same events go into the server store and the local copy, so a refresh finds
            // nothing new until a test adds an event on the server.
            foreach (var e in events)
                ReplacementServers.AddEvent(code, e.text, "Curitiba/PR", e.date);
            var o = new TrackerViewObject { codigo = code, nome = "Rastreio " + code, type = 4 };
            o.objetos = events.Select(e => new StatusObject(e.text, e.date.ToString("dd/MM/yyyy HH:mm"), "Curitiba/PR")).ToList();
            await AppSettings.AddEncomenda(0, o, false);
        }

        /// <summary>
        /// A parcel kept as the add page keeps a code its carrier does not know yet.
        /// </summary>
        private static async Task NotYetRegistered(string code)
        {
            var o = new TrackerViewObject { codigo = code, nome = "Sem cadastro", type = 4 };
            // Fills the parcel with the app's waiting-for-registration state before it is stored.
            new FormatObject().loadEmptyPackage(o, false);
            await AppSettings.AddEncomenda(0, o, false);
        }

        /// <summary>
        /// Waits for Em trânsito to be loaded, closing the notices its first update shows.
        /// </summary>
        private static Task Idle()
        {
            return TestApp.Until(() =>
            {
                if (Dialogs.Pending.Any())
                    Dialogs.Answer(Dialogs.Pending[0].Buttons[0]);
                return RemoteItemsPage.loaded && !RemoteItemsPage.loading && !Page.FindByName<RefreshView>("refreshView").IsRefreshing;
            }, 30);
        }

        /// <summary>
        /// Pulls Em trânsito down, again if the list was not ready for it, and waits for the update
        /// to end.
        /// </summary>
        private static async Task Refresh()
        {
            var view = Page.FindByName<RefreshView>("refreshView");
            await Idle();
            await TestApp.Until(() =>
            {
                // Flipping off and on repeats until a load really starts, since a pull made while
                // the list is not ready starts none.
                view.IsRefreshing = false;
                view.IsRefreshing = true;
                return RemoteItemsPage.loading;
            });
            await Idle();
        }

        private static TrackerViewObject Shown(string code)
        {
            // Null when the code is not shown; SingleOrDefault throws if it is shown twice.
            return RemoteItemsPage.GetItems().SingleOrDefault(i => i.codigo == code);
        }

        /// <summary>
        /// Runs the toolbar item with this text as a tap does; Single fails if the text is missing
        /// or repeated.
        /// </summary>
        private static void Tap(string toolbarItem)
        {
            ((IMenuItemController)Page.ToolbarItems.Single(t => t.Text == toolbarItem)).Activate();
        }

        /// <summary>
        /// Removes the test's parcels from both lists and shows Em trânsito without them.
        /// </summary>
        private static async Task Forget(params string[] codes)
        {
            foreach (var code in codes)
            {
                await AppSettings.DelEncomenda(0, code, false);
                // Both lists are cleared because a refresh may have moved the parcel to list 1.
                await AppSettings.DelEncomenda(1, code, false);
            }
            // The reload drops the removed parcels from the shown items.
            await RemoteItemsPage.ReloadItems(false, false);
        }

        [Fact]
        public async Task PullToRefreshShowsNewEventsAndMovesTheDeliveredParcel()
        {
            await Kept("TRK0000000011");
            await Kept("TRK0000000012");
            // Only the server gets the new events, so the refresh has to fetch them.
            ReplacementServers.AddEvent("TRK0000000011", "Saiu para entrega", "Campinas/SP");
            ReplacementServers.AddEvent("TRK0000000012", "Objeto entregue ao destinatário", "Campinas/SP");
            await Refresh();

            var moving = Shown("TRK0000000011");
            Assert.Equal("SAIU PARA ENTREGA", moving.situacao);
            Assert.Equal("#FFAA80FF", moving.statuscolor);
            Assert.True(moving.WasUpdate);
            // With the default move setting, the delivered parcel leaves Em trânsito for list 1 in
            // the same refresh.
            Assert.Null(Shown("TRK0000000012"));
            var delivered = (await AppSettings.GetEncomendas(1)).Single(i => i.codigo == "TRK0000000012");
            Assert.Equal("#FF1E90FF", delivered.statuscolor);
            await Forget("TRK0000000011", "TRK0000000012");
        }

        [Fact]
        public async Task AReloadTurnedAwayLeavesTheRunningOneLoading()
        {
            await Kept("TRK0000000081");
            // Started without awaiting. A second reload made while this one runs returns at once
            // and leaves loading set, and only the first clears it when it ends.
            var running = RemoteItemsPage.ReloadItems(true, false);
            Assert.True(RemoteItemsPage.loading);
            await RemoteItemsPage.ReloadItems(false, false);
            Assert.True(RemoteItemsPage.loading);
            await running;
            Assert.False(RemoteItemsPage.loading);
            await Forget("TRK0000000081");
        }

        [Fact]
        public async Task DeliveredParcelWaitsWhileHighlightedWhenTheSettingSaysAndMarkAllReadMovesIt()
        {
            // With 2, a delivered parcel stays listed while highlighted; the value is put back to
            // 1 at the end.
            AppSettings.set("MoverFinalizadasPckr", 2);
            await Kept("TRK0000000021");
            ReplacementServers.AddEvent("TRK0000000021", "Objeto entregue ao destinatário", "Campinas/SP");
            await Refresh();
            Assert.True(Shown("TRK0000000021").WasUpdate);
            var search = Page.ToolbarItems.Single(t => t.Text == "Pesquisar nas encomendas");
            // While a parcel is highlighted, the search item shows the double-check icon and acts
            // as mark all read; afterwards it reverts to the search icon.
            Assert.Same(IconFont.CheckDouble, search.IconImageSource);

            Tap("Pesquisar nas encomendas");
            await TestApp.Until(() => Shown("TRK0000000021") == null && search.IconImageSource == IconFont.Search);
            Assert.False(RemoteItemsPage.GetItems().Any(i => i.WasUpdate));
            Assert.Contains(await AppSettings.GetEncomendas(1), i => i.codigo == "TRK0000000021");
            AppSettings.set("MoverFinalizadasPckr", 1);
            await Forget("TRK0000000021");
        }

        [Fact]
        public async Task NewEventIsNotifiedOnlyWithNotificationsOn()
        {
            await Kept("TRK0000000031");
            await Kept("TRK0000000032");
            // Only TRK0000000032 changes while notifications are off, so no notification may carry
            // its tag; afterwards only TRK0000000031 changes, with them on.
            AppSettings.set("cbAtivarNotificacoes", false);
            ReplacementServers.AddEvent("TRK0000000032", "Saiu para entrega", "Campinas/SP");
            await Refresh();
            Assert.Equal("SAIU PARA ENTREGA", Shown("TRK0000000032").situacao);
            Assert.DoesNotContain(Notifications, n => n.Tag == "TRK0000000032");

            AppSettings.set("cbAtivarNotificacoes", true);
            ReplacementServers.AddEvent("TRK0000000031", "Saiu para entrega", "Campinas/SP");
            await Refresh();
            var posted = Notifications.Single(n => n.Tag == "TRK0000000031");
            // The title is the parcel name upper-cased, and the text is the new situation.
            Assert.Equal("RASTREIO TRK0000000031", posted.Title);
            Assert.Equal("SAIU PARA ENTREGA", posted.Text);
            await Forget("TRK0000000031", "TRK0000000032");
        }

        [Fact]
        public async Task NotificationTappedWhileTheListUpdatesOpensItsParcelAfterwards()
        {
            await Kept("TRK0000000041");
            await NotYetRegistered("TRK0000000042");
            ReplacementServers.AddEvent("TRK0000000041", "Saiu para entrega", "Campinas/SP");
            // Not awaited, so the notification can be tapped while the update still runs.
            var refresh = Refresh();
            await TestApp.Until(() => Notifications.Any(n => n.Tag == "TRK0000000041"));
            Notifications.Single(n => n.Tag == "TRK0000000041").ContentIntent.Send();
            await refresh;

            // The details page for that code counts as ready once one of its RefreshViews is fully
            // opaque.
            await TestApp.Until(() => Shell.Current.CurrentPage is EncomendaDetailsPage p && ((TrackerViewObject)p.BindingContext).codigo == "TRK0000000041" && TestApp.All(p).OfType<RefreshView>().Any(r => r.Opacity == 1));
            await Shell.Current.Navigation.PopAsync(false);
            await Forget("TRK0000000041", "TRK0000000042");
        }

        [Fact]
        public async Task CodeTheStoreLacksKeepsTheAppsNotFoundStatus()
        {
            await NotYetRegistered("TRK0000000051");
            await Refresh();

            var shown = Shown("TRK0000000051");
            // The app's own waiting text stays, with updatestatus 2, no highlight and no
            // notification.
            Assert.Equal("AGUARDANDO CADASTRO NO SISTEMA OU PRIMEIRA MOVIMENTAÇÃO", shown.situacao);
            Assert.Equal(2, shown.updatestatus);
            Assert.False(shown.WasUpdate);
            Assert.DoesNotContain(Notifications, n => n.Tag == "TRK0000000051");
            await Forget("TRK0000000051");
        }

        [Fact]
        public async Task SortItemFlipsTheOrder()
        {
            // TRK0000000061 was created earlier but updated later than TRK0000000062, so the two
            // sort orders put them in opposite places.
            await Kept("TRK0000000061", ("Emissão em Curitiba", DateTime.Now.AddDays(-10)), ("Em transferência", DateTime.Now.AddHours(-1)));
            await Kept("TRK0000000062", ("Emissão em Curitiba", DateTime.Now.AddDays(-2)), ("Em transferência", DateTime.Now.AddDays(-1)));
            await Refresh();
            Func<string> order = () => string.Join(" ", RemoteItemsPage.GetItems().Select(i => i.codigo).Where(c => c.StartsWith("TRK000000006")));
            Assert.Equal("TRK0000000061 TRK0000000062", order());

            Tap("Ordenar");
            await TestApp.Until(() => order() == "TRK0000000062 TRK0000000061");
            Assert.False(AppSettings.get("OrderByLastUpdate", true));
            // Waits for the reload started by the first tap before tapping again.
            await Idle();
            Tap("Ordenar");
            await TestApp.Until(() => order() == "TRK0000000061 TRK0000000062");
            await Forget("TRK0000000061", "TRK0000000062");
        }

        [Fact]
        public async Task BackgroundJobRefreshesNotifiesAndIsCancelled()
        {
            var scheduler = (JobScheduler)MainActivity.Instance.GetSystemService(Context.JobSchedulerService);
            var job = scheduler.AllPendingJobs.Single(j => j.Id == Constants.JOBSERVICE_ID);
            await Kept("TRK0000000071");
            ReplacementServers.AddEvent("TRK0000000071", "Saiu para entrega", "Campinas/SP");
            var started = DateTime.Now;

            // The service class is created from the class name the scheduler holds and then run
            // with the job's id, without the system starting it.
            var service = (JobService)Activator.CreateInstance(typeof(MainActivity).Assembly.GetType(job.Service.ClassName));
            var run = new JobParameters(job.Id);
            // True means the work goes on after OnStartJob returns, so Finished is awaited for up
            // to 20 seconds.
            Assert.True(service.OnStartJob(run));
            await run.Finished.WaitAsync(TimeSpan.FromSeconds(20));
            var stored = await AppSettings.GetEncomenda(0, "TRK0000000071");
            Assert.Equal("SAIU PARA ENTREGA", stored.situacao);
            Assert.True(stored.WasUpdate);
            Assert.Contains(Notifications, n => n.Tag == "TRK0000000071");
            // LATESTBGRUN2 holds the run's time, so it cannot be earlier than the moment taken
            // before the run.
            Assert.True(AppSettings.get<DateTime>("LATESTBGRUN2") >= started);
            Assert.Equal("SAIU PARA ENTREGA", Shown("TRK0000000071").situacao);

            MyJobService.CancelAllJobs(MainActivity.Instance);
            Assert.Empty(scheduler.AllPendingJobs);
            // The job is scheduled again, so later tests find it pending.
            MainActivity.ScheduleBGTask(MainActivity.Instance);
            await Forget("TRK0000000071");
        }
    }
}
