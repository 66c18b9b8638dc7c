/*
 * Works directly on AppSettings, App.PL and TrackerViewObject with no page involved. Its Parcel
 * helper builds an object in memory, and only the list test writes one to disk and removes it
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RennoTo.Helpers;
using RennoTo.Views;
using Xunit;

namespace RennoTo.Tests
{
    /// <summary>
    /// The rules the jobs rest on: parcels and settings kept as files, event texts turned into
    /// status codes, and what a parcel derives from its events.
    /// </summary>
    public class StorageTests
    {
        public StorageTests()
        {
            TestApp.Start().Wait();
        }

        private static TrackerViewObject Parcel(string code, params (string text, string date)[] events)
        {
            var o = new TrackerViewObject { codigo = code, nome = "Teste " + code, type = 4 };
            o.objetos = events.Select(e => new StatusObject(e.text, e.date)).ToList();
            return o;
        }

        [Fact]
        public async Task ParcelIsSavedReadBackAndMovedBetweenLists()
        {
            var o = Parcel("STO000000001", ("Emissão em Curitiba", "01/05/2025 09:00"));
            await AppSettings.AddEncomenda(0, o, false);
            // The name and situation come back upper-cased.
            var read = (await AppSettings.GetEncomendas(0)).Single(p => p.codigo == "STO000000001");
            Assert.Equal("TESTE STO000000001", read.nome);
            Assert.Equal("EMISSÃO EM CURITIBA", read.situacao);
            // Found through a lower-case code, so the lookup ignores case.
            Assert.True(AppSettings.EncomendaExists("sto000000001"));

            await AppSettings.DelEncomenda(0, o.codigo, false);
            await AppSettings.AddEncomenda(1, read, false);
            Assert.DoesNotContain(await AppSettings.GetEncomendas(0), p => p.codigo == o.codigo);
            Assert.Contains(await AppSettings.GetEncomendas(1), p => p.codigo == o.codigo);
            // Once the parcel is only in list 1, the one-argument check fails and the check with
            // true finds it.
            Assert.False(AppSettings.EncomendaExists(o.codigo));
            Assert.True(AppSettings.EncomendaExists(o.codigo, true));
            await AppSettings.DelEncomenda(1, o.codigo, false);
        }

        [Fact]
        public void SettingsKeepStringsRawAndObjectsAsJson()
        {
            // A string that looks like broken JSON is stored byte for byte, while a list is
            // written as JSON; each key's file is named with the MD5 of the key.
            AppSettings.set("TesteTexto", "{não é json");
            AppSettings.set("TesteLista", new List<int> { 3, 5 });
            Assert.Equal("{não é json", AppSettings.get("TesteTexto", ""));
            Assert.Equal(new List<int> { 3, 5 }, AppSettings.get("TesteLista", new List<int>()));
            Assert.Equal("{não é json", File.ReadAllText(Path.Combine(AppSettings.settingsPath, HelperClass.CreateMD5("TesteTexto"))));
            Assert.Equal("[3,5]", File.ReadAllText(Path.Combine(AppSettings.settingsPath, HelperClass.CreateMD5("TesteLista"))));
            Assert.Equal(7, AppSettings.get("TesteAusente", 7));
            // Once the stored text no longer reads as the requested type, get returns the default,
            // here 9.
            AppSettings.set("TesteLista", "x");
            Assert.Equal(9, AppSettings.get("TesteLista", 9));
        }

        [Fact]
        public void EventTextsGiveStatusCodes()
        {
            Assert.Equal(7, App.PL.GetStatus("Objeto entregue ao destinatário"));
            Assert.Equal(5, App.PL.GetStatus("Objeto saiu para entrega ao destinatário"));
            Assert.Equal(4, App.PL.GetStatus("Objeto postado"));
            // An unrecognised text gives 1 while an empty one gives 0, so the two cases stay
            // apart.
            Assert.Equal(1, App.PL.GetStatus("Texto que não diz nada"));
            Assert.Equal(0, App.PL.GetStatus(""));
        }

        [Fact]
        public void ParcelSortsEventsAndDerivesItsTexts()
        {
            var o = Parcel("STO000000002", ("Objeto postado", "01/05/2025 09:00"), ("Objeto entregue ao destinatário", "03/05/2025 10:00"));
            // The situation and status come from the delivery event, the later of the two.
            Assert.Equal("OBJETO ENTREGUE AO DESTINATÁRIO", o.situacao);
            Assert.Equal(7, o.status);
            Assert.Equal("01/05/2025 09:00", o.firstDate);
            Assert.Equal("03/05/2025 10:00", o.lastDate);
            // The text gives both the elapsed days and the working days between the first and last
            // events.
            Assert.Equal("Entregue em 2 dias (1 dia útil)", o.DETAILSDTUPDATE);

            // A parcel not yet delivered instead reports how long ago its latest event happened,
            // here 5 hours, and gets status 3.
            var moving = Parcel("STO000000003", ("Objeto postado", "01/05/2025 09:00"), ("Objeto em trânsito", DateTime.Now.AddHours(-5).ToString("dd/MM/yyyy HH:mm")));
            Assert.Equal(3, moving.status);
            Assert.StartsWith("Atualizado há 5 horas", moving.DETAILSDTUPDATE);
            Assert.Equal("OBJETO EM TRÂNSITO", moving.situacao);
        }
    }
}
