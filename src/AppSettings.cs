/*
 * Keeps the app's settings, a text log and the tracked items as files under the user's Personal
 * folder, and pushes the pending list to a remote push service. A setting is stored in a file
 * whose name HelperClass.CreateMD5 derives from its key. An item is stored as one .enc file, named
 * from CreateMD5 of its upper-cased code, in a folder chosen by a numeric status: 0 pendentes, 1
 * finalizadas, 2 web, any other value backup. Item and backup writes go through WriteFile, which
 * stages a companion copy, writes under myLock and reads the result back. MakeBackup snapshots a
 * whole list into Backup.bkp, and RestoreBackup rebuilds a folder from it when fewer items are
 * loaded than files exist. Remote calls go through Services.DownloadString, and each counts as
 * successful only on the exact reply "true".
 */
using HtmlAgilityPack;
using Plugin.CurrentActivity;
using RennoTo.Helpers;
using RennoTo.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RennoTo
{
    /// <summary>
    /// Every member is static, so the locks and paths below are shared by every caller in the
    /// process.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Serialises item and backup file access: WriteFile's write and read-back, the reads in
        /// GetEncomenda and RestoreBackup, and the whole lookup-and-delete in DelEncomenda.
        /// </summary>
        private static readonly object myLock = new object();
        /// <summary>
        /// Serialises access to the settings folder: key files in get, set and del, and the
        /// LOGSTR.log file. It is a separate lock from myLock, so logging or settings I/O does not
        /// wait on item writes.
        /// </summary>
        private static readonly object LockCfg = new object();
        /// <summary>
        /// Root for every folder below. The folder strings are built by concatenation, so each ends
        /// in "/".
        /// </summary>
        private static readonly string basePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// The trailing slash matters. GetEncomendas strips this prefix to get a bare file name,
        /// and filename.Replace(path, backupPath) swaps one folder for another by string
        /// replacement.
        /// </summary>
        private static readonly string backupPath = basePath + "/backup/";
        private static readonly string pendentesPath = basePath + "/pendentes/";
        private static readonly string finalizadasPath = basePath + "/finalizadas/";
        private static readonly string webPath = basePath + "/web/";
        /// <summary>
        /// Public, unlike the other folder paths. It holds the per-key setting files and
        /// LOGSTR.log.
        /// </summary>
        public static readonly string settingsPath = basePath + "/settings/";

        /// <summary>
        /// Creates any of the five folders that do not exist yet, and swallows every error. The
        /// other methods assume the folders exist: their writes into a missing folder throw and are
        /// logged, while GetEncomendasTotal lets the exception escape.
        /// </summary>
        public static void CreateFolders()
        {
            try
            {
                if (!Directory.Exists(pendentesPath))
                {
                    Directory.CreateDirectory(pendentesPath);
                }
                if (!Directory.Exists(finalizadasPath))
                {
                    Directory.CreateDirectory(finalizadasPath);
                }
                if (!Directory.Exists(settingsPath))
                {
                    Directory.CreateDirectory(settingsPath);
                }
                if (!Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }
                if (!Directory.Exists(webPath))
                {
                    Directory.CreateDirectory(webPath);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the whole log with the newest entry first, joined with "\n". The read happens
        /// under LockCfg, so it never sees a half-written SetLog result.
        /// </summary>
        public static string GetLog()
        {
            try
            {
                lock (LockCfg)
                {
                    var filename = "LOGSTR.log";
                    var filepath = Path.Combine(settingsPath, filename);
                    if (File.Exists(filepath))
                    {
                        // SetLog appends at the end, so reversing the lines puts the newest entry
                        // on top.
                        var lines = File.ReadAllLines(filepath).Reverse();
                        return string.Join("\n", lines);
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("GetLog.IO ERR: " + ex.Message);
            }
            // Reached when the log file is absent or reading fails, so callers get an empty string
            // rather than null.
            return "";
        }

        /// <summary>
        /// Compares only the listed fields and the number of entries in objetos. Two objects whose
        /// objetos differ in content but not in count are reported as equal.
        /// </summary>
        public static bool IsTrackerViewDiff(TrackerViewObject obj1, TrackerViewObject obj2)
        {
            return obj1.nome != obj2.nome || obj1.icon != obj2.icon || obj1.WasUpdate != obj2.WasUpdate || obj1.type != obj2.type ||
                obj1.url != obj2.url || obj1.objetos.Count != obj2.objetos.Count || obj1.situacao != obj2.situacao;
        }

        /// <summary>
        /// Declared async but never awaits, so the whole read-trim-append-write runs synchronously
        /// on the caller's thread. A null message does nothing.
        /// </summary>
        public static async Task SetLog(string msg)
        {
            try
            {

                if (msg != null)
                {
                    // Keeps at most MAX_LOG existing lines plus the new one. With 850 lines, the
                    // first 50 are removed and one is appended, giving 801. With 800 lines nothing
                    // is removed and the file grows to 801.
                    var MAX_LOG = 800;

                    var filename = "LOGSTR.log";
                    var filepath = Path.Combine(settingsPath, filename);
                    // When the file does not exist yet, the else branch creates it holding only
                    // the single new entry.
                    if (File.Exists(filepath))
                    {
                        lock (LockCfg)
                        {
                            var lines = File.ReadAllLines(filepath);
                            // Each entry is prefixed with day/month and time, with no year.
                            var data = DateTime.Now.ToString("dd/MM HH:mm:ss");
                            var slist = lines.ToList();
                            try
                            {
                                if (lines.Length > MAX_LOG)
                                {
                                    // Removes the oldest lines from the front, since new entries
                                    // are always appended at the end.
                                    slist.RemoveRange(0, lines.Length - MAX_LOG);
                                }
                            }
                            catch { }

                            slist.Add(data + " - " + msg);
                            // The whole file is rewritten each time, with no trailing newline.
                            // ReadAllLines in GetLog splits it back on the "\n" separators.
                            File.WriteAllText(filepath, String.Join("\n", slist.ToArray()));
                        }
                    }
                    else
                    {
                        lock (LockCfg)
                        {
                            var data = DateTime.Now.ToString("dd/MM HH:mm:ss");
                            File.WriteAllText(filepath, data + " - " + msg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("SetLog.IO ERR: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the value stored under key, or returns defaultValue when the name derived from the
        /// key is empty, the file is missing or empty, or any I/O or decode error occurs. Errors
        /// are logged, never thrown.
        /// </summary>
        public static T get<T>(string key, T defaultValue = default)
        {
            try
            {
                var skey = HelperClass.CreateMD5(key);
                // An empty derived name would make the path point at the settings folder itself,
                // so the lookup stops here.
                if (string.IsNullOrEmpty(skey)) return defaultValue;

                var filepath = Path.Combine(settingsPath, skey);
                var exist = File.Exists(filepath);
                if (exist)
                {
                    lock (LockCfg)
                    {
                        var encstr = File.ReadAllText(filepath);
                        if (!string.IsNullOrEmpty(encstr))
                        {
                            // Decoding is left to HelperClass.JsonDecode, and defaultValue is
                            // passed so it has a fallback of its own.
                            return HelperClass.JsonDecode(encstr, defaultValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("Get.IO ERR: " + ex.Message);
            }
            return defaultValue;
        }

        /// <summary>
        /// Writes value to the file named from the key, replacing any earlier content. Failures are
        /// logged together with the key and not rethrown.
        /// </summary>
        public static void set<T>(string key, T value)
        {
            try
            {
                var skey = HelperClass.CreateMD5(key);
                if (string.IsNullOrEmpty(skey)) return;
                var filepath = Path.Combine(settingsPath, skey);
                string data = null;
                // A null value throws at GetType. The catch below logs this, so nothing is written
                // and any earlier file is left in place.
                if (value.GetType() != typeof(string))
                {
                    data = HelperClass.JsonEncode(value);
                }
                else
                {
                    // Strings are written as they are, not JSON-encoded. Every other type goes
                    // through HelperClass.JsonEncode.
                    data = value.ToString();
                }
                if (data != null)
                {
                    lock (LockCfg)
                    {
                        // WriteAllText overwrites the whole file, so the last set for a key wins.
                        File.WriteAllText(filepath, data);
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("Set.IO ERR: " + key + " = " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the key's file under LockCfg. File.Delete does not throw when the file is
        /// absent, so deleting a key that was never set is a no-op.
        /// </summary>
        public static void del(string key)
        {
            try
            {

                var skey = HelperClass.CreateMD5(key);
                if (string.IsNullOrEmpty(skey)) return;
                var filepath = Path.Combine(settingsPath, skey);
                lock (LockCfg)
                {
                    File.Delete(filepath);
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("Del.IO ERR: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes every file in the settings folder, which includes every stored key and
        /// LOGSTR.log. Returns false if any single delete failed. The loop keeps going after a
        /// failure, so as many files as possible are removed.
        /// </summary>
        public static bool DelAllConfig()
        {
            var delok = true;
            try
            {
                var files = Directory.EnumerateFiles(settingsPath);
                if (files.Any())
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            HelperClass.Log("DelAllConfig Fail: " + ex.Message);
                            delok = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("DelAllConfig.IO ERR: " + ex.Message);
            }
            return delok;
        }

        /// <summary>
        /// Writes objs as JSON to Backup.bkp in the backup folder, retrying the write, and returns
        /// true only when a write was verified. Without force, it runs only when objs is non-empty
        /// and its count equals the number of .enc files on disk for status.
        /// </summary>
        public static async Task<bool> MakeBackup(int status, ObservableRangeCollection<TrackerViewObject> objs, Boolean force = false)
        {
            bool ret = false;

            try
            {
                // Example: 12 items in memory but 11 files for status 0 gives 12 != 11, so the
                // backup is cancelled and logged. Cancelling here keeps a partial in-memory list
                // from replacing a fuller backup.
                if (force || (objs.Any() && objs.Count == AppSettings.GetEncomendasTotal(status)))
                {
                    var content = HelperClass.JsonEncode(objs);

                    // The encoded text must look like a JSON array of objects. An empty list
                    // encodes without "[{", so it is never written here even with force.
                    if (!string.IsNullOrEmpty(content) && content.StartsWith("[{") && content.EndsWith("}]"))
                    {
                        // WriteFile stages a companion "Backup.bkp.bkp" before writing Backup.bkp
                        // itself. In the backup folder, GetEncomendasTotal(3) counts files with
                        // the .bkp extension, so Backup.bkp itself is included in that count.
                        var filename = Path.Combine(backupPath, "Backup.bkp");
                        /// zero confiar em json como backup! 
                        if (!content.Contains("codigo") || !content.Contains("Tracker"))
                        {
                            HelperClass.Log("makeBackup EMPTY Content: " + content);
                            return ret;
                        }
                        var count = 0;
                        var written = false;
                        // Up to five writes are tried: one first try and four retries, 100 ms
                        // apart. Success is the last write's result.
                        while (!(written = WriteFile(filename, content)) && count < 4)
                        {
                            count++;
                            HelperClass.Log("MakeBackup Retry: " + filename + " -> " + count);
                            await HelperClass.Sleep(100);
                        }
                        // count is the number of retries made. A success on the first try logs 0.
                        if (written)
                        {
                            ret = true;
                            HelperClass.Log("MakeBackup OK: " + filename + " -> " + count);
                        }
                        else
                        {
                            HelperClass.Log("MakeBackup FAIL: " + filename + " -> " + count);
                        }
                    }
                }
                else
                {
                    HelperClass.Log("MakeBackup Cancel: " + objs.Count + " -> " + AppSettings.GetEncomendasTotal(status) + " -> " + force);
                }
            }
            catch (Exception e2)
            {
                HelperClass.Log("MakeBackup ERR: " + e2.Message);
            }

            return ret;
        }

        /// <summary>
        /// Rebuilds the folder for status from Backup.bkp when the in-memory list looks short, and
        /// returns true only when the rebuilt folder passes the count check. objs may be refilled
        /// from disk as a side effect.
        /// </summary>
        public static async Task<bool> RestoreBackup(int status, ObservableRangeCollection<TrackerViewObject> objs, Boolean force = false)
        {
            bool ret = false;
            var count = 0;
            try
            {
                // An empty list with files on disk is first filled from those files. After this,
                // an empty objs means the folder really is empty or unreadable.
                if (!objs.Any() && AppSettings.GetEncomendasTotal(status) > 0)
                {
                    objs.ReplaceRange(await AppSettings.GetEncomendas(status));
                }
                // Proceeds on force, on an empty list while files exist, or when there are more
                // files than loaded items (for example, 10 files but 8 items loaded).
                if (force || (!objs.Any() && GetEncomendasTotal(status) > 0 || GetEncomendasTotal(status) > objs.Count))
                {
                    var filename = Path.Combine(backupPath, "Backup.bkp");
                    var restaured = false;
                    if (File.Exists(filename))
                    {
                        String content = null;
                        // Tries at most four reads, sleeping 150 ms after each failed one.
                        while (string.IsNullOrEmpty(content) && count < 4)
                        {
                            try
                            {
                                lock (myLock)
                                {
                                    content = File.ReadAllText(filename);
                                    // break leaves the loop after any read that does not throw,
                                    // even an empty one. Retries therefore happen only after an
                                    // exception.
                                    break;
                                }
                            }
                            catch (Exception e1) { HelperClass.Log("RestoreBackup ERR: " + filename + " -> " + e1.Message + " - " + e1.StackTrace); }

                            if (string.IsNullOrEmpty(content))
                            {
                                count++;
                                HelperClass.Log("RestoreBackup Retry Read.");
                                await HelperClass.Sleep(150);
                            }
                        }

                        if (string.IsNullOrEmpty(content))
                        {
                            HelperClass.Log("RestoreBackup NULL.");
                        }
                        else
                        {
                            // This literal is removed from the text before decoding, so only that
                            // exact pair of null properties is dropped. Other spellings of it pass
                            // through unchanged.
                            var backup = HelperClass.JsonDecode(content.Replace(",\"Origem\":null,\"Destino\":null", string.Empty), new ObservableRangeCollection<TrackerViewObject>());
                            // Needs a non-empty backup plus force, fewer loaded items than files,
                            // or a backup that holds more items than the current list.
                            if (backup.Any() && (force || objs.Count < GetEncomendasTotal(status) || backup.Count > objs.Count))
                            {
                                HelperClass.Log("Restore Check: " + backup.Count + " -> " + GetEncomendasTotal(status) + " -> " + objs.Count + " -> " + force);

                                // Without force the user is asked first. When the dialog result is
                                // true, nothing is deleted and false is returned.
                                if (!force && (await AppHelper.ShowDialog(Views.RemoteItemsPage.remoteItemsPage, "Restaurar Backup", "Foi detectado uma falha nas encomendas locais.\n\nGostaria de restaurar o último backup disponível e sobrescrever as encomendas atuais?", "Não", "Sim")))
                                {
                                    return ret;
                                }

                                // Every file in the status folder is deleted before rewriting. If
                                // any delete fails, nothing is re-added and restaured stays false.
                                if (DelEncomendas(status))
                                {
                                    await AppSettings.AddEncomendas(status, backup.ToList());
                                    // Current items are written after the backup's. Files are
                                    // named by code, so an item present in both ends up with its
                                    // current version.
                                    await AppSettings.AddEncomendas(status, objs.ToList());
                                    var objs2 = await GetEncomendas(status);
                                    // Restored only if the reloaded list has at least as many
                                    // items as the backup and matches the file count. For example,
                                    // a backup of 9 plus 2 new items gives 11 files and 11 loaded
                                    // items.
                                    restaured = objs2.Count >= backup.Count && objs2.Count == AppSettings.GetEncomendasTotal(status);
                                    HelperClass.Log("RestoreBackup Finished: " + objs2.Count + " -> " + backup.Count + " -> " + restaured);
                                }
                            }
                        }
                    }
                    else
                    {
                        HelperClass.Log("RestoreBackup NOT FOUND. Create new Backup.");
                        // With no backup file present, a forced backup of objs is written for
                        // status 0 whatever status was passed. restaured stays false, so the
                        // method still returns false.
                        await AppSettings.MakeBackup(0, objs, true);
                    }

                    if (restaured)
                    {
                        ret = true;
                        HelperClass.Log("RestoreBackup OK: " + filename + " -> " + count);
                        if (ret)
                        {
                            // The success dialog is awaited, so the method only completes once it
                            // has been shown.
                            await AppHelper.ShowDialog(Views.RemoteItemsPage.remoteItemsPage, "Backup restaurado", "O backup foi restaurado com sucesso!", "OK");
                        }
                    }
                    else
                    {
                        HelperClass.Log("RestoreBackup FAIL: " + filename + " -> " + count);
                    }
                }
                else
                {
                    HelperClass.Log("RestoreBackup Fail: " + objs.Count + " -> " + GetEncomendasTotal(0));
                }
            }
            catch (Exception e2)
            {
                HelperClass.Log("RestoreBackup ERR: " + e2.Message);
            }
            return ret;
        }

        /// <summary>
        /// Removes duplicates with TrackerCompare, then saves each item one at a time without
        /// remote sync. An exception stops the remaining items and is only logged.
        /// </summary>
        public async static Task AddEncomendas(int status, List<TrackerViewObject> objs)
        {
            try
            {
                var dists = objs.Distinct(new TrackerCompare()).ToList();
                foreach (var obj in dists)
                {
                    await AppSettings.AddEncomenda(status, obj, false);
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("AddEncomendas.IO ERR: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes content to filename and returns true only if the file, read back, still starts
        /// and ends with matching braces or brackets. Every exception is caught and logged, so
        /// callers just see false.
        /// </summary>
        private static bool WriteFile(string filename, string content)
        {
            var result = false;
            try
            {
                /// zero confiar em json como backup! 
                if (!string.IsNullOrEmpty(content) &&
                    ((content.StartsWith("{") && content.EndsWith("}")) ||
                     (content.StartsWith("[") && content.EndsWith("]"))))
                {
                    // The shape check above rejects anything not wrapped in {} or [] before
                    // touching the disk.
                    var writeok = false;
                    try
                    {
                        // The companion file filename + ".bkp" is written first. If even this
                        // write fails, the target file is left untouched.
                        File.WriteAllText(filename + ".bkp", content);
                        writeok = true;
                    }
                    catch (Exception ex)
                    {
                        writeok = false;
                        HelperClass.Log("WriteFile Exception #1: " + ex.Message + " -> " + ex.StackTrace);
                    }
                    if (writeok)
                    {
                        // Writing and reading back under myLock keeps a concurrent reader in
                        // GetEncomenda or RestoreBackup from seeing the file mid-write.
                        lock (myLock)
                        {
                            File.WriteAllText(filename, content);
                            // Reading the file back checks what actually reached the disk, not
                            // just that WriteAllText returned.
                            var conferir = File.ReadAllText(filename);
                            result = (conferir.StartsWith("{") && conferir.EndsWith("}")) ||
                                    (conferir.StartsWith("[") && conferir.EndsWith("]"));
                            if (!result)
                            {
                                HelperClass.Log("WriteFile #3 Error: " + conferir);
                            }
                            else
                            {
                                try
                                {
                                    // The companion is deleted only after a verified write. After
                                    // a failed check it stays beside the target; GetEncomendas
                                    // logs and skips such non-.enc files, while GetEncomendasTotal
                                    // and DelEncomendas list them along with the .enc files.
                                    File.Delete(filename + ".bkp");
                                }
                                catch (Exception ex)
                                {
                                    HelperClass.Log("WriteFile Delete Backup Error: " + ex.Message + " -> " + ex.StackTrace);
                                }
                            }
                        }
                    }
                    else
                    {
                        HelperClass.Log("WriteFile WriteBkp Fail!");
                    }
                }
                else
                {
                    HelperClass.Log("WriteFile Content Error: " + content);
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("WriteFile Exception #2: " + ex.Message + " -> " + ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Saves item as JSON to "&lt;name&gt;.enc", where the name comes from CreateMD5 of the
        /// upper-cased code, in the folder for status, retrying the write. The sync parameter is
        /// not used in this method.
        /// </summary>
        public async static Task AddEncomenda(int status, TrackerViewObject item, bool sync = true)
        {
            if (item == null) return;
            try
            {
                // Status mapping shared by every item method: 0 pendentes, 1 finalizadas, 2 web,
                // and anything else the backup folder.
                var path = status == 0 ? pendentesPath : status == 1 ? finalizadasPath : status == 2 ? webPath : backupPath;
                // Upper-casing makes "ab1" and "AB1" map to the same file. A null codigo throws
                // here and is caught below.
                var skey = HelperClass.CreateMD5(item.codigo.ToUpper());
                if (string.IsNullOrEmpty(skey)) return;

                var filename = Path.Combine(path, skey + ".enc");
                {
                    // Updating is cleared on the live object before encoding, so the saved copy,
                    // and the caller's item, never carry it as true.
                    item.Updating = false;
                    var content = HelperClass.JsonEncode(item);
                    // An empty encoding, or one without the codigo property, is refused so that a
                    // broken object never overwrites a good file.
                    if (string.IsNullOrEmpty(content) || !content.Contains("codigo"))
                    {
                        HelperClass.Log("AddEncomenda EMPTY Content: " + item.codigo + " -> " + content);
                        return;
                    }

                    var count = 0;
                    // Up to five writes, 100 ms apart. count ends as the number of failed
                    // attempts, up to 4.
                    while (!WriteFile(filename, content) && count < 4)
                    {
                        count++;
                        HelperClass.Log("AddEncomenda.IO Retry: " + item.codigo + " -> " + count);
                        await HelperClass.Sleep(100);
                    }

                    try
                    {
                        // Example: three failures, then success on the fourth try, leaves count at
                        // 3, so a copy also goes to the backup folder. A success on the second or
                        // third try leaves count at 1 or 2 and writes no copy.
                        if (count >= 3)
                        {
                            HelperClass.Log("AddEncomenda BACKUP: " + item.codigo + " -> " + content);
                            // The copy keeps the same file name in the backup folder. GetEncomenda
                            // reads it when the main file yields no content.
                            WriteFile(filename.Replace(path, backupPath), content);
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("AddEncomenda Exception: " + item.codigo + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the item's file for status, then, for status 0 with sync, asks the server to
        /// drop it too. Any early return inside the lock also skips the remote call.
        /// </summary>
        public async static Task DelEncomenda(int status, string codigo, bool sync = true)
        {
            try
            {

                // The whole lookup and delete happens under myLock. Because of that, no item write
                // through WriteFile or item read in GetEncomenda can run in between.
                lock (myLock)
                {
                    var path = status == 0 ? pendentesPath : status == 1 ? finalizadasPath : status == 2 ? webPath : backupPath;
                    var skey = HelperClass.CreateMD5(codigo.ToUpper());
                    if (string.IsNullOrEmpty(skey)) return;

                    var filename = Path.Combine(path, skey + ".enc");
                    if (File.Exists(filename))
                    {
                        // The pending count is taken before the delete, so the method can tell
                        // that this call removed the last pending file.
                        var total = GetEncomendasTotal(0);
                        HelperClass.Log("DelEncomenda: " + codigo);
                        File.Delete(filename);
                        // Going from one pending file to none clears every file in the backup
                        // folder, including Backup.bkp and any fallback copies.
                        if (status == 0 && total == 1 && GetEncomendasTotal(0) == 0)
                        {
                            AppSettings.DelEncomendas(3);
                        }
                    }
                    else
                    {
                        // Falls back to the name derived from the code exactly as given, without
                        // upper-casing, so files saved under that spelling can still be deleted.
                        skey = HelperClass.CreateMD5(codigo);
                        if (string.IsNullOrEmpty(skey)) return;

                        filename = Path.Combine(path, skey + ".enc");
                        if (File.Exists(filename))
                        {
                            HelperClass.Log("DelEncomenda #2: " + codigo);
                            File.Delete(filename);
                        }
                        else
                        {
                            HelperClass.Log("File Not Found: " + codigo + " (" + skey + ")");
                        }
                    }
                }

                // Only pending items are removed remotely, and only when the caller asks for sync.
                if (status == 0 && sync)
                {
                    await DelRemote(codigo);
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("DelEncomenda.IO ERR: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the remote service to forget one code. Returns false without any request when the
        /// PushNotificationsOnly setting is off, PushUserID is empty, or cancellation has been
        /// requested.
        /// </summary>
        static async Task<bool> DelRemote(string codigo)
        {
            var ret = false;
            var spushEnabled = false;
            var pushEnabled = AppSettings.get<bool>("PushNotificationsOnly", spushEnabled);

            var pushId = AppSettings.get<string>("PushUserID", string.Empty);
            if (pushEnabled && !string.IsNullOrEmpty(pushId) && !HelperClass.cancelAll.IsCancellationRequested)
            {
                ret = false;
                var count2 = 0;
                // At most two attempts, with no pause between them. The loop stops early once
                // cancellation is requested.
                while (count2 < 2 && !ret && !HelperClass.cancelAll.IsCancellationRequested)
                {
                    count2++;
                    var jsonData = HelperClass.JsonEncode(new DelEncReq()
                    {
                        codigo = codigo,
                        upid = pushId,
                        version = 16
                    });
                    // Anything other than the exact reply "true", including an empty reply, counts
                    // as failure and triggers the second attempt.
                    ret = await new Services.DownloadString().ClientDownloadWeb(jsonData, "del", 7000) == "true";
                }
            }
            return ret;
        }

        /// <summary>
        /// Reports carrier update results in one request. It sends even without a push id, in which
        /// case upid is empty. Any exception yields false.
        /// </summary>
        public async static Task<bool> UpdateTransportadorasStatus(List<TrackerViewObject> Objs)
        {
            var ret = false;
            var pushId = AppSettings.get<string>("PushUserID", string.Empty);
            try
            {
                if (!HelperClass.cancelAll.IsCancellationRequested)
                {
                    var lista = new List<UpdateTranspStatus>();
                    foreach (var item in Objs)
                    {
                        var oo = new UpdateTranspStatus()
                        {
                            updatestatus = item.updatestatus,
                            codigo = item.codigo,
                            cookie = item.cookie,
                            status = item.status,
                            tracker = item.Tracker,
                            transportadora = item.type,
                            upid = pushId,
                            version = 16,
                            success = item.updatestatus == 1,
                        };
                        // Only the first item for each (carrier type, updatestatus) pair is kept.
                        // For example, three items of type 5 with updatestatus 1, 1 and 0 produce
                        // two entries.
                        if (!lista.Where(v => v.transportadora == oo.transportadora && v.updatestatus == oo.updatestatus).Any())
                        {
                            lista.Add(oo);
                        }
                    }
                    var jsonData = HelperClass.JsonEncode(lista);
                    // A single attempt. The result is true only on the exact reply "true".
                    ret = await new Services.DownloadString().ClientDownloadWeb(jsonData, "upt", 3500) == "true";
                }
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Sends the list of pending items that qualify for remote tracking, or tells both push
        /// hosts to disable pushes for this user when none qualify. Returns whether the last
        /// request got the reply "true".
        /// </summary>
        public async static Task<bool> SwitchPushRemote(List<TrackerViewObject> Objs = null)
        {
            var IgnoreCorreiosCheck = AppSettings.get<bool>("IgnoreCorreiosCheck", false);

            var ret = false;
            var spushEnabled = false;

            var pushEnabled = AppSettings.get<bool>("PushNotificationsOnly", spushEnabled);

            var pushId = AppSettings.get<string>("PushUserID", string.Empty);

            try
            {
                if (!string.IsNullOrEmpty(pushId) && pushEnabled && !HelperClass.cancelAll.IsCancellationRequested)
                {
                    if (Objs == null)
                    {
                        // With no list given, the pending folder is read from disk.
                        Objs = await Task.Run(async () => { return await GetEncomendas(0); });
                    }

                    var lista = new List<AddEncReq>();
                    foreach (var item in Objs)
                    {
                        // An item is sent only if its type is below 15000, alerts are on for it,
                        // the page and PL exist, and PL does not mark its type as local-only. If
                        // the page or PL is null, every item is skipped and the disable branch
                        // runs.
                        if (item.type < 15000 && !item.DisableAlerts && Views.RemoteItemsPage.remoteItemsPage != null && Views.App.PL != null && !Views.App.PL.UpdateLocalOnly(item.type))
                        {
                            // LastMoving takes odate from the first entry of objetos, or the
                            // default value when there are none.
                            lista.Add(new AddEncReq()
                            {
                                nome = item.nome,
                                codigo = item.codigo,
                                cookie = item.cookie,
                                count = item.objetos.Count,
                                NextCodigo = item.NextCodigo,
                                NextType = item.NextType,
                                situacao = item.situacao,
                                status = item.status,
                                Tracker = item.Tracker,
                                type = item.type,
                                upid = pushId,
                                OS = item.OS,
                                LastNetUpdate = item.LastNetUpdate,
                                EnabledPush = pushEnabled,
                                updatestatus = item.updatestatus,
                                Premium = item.premium,
                                LastMoving = item.objetos.Any() ? item.objetos[0].odate : default,
                                IgnoreCorreiosCheck = IgnoreCorreiosCheck,
                                error = item.errors,
                                version = 16
                            });
                        }
                    }

                    // Up to two attempts, one second apart, with no pause after the final one.
                    if (lista.Any())
                    {
                        var count2 = 0;
                        ret = false;
                        while (count2 < 2 && !ret && !HelperClass.cancelAll.IsCancellationRequested)
                        {
                            count2++;
                            var jsonData = HelperClass.JsonEncode(lista);
                            var reply = await new Services.DownloadString().ClientDownloadWeb(jsonData, "adl", 9000);
                            ret = reply == "true";
                            if (!ret)
                            {
                                if (!HelperClass.cancelAll.IsCancellationRequested)
                                {
                                    HelperClass.Log("Send EncList retrying: " + lista.Count);
                                    await HelperClass.Sleep(1000);
                                }
                            }
                        }
                    }
                    else
                    {
                        // No qualifying items means the same disable request goes to two hosts.
                        // ret reflects only the second host's reply.
                        HelperClass.Log("EncList List Emptyd");
                        var jsonData = HelperClass.JsonEncode(new ChangeEncReq() { upid = pushId, Enabled = false, version = 16 });
                        var reply = await new Services.DownloadString().ClientDownloadWeb(jsonData, "chg", 6000, "https://app.parceltracker.example");
                        ret = reply == "true";

                        jsonData = HelperClass.JsonEncode(new ChangeEncReq() { upid = pushId, Enabled = false, version = 16 });
                        reply = await new Services.DownloadString().ClientDownloadWeb(jsonData, "chg", 6000, "https://premium.parceltracker.example");
                        ret = reply == "true";
                    }
                }
                else
                {
                    // This branch also runs when the push id is empty or cancellation was
                    // requested, and it still sends both requests.
                    HelperClass.Log("EncList Push Disabled");
                    var jsonData = HelperClass.JsonEncode(new ChangeEncReq() { upid = pushId, Enabled = false, version = 16 });
                    var reply = await new Services.DownloadString().ClientDownloadWeb(jsonData, "chg", 6000, "https://app.parceltracker.example");
                    ret = reply == "true";

                    jsonData = HelperClass.JsonEncode(new ChangeEncReq() { upid = pushId, Enabled = false, version = 16 });
                    reply = await new Services.DownloadString().ClientDownloadWeb(jsonData, "chg", 6000, "https://premium.parceltracker.example");
                    ret = reply == "true";
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("SwitchPushRemote Exception: " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Counts item files in the folder for status. An exception, for example from a missing
        /// folder, is not caught here.
        /// </summary>
        public static int GetEncomendasTotal(int status = 0)
        {
            var path = status == 0 ? AppSettings.pendentesPath : status == 1 ? AppSettings.finalizadasPath : status == 2 ? AppSettings.webPath : AppSettings.backupPath;
            // Only status 3 counts ".bkp" files. Any other value above 2 maps to the same backup
            // folder but counts ".enc" files.
            return Directory.GetFiles(path, status == 3 ? "*.bkp" : "*.enc").Count();
        }

        /// <summary>
        /// Deletes every file in the status folder, whatever its extension. Returns false if any
        /// delete failed, and carries on with the rest.
        /// </summary>
        public static bool DelEncomendas(int status)
        {
            var ret = true;
            try
            {
                var path = status == 0 ? AppSettings.pendentesPath : status == 1 ? AppSettings.finalizadasPath : status == 2 ? AppSettings.webPath : AppSettings.backupPath;
                var files = Directory.EnumerateFiles(path);
                if (files.Any())
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            HelperClass.Log("Delete Enc Fail: " + file + " -> " + ex.Message);
                            ret = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("DelEncomendas.IO ERR: " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Loads every .enc file in the status folder, removes duplicates and sorts the result.
        /// Returns an empty list when the folder is empty or enumeration fails.
        /// </summary>
        public static async Task<List<TrackerViewObject>> GetEncomendas(int status)
        {
            try
            {
                var lista = new List<TrackerViewObject>();
                // The static flag is turned off while loading and restored in finally, whether the
                // method returns normally or through an exception.
                BaseViewModelNotify.update = false;
                var path = status == 0 ? pendentesPath :
                            status == 1 ? finalizadasPath : status == 2 ? webPath : backupPath;
                var files = Directory.EnumerateFiles(path);
                if (files.Any())
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            // Other files, such as a companion left by a failed WriteFile, are
                            // logged and skipped.
                            if (file.EndsWith(".enc"))
                            {
                                var item = await AppSettings.GetEncomenda(status, file);
                                if (item != null && item.codigo != null)
                                {
                                    item.objetos = item.objetos;
                                    // Type 500 is rewritten to Constants.INTERNACIONAL in memory
                                    // only on a first-read success. An item loaded by the retry
                                    // below keeps type 500.
                                    if (item.type == 500) item.type = Constants.INTERNACIONAL;
                                    lista.Add(item);
                                }
                                else
                                {
                                    // One retry after 100 ms. Each GetEncomenda call already
                                    // retries the read itself and may fall back to the backup
                                    // copy.
                                    HelperClass.Log("Retry: Enc Fail #1: " + file);
                                    await HelperClass.Sleep(100);

                                    item = await AppSettings.GetEncomenda(status, file);
                                    if (item != null && item.codigo != null)
                                    {
                                        item.objetos = item.objetos;
                                        lista.Add(item);
                                    }
                                    else
                                    {
                                        HelperClass.Log("Enc Fail #2: " + file);
                                    }
                                }

                                if (item != null && item.objetos.Any())
                                {
                                    // A file whose bare name starts with "<type>_" is renamed by
                                    // deleting it and saving the item again. For example,
                                    // "3_X.enc" for a type-3 item becomes the file AddEncomenda
                                    // names from its code. Items with no objetos are left as they
                                    // are.
                                    if (file.Replace(path, string.Empty).StartsWith(item.type + "_"))
                                    {
                                        DelFile(file);
                                        await AddEncomenda(status, item, false);
                                    }
                                }
                            }
                            else
                            {
                                HelperClass.Log("Enc Fail #3: " + file);
                            }
                        }
                        catch { }
                    }

                    try
                    {
                        // Pending items are sorted by WasUpdate descending (true first), then by
                        // idaysago. Other folders are sorted by idaysago only. Duplicates are
                        // removed before sorting.
                        lista = status == 0
                            ? lista.Distinct(new TrackerCompare()).OrderByDescending(u => u.WasUpdate).ThenBy(p => p.idaysago).ToList()
                            : lista.Distinct(new TrackerCompare()).OrderBy(p => p.idaysago).ToList();
                    }
                    catch
                    {
                        // If sorting throws, the de-duplicated list is returned in file
                        // enumeration order.
                        lista = lista.Distinct(new TrackerCompare()).ToList();
                    }
                }

                return lista;
            }
            catch (Exception ex)
            {
                HelperClass.Log("GetEncomendas.IO ERR: " + ex.Message);
            }
            finally
            {
                BaseViewModelNotify.update = true;
            }

            // Reached only after an exception, so errors and an empty folder both produce an empty
            // list.
            return new List<TrackerViewObject>();
        }

        /// <summary>
        /// Removes one file if it exists. A failure is logged, not thrown, so GetEncomendas still
        /// saves the item again afterwards.
        /// </summary>
        private static void DelFile(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("DelFile Exception: " + file + " -> " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the stored item or null. codigo may be a tracking code, or a full path ending in
        /// ".enc" as passed by GetEncomendas.
        /// </summary>
        public static async Task<TrackerViewObject> GetEncomenda(int status, string codigo)
        {
            try
            {
                if (string.IsNullOrEmpty(codigo)) return null;

                var path = status == 0 ? pendentesPath :
                            status == 1 ? finalizadasPath : status == 2 ? webPath : backupPath;

                var skey = HelperClass.CreateMD5(codigo.ToUpper());
                if (string.IsNullOrEmpty(skey)) return null;

                // A value ending in ".enc" is used as the path itself, though the name derived
                // from it must still be non-empty to get here.
                var filename = codigo.EndsWith(".enc") ? codigo : Path.Combine(path, skey + ".enc");
                if (File.Exists(filename))
                {
                    String content = null;
                    var count = 0;
                    // Up to three reads, 150 ms apart. As in RestoreBackup, the loop is left after
                    // any read that does not throw, so it repeats only after an exception.
                    while (string.IsNullOrEmpty(content) && count < 3)
                    {
                        try
                        {
                            lock (myLock)
                            {
                                content = File.ReadAllText(filename);
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            HelperClass.Log("GetEncomenda.IO ERR: " + filename + " -> " + ex.Message + " - " + ex.StackTrace);
                        }

                        if (string.IsNullOrEmpty(content))
                        {
                            count++;
                            HelperClass.Log("GetEncomenda Retry Read: " + codigo);
                            await HelperClass.Sleep(150);
                        }
                    }

                    if (string.IsNullOrEmpty(content))
                    {
                        HelperClass.Log("GetEncomenda BACKUP: " + codigo + " -> " + count);
                        // Falls back to the same file name in the backup folder, where
                        // AddEncomenda places copies after repeated write failures.
                        var bkpfile = filename.Replace(path, backupPath);

                        if (File.Exists(bkpfile))
                        {
                            try
                            {
                                content = File.ReadAllText(bkpfile);
                            }
                            catch { }
                        }
                    }

                    if (string.IsNullOrEmpty(content))
                    {
                        HelperClass.Log("GetEncomenda.IO NULL: " + codigo);
                    }
                    else
                    {
                        // The same Origem/Destino null pair is removed as in RestoreBackup before
                        // decoding, with a new TrackerViewObject as the fallback value.
                        return HelperClass.JsonDecode(content.Replace(",\"Origem\":null,\"Destino\":null", string.Empty), new TrackerViewObject());
                    }
                }
                else
                {
                    HelperClass.Log("GetEncomenda.IO NOT FOUND: " + codigo);
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("GetEncomenda.IO ERR: " + ex.Message + " - " + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Reports whether a code has a file in pendentes, or, when all is true, in finalizadas as
        /// well. The web and backup folders are never checked here. Errors are logged and give
        /// false.
        /// </summary>
        public static bool EncomendaExists(string codigo, bool all = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(codigo))
                {
                    var skey = HelperClass.CreateMD5(codigo.ToUpper());
                    if (string.IsNullOrEmpty(skey)) return false;

                    if (File.Exists(Path.Combine(AppSettings.pendentesPath, skey + ".enc")))
                    {
                        return true;
                    }
                    else if (all)
                    {
                        // Checked only when the code is not pending, so true here means the code
                        // is in finalizadas.
                        if (File.Exists(Path.Combine(AppSettings.finalizadasPath, skey + ".enc")))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("EncomendaExists Exception: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The status overload checks one folder only. A call with no second argument resolves to
        /// the bool overload, the only one with a default.
        /// </summary>
        public static bool EncomendaExists(string codigo, int status)
        {
            try
            {
                if (!string.IsNullOrEmpty(codigo))
                {
                    // Any status other than 0, 1 or 2 checks the backup folder, which is where
                    // AddEncomenda's fallback copies are written.
                    var path = status == 0 ? pendentesPath :
                                status == 1 ? finalizadasPath : status == 2 ? webPath : backupPath;
                    var skey = HelperClass.CreateMD5(codigo.ToUpper());
                    if (string.IsNullOrEmpty(skey)) return false;

                    if (File.Exists(Path.Combine(path, skey + ".enc")))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("EncomendaExists By Status Exception: " + ex.Message);
            }

            return false;
        }
    }
}
