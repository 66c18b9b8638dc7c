using System;
using System.Linq;
using System.Threading.Tasks;
using RennoTo.Helpers;

namespace RennoTo
{
    /// <summary>
    /// The parcels of Em trânsito, and their update from the carriers.
    /// </summary>
    public class PendentesViewModel
    {
        private readonly CheckEncomendas ce;

        public ObservableRangeCollection<TrackerViewObject> Items { get; } = new ObservableRangeCollection<TrackerViewObject>();

        public PendentesViewModel(CheckEncomendas ce)
        {
            this.ce = ce;
        }

        /// <summary>
        /// With update set, asks the carriers for every parcel whose next check is due (all of
        /// them with force), keeps and saves what changed and notifies new events. Returns false
        /// when any carrier failed (a code not found yet is no failure).
        /// </summary>
        public async Task<bool> LoadItems(ObservableRangeCollection<TrackerViewObject> items, bool force, bool update)
        {
            var ok = true;
            if (!update)
                return ok;
            var count = AppSettings.get("LastNotifyCount", 0);
            foreach (var item in items.ToList())
            {
                if (!force && item.LastNetUpdate > DateTime.Now)
                    continue;
                var before = item.objetos.Count;
                var upd = item.clone();
                item.Updating = true;
                await ce.Atualiza(upd, false);
                item.Updating = false;
                if (upd.updatestatus == 1 && (upd.objetos.Count != before || upd.situacao != item.situacao))
                {
                    item.Update(upd);
                    item.WasUpdate = true;
                    AppHelper.Notify(item, ++count, Android.App.Application.Context);
                }
                else
                {
                    item.updatestatus = upd.updatestatus;
                    item.LastNetUpdate = upd.LastNetUpdate;
                    ok &= upd.updatestatus == 1 || upd.updatestatus == 2;
                }
                await AppSettings.AddEncomenda(0, item, false);
            }
            AppSettings.set("LastNotifyCount", count);
            return ok;
        }
    }
}
