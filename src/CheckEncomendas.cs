/*
 * Brings parcels up to date. Atualiza looks for an enabled local plugin registered for the
 * parcel's type and lets it fill the object; otherwise it posts a single UPDATE request to the
 * backend's "upd" call. It then merges the answer into the object or hands back the entries the
 * backend found. AtualizaTodas runs Atualiza over a list, one parcel at a time, and gathers every
 * returned entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RennoTo.Helpers;
using RennoTo.Services;

namespace RennoTo
{
    /// <summary>
    /// Updates parcels from their carriers: a built-in carrier through its ILPlugin, every other
    /// one through the backend's update operation.
    /// </summary>
    public class CheckEncomendas
    {
        private readonly PluginList pl;

        public CheckEncomendas(PluginList pl)
        {
            this.pl = pl;
        }

        /// <summary>
        /// Updates obj in place and returns what the carrier found for it: obj itself, or for a
        /// CPF/CNPJ every parcel of that document.
        /// </summary>
        public async Task<List<TrackerViewObject>> Atualiza(TrackerViewObject obj, bool isBGAgent = false)
        {
            // The call counts as a background run when the caller says so, or when the plugin list
            // reports a background task; with a null list only the argument counts.
            isBGAgent = isBGAgent || pl != null && pl.isBgTask();
            // A type the list reports as local but whose plugins are all disabled gives an empty
            // list, so the parcel falls through to the backend path.
            var plugins = pl != null && pl.IsLocalPlugin(obj.type) ? pl.GetLocalPlugins().Where(p => p.Id == obj.type && p.Enabled).ToList() : new List<ILPlugin>();
            if (plugins.Any())
            {
                // Type 50 is shared by the international carriers: the courier slug picks one.
                ILPlugin plugin;
                if (obj.Tracker == "sweden-posten")
                    plugin = plugins.FirstOrDefault(p => p is SwedenPost);
                else
                    plugin = plugins.FirstOrDefault(p => !(p is SwedenPost));
                // If no plugin of the wanted kind is enabled, for example the slug is
                // "sweden-posten" but only other type-50 plugins remain, the first enabled plugin
                // is used.
                if (plugin == null)
                    plugin = plugins[0];
                await plugin.VerificaEncomenda(obj, isBGAgent);
                return new List<TrackerViewObject> { obj };
            }

            var req = new MasterRequest
            {
                operation = RequestOperation.UPDATE,
                version = 16,
                OS = obj.OS,
                ts = DateTime.Now.Ticks,
                upid = AppSettings.get("PushUserID", ""),
                PREMIUM = !AppHelper.IsTrial,
                IgnoreCorreiosCheck = AppSettings.get("IgnoreCorreiosCheck", false),
                encdatareq = new List<EncDataReq> { new EncDataReq
                {
                    version = 16, nome = obj.nome, codigo = obj.codigo, tipo = obj.type, cookie = obj.cookie, Tracker = obj.Tracker,
                    NextCodigo = obj.NextCodigo, NextType = obj.NextType, url = obj.url, upid = obj.upid, laststatus = obj.situacao,
                    OS = obj.OS, updatestatus = obj.updatestatus, IgnoreCorreiosCheck = obj.IgnoreCorreiosCheck, LastNetUpdate = obj.LastNetUpdate
                } }
            };
            // A background run waits 25000 instead of 15000 before giving up.
            var res = await new DownloadString().ClientDownloadWeb(HelperClass.JsonEncode(req), "upd", isBGAgent ? 25000 : 15000);
            var found = string.IsNullOrEmpty(res) ? null : HelperClass.JsonDecode(res, (List<TrackerViewObject>)null);
            if (found == null)
            {
                // An empty response, or a decode that yields null, marks the parcel with
                // updatestatus 3 and counts an error. The empty list adds nothing to
                // AtualizaTodas.
                obj.updatestatus = 3;
                obj.errors++;
                return new List<TrackerViewObject>();
            }
            var same = found.FirstOrDefault(f => string.Equals(f.codigo, obj.codigo, StringComparison.OrdinalIgnoreCase));
            if (same != null)
            {
                obj.Update(same);
                // Random.Next(40, 90) yields 40 to 89, so a draw of 55 stores a time 55 minutes
                // ahead.
                obj.LastNetUpdate = DateTime.Now.AddMinutes(new Random().Next(40, 90));
                return new List<TrackerViewObject> { obj };
            }
            found.ForEach(f => f.objetos = f.objetos);
            // When no returned code matches, obj is not merged; its status becomes 1 if any found
            // entry has status 1, otherwise 2, and the found entries are returned instead of obj.
            obj.updatestatus = found.Any(f => f.updatestatus == 1) ? 1 : 2;
            return found;
        }

        public async Task<IList<TrackerViewObject>> AtualizaTodas(IEnumerable<TrackerViewObject> objs)
        {
            var all = new List<TrackerViewObject>();
            // Copying to a list fixes the set before the awaits, and each parcel is awaited before
            // the next request starts.
            foreach (var obj in objs.ToList())
                all.AddRange(await Atualiza(obj));
            return all;
        }
    }
}
