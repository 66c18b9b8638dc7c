/*
 * Keeps the catalog of tracking plugins and the status tables used to classify tracking event
 * text. It merges plugins compiled into the app with a list fetched from a server, and persists
 * everything through AppSettings so a later start can work without the network. Construction
 * restores state from settings. Assigning RemotePlugins always runs FormatPlugins, which discovers
 * local plugins by reflection when none are held and rebuilds AddMenu plus the Icons and Nomes
 * lookups. UpdateRemotePlugins and MakeStatusList download only when stored copies are older than
 * a minute limit, and fall back to stored or built-in copies when a download yields nothing.
 * GetStatus maps event text to a status number and caches each answer in StatusInt, which Destroy
 * and the finalizer save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RennoTo.Helpers;
using RennoTo.Models;
using RennoTo.Models.TrackerStatus;
using RennoTo.Services;
using Xamarin.Forms;

namespace RennoTo
{
    public class PluginList
    {
        /// <summary>
        /// Carrier Id to icon and to display name. FormatPlugins clears and rebuilds both maps,
        /// local plugins first, and GetIcon reads Icons.
        /// </summary>
        private Dictionary<int, string> Icons = new Dictionary<int, string>();
        private Dictionary<int, string> Nomes = new Dictionary<int, string>();
        /// <summary>
        /// Status number to color, icon and list of match strings. SetStatus fills all three from
        /// one JSON document and saves them, and LoadFromLocal reads them back from settings.
        /// </summary>
        private Dictionary<int, string> StatusColor = new Dictionary<int, string>();
        private Dictionary<int, string> StatusIcon = new Dictionary<int, string>();
        private Dictionary<int, List<string>> StatusStrings = new Dictionary<int, List<string>>();
        /// <summary>
        /// Cache from event text to the status number GetStatus chose for it. MakeStatusList
        /// empties it whenever new status lists download, so answers computed against old lists are
        /// not reused.
        /// </summary>
        private Dictionary<string, int> StatusInt = new Dictionary<string, int>();
        /// <summary>
        /// Merged menu of local and remote carriers. FormatPlugins replaces its contents in place
        /// rather than reassigning the field, which is why the field can stay readonly.
        /// </summary>
        private readonly ObservableRangeCollection<SearchReply> AddMenu = new ObservableRangeCollection<SearchReply>();
        /// <summary>
        /// Holds the most recent result of decoding status JSON in SetStatus.
        /// </summary>
        private TrackerStatusList StatusJson = new TrackerStatusList();
        /// <summary>
        /// Built-in status list in the same JSON shape SetStatus parses: an array under status of
        /// objects with a status number, color, icon and strings. It is passed as the default when
        /// reading the stored LastStringStatus text.
        /// </summary>
        private readonly string DefaultStatus = "{  \"status\": [    {      \"status\": 1,      \"color\": \"#FF5C8A8A\",      \"icon\": \"inbox\",      \"strings\": [        \"entregue à\",        \"entregue ao transportador\",        \" pacote transferido para \",        \"transferência entre unidades\",        \"foi entregue pelo remetente\",        \"entregue a companhia\",        \"planejado entregue\",        \"o item foi processado no pa\",        \"item has been processed in the country of destination\",        \"delivered to epc\",        \"sua encomenda foi entregue.\"      ]    },    {      \"status\": 12,      \"color\": \"#FFAA80FF\",      \"icon\": \"truck\",      \"strings\": [        \"na rua \",        \"Embarcado no veiculo\"      ]    },    {      \"status\": 20,      \"color\": \"#FFff5e40\",      \"icon\": \"truck\",      \"strings\": [        \"ausente\",        \"prazo diferenciado\",        \"o pode ser efetuada\",        \"tentativa de entrega\",        \"reintegrado\",        \"o efetuada por motivos operacionais\",        \"aguardando retirada\",        \"cancelad\",        \"nao efetuada\",        \"scan de depósito\",        \"atrasou\",        \"unsuccessful\",        \"attempt fail\",        \"shipment cancelled\",        \"disponível para retirada\",        \"entrega prejudicada\",        \"devolvendo o pacote\",        \"objeto será devolvido\",        \" não foi possível a entrega \",        \"insucesso\",        \"nao foi localizado\"      ]    },    {      \"status\": 7,      \"color\": \"#FF1E90FF\",      \"icon\": \"check\",      \"strings\": [        \"entrega efetuada\",        \"entregue ao destina\",        \"entrega realizada\",        \"entregas realizadas\",        \"remessa entregue\",        \"ENTREGUE\",        \"entrega registrada\",        \"comprovante registrad\",        \"ar digitalizada\",        \"pod protocolado\",        \"procedimento de retorno\",        \"envio entregue\",        \"entregue\",        \"entrega informada\",        \"carga recebida\",        \"entregue físico\",        \"track end\",        \"rastreamento finalizado\",        \"pod recebido\",        \"entregue pelo\",        \"rastreio foi finalizado\",        \"entrega normal\",        \"vencido\",        \"item delivered\",        \"(FINALIZADO)\",        \"digo de rastreio foi conclu\",        \"objeto devolvido ao remetente\",        \"ENTREGA FINALIZADA\",        \" volume recebido por \",        \" volume retirado em \",        \" volumes recebidos por \",        \" volumes retirados em \",        \"Delivered\",        \"Carga Entregue\",        \"devolvendo o pacote ao expedidor\",        \"Finalização\",        \"Volumes devolvidos\",        \"devolvido a unidade dispensadora\",        \"comprovante arquivado\",        \"ciclo operacional encerrado\",        \"destruição validada\",        \"shipment cancelled\",        \"cancelamento ocorrência de entrega\",        \"POD\",        \"mercadoria retirada\",        \"entregas realizadas\",        \"Package delivered by post\",        \"MERCADORIA DEVOLVIDA AO REMETENTE\",        \"devolvido ao país de origem\",        \"MERCAD EM DEVOLUCAO EM OUTRA OPERACAO\",        \"REMESSA DEVOLVIDA\",        \"the end of tracking\",        \"entregas realizadas\"      ]    },    {      \"status\": 5,      \"color\": \"#FFAA80FF\",      \"icon\": \"truck\",      \"strings\": [        \"saiu para entrega\",        \"em rota\",        \"cio de viagem\",        \"processo de entrega\",        \"roteiro de entrega\",        \"entrega em andamento\",        \"delivery to address\",        \"saida para entrega\",        \"emissao de manifesto de saída\",        \"manifesto entrega\",        \"scan de destino\",        \"fora para entrega\",        \"out for delivery\",        \"deslocamento para entrega\",        \"for delivery\",        \"saída para entrega\",        \"rota para devolver\",        \"Saida p/ entrega\",        \"em distribuição\",        \"envio em rua\",        \"mercadoria em rota de entrega\"      ]    },    {      \"status\": 3,      \"color\": \"#FF109504\",      \"icon\": \"\uF5B0\",      \"strings\": [        \"encaminhado\",        \"remessa em transfer\",        \"transferencia\",        \"em viagem\",        \"despachado\",        \"liberada\",        \"outbound\",        \"saiu das \",        \"em transito\",        \"em trânsito\",        \"saida da unid\",        \"posicionamento de carga\",        \"manifesto transferencia\",        \"embarque confirmado\",        \"scan de origem\",        \"dispatch\",        \"to transport\",        \"saída de voo\",        \"saída do voo\",        \"scan de partida\",        \"em deslocamento\",        \"departe\",        \"transport to\",        \"sent to\",        \"enroute\",        \"partiu do\",        \"expedição para\",        \"saída no\",        \"transferência\",        \"in transit\",        \"embarque\",        \"Deixou o local\",        \"Deixou a estacao\",        \" volume embarcado \",        \" volumes embarcados \",        \" pacote partiu da \",        \" embarcada\",        \"volumes enviados\",        \"partiu \",        \"saida do país\",        \"expedição internacional\",        \"enviado do hub\",        \"a caminho\"      ]    },    {      \"status\": 6,      \"color\": \"#FFff5e40\",      \"icon\": \"mask\",      \"strings\": [        \"localizado no fluxo\",        \"extraviad\",        \"roubado\",        \"avariado\"      ]    },    {      \"status\": 4,      \"color\": \"#FF5C8A8A\",      \"icon\": \"\uF4DE\",      \"strings\": [        \"saiu da unidade\",        \"postado\",        \"o da remessa\",        \"carregamento\",        \"emissao\",        \"submitted\",        \"envio recolhido\",        \"criado\",        \"despachado\",        \"emitido\",        \"pedido processado\",        \"posted\",        \"information received\",        \"emissão em\",        \"posting\",        \"label created\",        \"acceptance\",        \"processing ship\",        \"picked up\",        \"is announced\",        \"accepted by carrier\",        \"to be shipped\",        \"recebimento do pedido\",        \"recebimento de arquivo\",        \"recepcionada\",        \"shipment info\",        \"recebido no cd\",        \"emissão conhecimento\",        \"Envio enviado\",        \"Coletador pela\",        \"Coletado pela \",        \"PROCESSO DE EXPEDICAO\",        \"aceito pelo tansporta\",        \"aceito pela tansportadora\",        \" volume recebido em \",        \" volumes recebidos em \",        \" informações da remessa \",        \"carga coletada\",        \"entregue ao transportador\",        \"recebido pelos correios\",        \"Arquivo de dados recebido\",        \"recebida pelo transportador\",        \"Arquivo recebido\",        \"ordem gerada\",        \"aceito pela transportadora\",        \"aceitação\",        \"no CD de origem\",        \"announced data\",        \"reception\",        \"dados anunciados\",        \"recepção\",        \"recebida para transporte\",        \"ordem de postagem\",        \"Recebido na Transportadora\"      ]    },    {      \"status\": 0,      \"color\": \"#FFff5e40\",      \"icon\": \"\uF06A\",      \"strings\": [        \"aguardando cadastro\"      ]    },    {      \"status\": 11,      \"color\": \"#FFBBBBFF\",      \"icon\": \"\uF155\",      \"strings\": [        \"sem tributação\",        \"objeto pago.\",        \"pagamento confirmado\"      ]    },    {      \"status\": 9,      \"color\": \"#FFff5e40\",      \"icon\": \"\uF155\",      \"strings\": [        \"pagamento\",        \"taxa e imposto\",        \"tributado\",        \"tributo\",        \"procedimentos declarativos\",        \"encaminhado para fiscaliza\",        \"aduaneira finalizada\"      ]    },    {      \"status\": 10,      \"color\": \"#FF109504\",      \"icon\": \"\uF5AF\",      \"strings\": [        \"arrive\",        \"aterrissou\",        \"pousou\",        \"scan de chegada\",        \"arrival\",        \"chegada em\",        \"objeto recebido em\",        \"chegou ao\",        \"chegue ao\",        \"chegada ao\",        \"desembarcada\",        \"desembarque\",        \"Chegou na estação\",        \" volume desembarcado \",        \" volumes desembarcados \",        \" pacote chegou na \",        \" volumes desembarcados \",        \"volumes recebidos\",        \"receção internacional\"      ]    },    {      \"status\": 2,      \"color\": \"#FFff5e40\",      \"icon\": \"\uF06A\",      \"strings\": [        \"o chegou \",        \"incêndio\",        \"sinistro\",        \"suspensão\",        \"posto fiscal\",        \"abandonad\",        \"entre em contato\",        \"retido\",        \"não foi autorizad\",        \"condicionada\",        \"Exceção de entrega\",        \"CONTATE SEU FORNECEDOR\",        \"FALTA PARCIAL\",        \"CALL CENTER\",        \"exception parcel\",        \"em processo de devolu\",        \"entrega não achad\",        \"aguardando agendamento\",        \"pedido com ocorrência\",        \"entrar em contato com o fornecedor\"      ]    }  ]}";


        /// <summary>
        /// Plugin instances compiled into the app, found by LoadLocalPlugins or restored from the
        /// OLDLOCALPLUGINS setting.
        /// </summary>
        internal List<ILPlugin> AllLocalPlugins = new List<ILPlugin>();
        /// <summary>
        /// Backing list for RemotePlugins. Code that must avoid FormatPlugins or the getter's
        /// settings reload uses this field directly.
        /// </summary>
        internal List<TransportadoraObjV3> _remotePlugins = new List<TransportadoraObjV3>();
        /// <summary>
        /// Caller object whose ToString text isBgTask inspects to tell foreground pages from
        /// background work.
        /// </summary>
        private readonly object source;

        /// <summary>
        /// On a new instance AddMenu starts empty, so IsLoaded returns false and LoadFromLocal
        /// always runs here. Any exception is logged and leaves a partly restored object instead of
        /// failing construction.
        /// </summary>
        public PluginList(object source)
        {
            try
            {
                this.source = source;
                if (!IsLoaded())
                {
                    LoadFromLocal();
                }
            }
            catch (Exception e)
            {
                HelperClass.Log("Plugins Init Err: " + e.Message + " - " + e.StackTrace);
            }
        }

        /// <summary>
        /// Restores state from settings without network access. The order matters. The status maps
        /// come first. Next come the remote plugins, whose assignment through RemotePlugins runs
        /// FormatPlugins and may discover local plugins by reflection. Only then are the
        /// OLDLOCALPLUGINS and AddMenu copies used, as fallbacks for whatever is still empty.
        /// </summary>
        private void LoadFromLocal()
        {
            HelperClass.Log("Carregando Plugins...");
            if (AllLocalPlugins == null)
            {
                AllLocalPlugins = new List<ILPlugin>();
            }
            // These three keys carry a 3 suffix while StatusInt uses a plain key. SetStatus writes
            // the same suffixed keys, so the names must stay in step.
            StatusColor = AppSettings.get("StatusColors3", new Dictionary<int, string>());
            StatusIcon = AppSettings.get("StatusIcons3", new Dictionary<int, string>());
            StatusStrings = AppSettings.get("StatusStrings3", new Dictionary<int, List<string>>());
            StatusInt = AppSettings.get("StatusInt", new Dictionary<string, int>());
            // A stored setting can come back null, so each map is swapped for an empty one before
            // any Count or Any call below.
            if (StatusInt == null)
            {
                StatusInt = new Dictionary<string, int>();
            }
            if (Icons == null)
            {
                Icons = new Dictionary<int, string>();
            }
            if (Nomes == null)
            {
                Nomes = new Dictionary<int, string>();
            }
            if (StatusColor == null)
            {
                StatusColor = new Dictionary<int, string>();
            }
            if (StatusIcon == null)
            {
                StatusIcon = new Dictionary<int, string>();
            }
            if (StatusStrings == null)
            {
                StatusStrings = new Dictionary<int, List<string>>();
            }
            // If any of the three status maps is empty, all three are rebuilt from the last
            // downloaded status text, or from DefaultStatus when none was stored. A parse failure
            // in SetStatus leaves the maps as they were.
            if (StatusColor == null || StatusColor.Count == 0 || StatusIcon == null || StatusIcon.Count == 0 || StatusStrings == null || StatusStrings.Count == 0)
            {
                SetStatus(AppSettings.get("LastStringStatus", DefaultStatus));
            }
            if (_remotePlugins == null || !_remotePlugins.Any())
            {
                _remotePlugins = AppSettings.get("RemotePlugins", new List<TransportadoraObjV3>());
                if (_remotePlugins.Any())
                {
                    // Assigning through the property instead of the field is what runs
                    // FormatPlugins, so AddMenu and the icon and name lookups are built from the
                    // restored list.
                    RemotePlugins = _remotePlugins;
                }
            }

            if (!AllLocalPlugins.Any())
            {
                // Reached only with an empty list, so the stored copy never duplicates plugins
                // already held, including ones FormatPlugins just discovered.
                AllLocalPlugins.AddRange(AppSettings.get("OLDLOCALPLUGINS", new List<ILPlugin>()));
            }
            if (!AddMenu.Any())
            {
                // Restored only when FormatPlugins above left the menu empty, for instance when no
                // remote list was stored.
                AddMenu.AddRange(AppSettings.get("AddMenu", new ObservableRangeCollection<SearchReply>()));
            }
        }

        /// <summary>
        /// Returns the live backing list, not a copy, and skips the settings reload the
        /// RemotePlugins getter performs.
        /// </summary>
        public List<TransportadoraObjV3> GetRemotePlugins()
        {
            return _remotePlugins;
        }

        public List<ILPlugin> GetLocalPlugins()
        {
            return AllLocalPlugins;
        }

        /// <summary>
        /// Loaded means a non-empty menu, at least one local plugin and at least ten remote
        /// plugins. Reading RemotePlugins here can itself pull the stored remote list from settings
        /// when the field is empty.
        /// </summary>
        public bool IsLoaded()
        {
            return AddMenu != null && AddMenu.Any() && RemotePlugins != null && AllLocalPlugins != null && _remotePlugins != null && AllLocalPlugins.Any() && RemotePlugins.Count > 9;
        }

        /// <summary>
        /// Returns the first enabled local plugin with the Id, but only when AddMenu also lists
        /// that Id as an enabled local entry. A plugin superseded by a newer remote version is
        /// marked non-local there, so null comes back in that case.
        /// </summary>
        public ILPlugin GetLocalPlugin(int Id)
        {
            try
            {
                var res = AllLocalPlugins.Where(x => x.Id == Id && x.Enabled);
                if (res != null && res.Any() && IsLocalPlugin(Id))
                {
                    return res.ToList()[0];
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// True when the merged menu holds an enabled entry for the Id flagged as local.
        /// FormatPlugins sets that flag when the remote version does not exceed the local one.
        /// </summary>
        public bool IsLocalPlugin(int Id)
        {
            try
            {
                var res = AddMenu.Where(p => p.Id == Id && p.IsLocal && p.Enabled);
                return res != null && res.Any();
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// With onlyRemote the remote list is searched directly. Otherwise a non-empty menu acts as
        /// a gate: the remote plugin is returned only if the menu has a non-local entry for the Id,
        /// so a carrier served locally yields null. With an empty menu the remote list is searched
        /// directly.
        /// </summary>
        public TransportadoraObjV3 GetRemotePlugin(int Id, bool onlyRemote = false)
        {
            if (onlyRemote)
            {
                if (RemotePlugins != null && RemotePlugins.Any())
                {
                    return RemotePlugins.Where(x => x.Id == Id).ToList()[0];
                }
            }
            else
            {
                if (AddMenu != null && AddMenu.Any())
                {
                    var remote = AddMenu.Where(x => x.Id == Id && !x.IsLocal).ToList();

                    if (remote != null && remote.Any())
                    {
                        return RemotePlugins.Where(x => x.Id == Id).ToList()[0];
                    }
                }
                else if (RemotePlugins != null && RemotePlugins.Any())
                {
                    return RemotePlugins.Where(x => x.Id == Id).ToList()[0];
                }
            }
            return null;
        }

        /// <summary>
        /// The getter reloads the stored list from settings whenever the field is empty, so reading
        /// it has a side effect. The setter stores the value unless local plugins exist and the
        /// same list object is assigned again, and in every case rebuilds the menu through
        /// FormatPlugins.
        /// </summary>
        internal List<TransportadoraObjV3> RemotePlugins
        {
            get
            {
                if (!_remotePlugins.Any())
                {
                    _remotePlugins = AppSettings.get("RemotePlugins", new List<TransportadoraObjV3>());
                }
                return _remotePlugins;
            }
            set
            {
                try
                {
                    // This is a reference comparison: reassigning the field's own list while local
                    // plugins are held skips the store, but FormatPlugins below still runs.
                    if (!AllLocalPlugins.Any() || _remotePlugins != value)
                    {
                        _remotePlugins = value;
                    }
                }
                catch (Exception e)
                {
                    // On failure the local plugins are dropped, so FormatPlugins below finds an
                    // empty list and rediscovers them through LoadLocalPlugins.
                    AllLocalPlugins = new List<ILPlugin>();
                    HelperClass.Log("RemotePlugins: Error loading plugins Local: " + AllLocalPlugins.Count + " : Remoto: " + _remotePlugins.Count + " -> " + e.Message);
                }

                FormatPlugins();
            }
        }

        /// <summary>
        /// Looks in local plugins first and falls back to the remote list only when the local icon
        /// is null or empty. Returns null when neither list has the Id.
        /// </summary>
        public string GetImage(int transportadora)
        {
            string icon = null;
            foreach (var plugin in AllLocalPlugins)
            {
                if (plugin.Id == transportadora)
                {
                    icon = plugin.Icon;
                    break;
                }
            }
            if (string.IsNullOrEmpty(icon))
            {
                foreach (var plugin in _remotePlugins)
                {
                    if (plugin.Id == transportadora)
                    {
                        icon = plugin.Icon;
                        break;
                    }
                }
            }
            return icon;
        }


        /// <summary>
        /// Collects the short names of types in the executing assembly whose namespace equals the
        /// argument exactly, unlike the substring match in LoadLocalPlugins.
        /// </summary>
        private static List<string> GetClasses(string nameSpace)
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();

            var res = new List<string>();
            var types = new List<string>();

            foreach (var t in asm.GetTypes())
            {
                if (t.Namespace == nameSpace)
                    res.Add(t.Name);
            }
            foreach (string classname in res)
            {
                types.Add(classname);
            }

            return types;
        }
        /// <summary>
        /// Discovers plugins in two passes. The first instantiates every class in the executing
        /// assembly whose namespace contains RennoTo and that implements ILPlugin, with no Enabled
        /// or tier filter. The second runs only if the first finds nothing; it scans other loaded
        /// assemblies and keeps only enabled plugins allowed for the tier. A non-empty result is
        /// saved as OLDLOCALPLUGINS, and an empty one is refilled from that saved copy.
        /// </summary>
        private void LoadLocalPlugins()
        {
            try
            {
                if (AppDomain.CurrentDomain.GetAssemblies() != null)
                {
                    var searchForType = typeof(ILPlugin);
                    var rootNamespace = "RennoTo";
                    // IsClass keeps the interface itself out. Each match is built with
                    // Activator.CreateInstance, and a constructor that throws sends control to the
                    // catch below.
                    var list = System.Reflection.Assembly.GetExecutingAssembly().GetTypes().Where(a => a.IsClass && a.Namespace != null && a.Namespace.Contains(rootNamespace)).Where(p => searchForType.IsAssignableFrom(p));
                    if (list != null && list.Any())
                    {
                        // The list is cleared only after matches are found, so a scan that finds
                        // nothing keeps earlier plugins.
                        AllLocalPlugins.Clear();
                        foreach (var type in list)
                        {
                            AllLocalPlugins.Add((ILPlugin)Activator.CreateInstance(type));
                        }
                    }
                }
                if (!AllLocalPlugins.Any())
                {
                    HelperClass.Log($"LoadLocalPlugins Empty. Trying alternative method.");
                    var searchForType = typeof(ILPlugin);
                    // Assemblies are chosen by substring of their full name: Rastreador must
                    // appear, and Hidden and Private must not.
                    var allPlugins = (from assembly in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.FullName.Contains("Rastreador") && !assembly.FullName.Contains("Hidden") && !assembly.FullName.Contains("Private"))
                                      from type in assembly.GetTypes()
                                      where !type.IsInterface && !type.IsAbstract && (searchForType.IsAssignableFrom(type)) select type).Select(x => (ILPlugin)Activator.CreateInstance(x));

                    // The query is deferred, so Any and the foreach below each enumerate it and
                    // create their own instances. Only the instances from the foreach are kept.
                    if (allPlugins.Any())
                    {
                        AllLocalPlugins.Clear();
                        foreach (var type in allPlugins)
                        {
                            if (type.Enabled)
                            {
                                // Premium-only plugins are kept only when AppHelper.IsTrial is
                                // false. The same tier test recurs throughout this class.
                                if (!type.PREMIUMONLY || type.PREMIUMONLY && !AppHelper.IsTrial)
                                {
                                    AllLocalPlugins.Add(type);
                                }
                            }
                        }
                    }
                }
                HelperClass.Log("Local Plugins Loaded: " + AllLocalPlugins.Count);
                if (AllLocalPlugins.Any())
                {
                    // Saved so that LoadFromLocal and later failures can restore the list without
                    // reflection.
                    AppSettings.set("OLDLOCALPLUGINS", AllLocalPlugins);
                }
                else
                {
                    AllLocalPlugins.AddRange(AppSettings.get("OLDLOCALPLUGINS", new List<ILPlugin>()));
                }
            }
            catch (Exception e)
            {
                HelperClass.Log("LoadLocalPlugins Exception: " + e.Message + " - " + e.StackTrace);
                // A partial list gathered before the exception is kept. The saved copy is used
                // only when nothing was added.
                if (!AllLocalPlugins.Any())
                {
                    AllLocalPlugins.AddRange(AppSettings.get("OLDLOCALPLUGINS", new List<ILPlugin>()));
                }
            }
        }

        /// <summary>
        /// Refreshes remote plugins from the server unless a stored copy can serve. The reuse test
        /// groups as isBgTask() or (age below the limit and loaded and not forced). Background
        /// callers therefore reuse the stored list even with force set. Without a PushUserID the
        /// download always runs.
        /// </summary>
        public async Task UpdateRemotePlugins(int minutes = 0, bool force = false)
        {
            const string functionname = "ReadPlugins ";
            try
            {
                // A new DateTime is the fallback when LastLoadedGet is absent, which makes the age
                // so large that the time test fails.
                var diff = DateTime.Now - AppSettings.get("LastLoadedGet", new DateTime());
                if (minutes == 0)
                {
                    // Zero picks a default of 60 minutes for background work and 30 otherwise.
                    // Example: a last load 20 minutes ago in the foreground, with the object
                    // loaded and no force, gives 20 < 30, so the stored list is used.
                    minutes = isBgTask() ? 60 : 30;
                }
                if (!string.IsNullOrEmpty(AppSettings.get("PushUserID", "")))
                {

                    if (isBgTask() || diff.TotalMinutes < minutes && IsLoaded() && !force)
                    {
                        _remotePlugins = AppSettings.get("RemotePlugins", new List<TransportadoraObjV3>());
                        // An empty stored list does not return; control falls through to the
                        // download below.
                        if (_remotePlugins == null || !_remotePlugins.Any())
                        {
                            HelperClass.Log("Plugins Remoto Empty #1");
                        }
                        else
                        {
                            // Reassigning runs FormatPlugins so the menu matches the stored list.
                            RemotePlugins = _remotePlugins;
                            HelperClass.Log("Remote Plugins via Local OK: " + RemotePlugins.Count);
                            return;
                        }
                    }
                }
                await MakeRemotePlugins();
            }
            catch (Exception e)
            {
                HelperClass.Log(functionname + "exception: " + e.Message + " - " + e.StackTrace);
            }
        }

        /// <summary>
        /// A static method that always returns false. The refresh methods consult the instance
        /// isBgTask instead.
        /// </summary>
        public static bool IsBgTask()
        {
            return false;
        }

        /// <summary>
        /// Foreground only when the source's ToString text contains RemoteItemsPage or Views.App.
        /// Any other source counts as background, which makes MakeStatusList return at once and
        /// makes UpdateRemotePlugins prefer the stored list.
        /// </summary>
        public bool isBgTask()
        {
            if (source.ToString().Contains("RemoteItemsPage") || source.ToString().Contains("Views.App"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Downloads the status lists when the last fetch is at least minutes old or any map is
        /// empty, then downloads the MLStatus document. Background callers return before either
        /// download.
        /// </summary>
        public async Task MakeStatusList(int minutes)
        {

            const string functionname = "MakeStatusList ";
            try
            {
                var diff = DateTime.Now - AppSettings.get("LastRemoteStatusGet", new DateTime());

                // Same grouping as in UpdateRemotePlugins. Background returns at once; otherwise
                // returning needs a recent fetch and all three maps filled.
                if (isBgTask() || diff.TotalMinutes < minutes &&
                    StatusColor.Any() &&
                    StatusStrings.Any() &&
                    StatusIcon.Any())
                {
                    return;
                }

                HelperClass.Log("Updating Status Lists");

                var res = await new DownloadString().DownloadData("https://app-data.example/StatusLists.json", "utf-8", 7000d, true);

                if (!string.IsNullOrEmpty(res))
                {
                    try
                    {
                        // The cache is emptied and saved before parsing, because cached texts were
                        // classified against the old lists. This happens even if the new text then
                        // fails to parse.
                        StatusInt.Clear();
                        AppSettings.set("StatusInt", StatusInt);
                        // The raw text becomes the fallback for later loads only once it has
                        // been parsed.
                        if (SetStatus(res))
                        {
                            AppSettings.set("LastStringStatus", res);
                            AppSettings.set("LastRemoteStatusGet", DateTime.Now);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception restores the maps from the last good text. That is still
                        // the previous download, because LastStringStatus is written only after a
                        // successful parse.
                        SetStatus(AppSettings.get("LastStringStatus", DefaultStatus));
                        HelperClass.Log("MakeStatusList: " + e.Message + " - " + e.StackTrace);
                    }
                }
                else
                {
                    // An empty download re-applies the last good text. LastRemoteStatusGet stays
                    // unchanged, so the next call tries again.
                    SetStatus(AppSettings.get("LastStringStatus", DefaultStatus));
                }
                res = await new DownloadString().DownloadData("https://app-data.example/MLStatus.json", "utf-8", 6000d, true);
                // A reply of 500 characters or fewer is treated as no data, and the stored
                // MLStatus is kept.
                if (res != null && res.Length > 500)
                {
                    MLStatus mla = HelperClass.JsonDecode(res, new MLStatus());
                    AppSettings.set("MLStatus", mla);
                }
                HelperClass.Log("Status Lists Updated");
            }
            catch (Exception e)
            {
                HelperClass.Log(functionname + "Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Decodes the status JSON and, only when it holds at least one entry, clears and refills
        /// the three maps and saves them. An entry with an empty color, icon or string list is left
        /// out of that map only. Two entries with the same status number make Dictionary.Add throw.
        /// The error is then logged, the maps stay partly filled and unsaved, and false is
        /// returned.
        /// </summary>
        private bool SetStatus(string json)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(json))
            {
                StatusJson = HelperClass.JsonDecode(json, new TrackerStatusList());

                if (StatusJson != null && StatusJson.Status != null && StatusJson.Status.Any())
                {
                    try
                    {
                        // Existing dictionaries are reused and emptied, and null ones are created,
                        // so the loop below always has somewhere to add.
                        if (StatusColor != null)
                        {
                            StatusColor.Clear();
                        }
                        else
                        {
                            StatusColor = new Dictionary<int, string>();
                        }
                        if (StatusIcon != null)
                        {
                            StatusIcon.Clear();
                        }
                        else
                        {
                            StatusIcon = new Dictionary<int, string>();
                        }
                        if (StatusStrings != null)
                        {
                            StatusStrings.Clear();
                        }
                        else
                        {
                            StatusStrings = new Dictionary<int, List<string>>();
                        }
                        foreach (var tkObj in StatusJson.Status)
                        {
                            if (!string.IsNullOrEmpty(tkObj.color))
                            {
                                StatusColor.Add(tkObj.status, tkObj.color);
                            }
                            if (!string.IsNullOrEmpty(tkObj.icon))
                            {
                                StatusIcon.Add(tkObj.status, tkObj.icon);
                            }
                            if (tkObj.strings != null && tkObj.strings.Count > 0)
                            {
                                StatusStrings.Add(tkObj.status, tkObj.strings);
                            }
                        }

                        // Saved under the same keys LoadFromLocal reads, so the next start can
                        // skip parsing.
                        AppSettings.set("StatusIcons3", StatusIcon);
                        AppSettings.set("StatusColors3", StatusColor);
                        AppSettings.set("StatusStrings3", StatusStrings);

                        result = true;
                    }
                    catch (Exception e)
                    {
                        HelperClass.Log("SetStatus: " + e.Message + " - " + e.StackTrace);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Maps event text to a status number. Empty text gives 0 and is not cached. Otherwise
        /// non-breaking spaces become spaces and a cached answer is returned if present. Failing
        /// that, the first key whose list has a string contained in the text wins, ignoring case
        /// and outer spaces. Text matching nothing gives 1. Each new answer is cached, so any
        /// change to StatusStrings needs StatusInt cleared, as MakeStatusList does.
        /// </summary>
        public int GetStatus(string _status)
        {
            int sint = 1;
            try
            {
                if (string.IsNullOrEmpty(_status))
                    return 0;

                var status = _status.Replace("\xa0", " ");

                if (StatusInt != null && StatusInt.Any() && StatusInt.ContainsKey(status))
                {
                    return StatusInt[status];
                }
                try
                {
                    // Keys are tried in the dictionary's enumeration order, and the first hit ends
                    // both loops. A text holding strings from two lists therefore gets whichever
                    // key comes first.
                    foreach (int key in StatusStrings.Keys)
                    {
                        bool breakout = false;
                        foreach (string str in StatusStrings[key])
                        {
                            // Both sides are trimmed, so list strings with outer spaces match like
                            // trimmed ones. A string that trims to empty is contained in every
                            // text.
                            if (status.Trim().Contains(str.Trim(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                sint = key;
                                breakout = true;
                                break;
                            }
                        }
                        if (breakout)
                        {
                            break;
                        }
                    }
                }
                catch
                {
                }
                // The cache key is the text after the space replacement but before trimming, so
                // texts differing only in outer spaces get separate entries.
                if (!StatusInt.ContainsKey(status))
                {
                    StatusInt.Add(status, sint);
                }
            }
            catch
            {
            }
            return sint;
        }
        /// <summary>
        /// Indexing a missing status throws KeyNotFoundException, which is caught so that inbox is
        /// returned instead.
        /// </summary>
        public string GetStatusIcon(int status)
        {
            try
            {
                return StatusIcon[status];
            }
            catch
            {
            }
            return "inbox";
        }

        /// <summary>
        /// Returns the version of the first local plugin with the Id, or 1 when none exists. A
        /// remote plugin with no local counterpart is therefore compared against 1 in
        /// MakeRemotePlugins.
        /// </summary>
        public int GetVersion(int Id)
        {
            try
            {
                var select = AllLocalPlugins.Where(x => x.Id == Id).ToList();
                if (select != null && select.Any())
                {
                    return select[0].VERSION;
                }
            }
            catch
            {
            }
            return 1;
        }

        /// <summary>
        /// Same pattern as GetStatusIcon, with a fixed grey ARGB color when the status has no
        /// entry.
        /// </summary>
        public string GetStatusColor(int status)
        {
            try
            {
                return StatusColor[status];
            }
            catch
            {
            }
            return "#FF888888";
        }

        /// <summary>
        /// Downloads and filters the remote plugin list, assigns it through RemotePlugins so
        /// FormatPlugins rebuilds the menu, and saves it with the load time. On an empty reply it
        /// falls back to the stored list, but only when nothing is held in memory.
        /// </summary>
        private async Task MakeRemotePlugins()
        {
            HelperClass.Log("Updating Remote Plugins");
            var res = await GetRemoteData();

            var Rplugins = new List<TransportadoraObjV3>();

            if (!string.IsNullOrEmpty(res))
            {
                try
                {
                    Rplugins = HelperClass.JsonDecode(res, new List<TransportadoraObjV3>());
                    if (Rplugins.Any())
                    {
                        // The in-memory list is emptied before filtering. If no plugin survives,
                        // it stays empty here while the stored copy is kept.
                        _remotePlugins.Clear();
                        foreach (var plugin in Rplugins)
                        {
                            int pluginlocalversion = GetVersion(plugin.Id);
                            if (plugin.Enabled || plugin.Force)
                            {
                                // A plugin is kept when its version is above the local one or when
                                // it is allowed for the tier. Example: remote VERSION 3 against
                                // local 2 passes at once. VERSION 1 against local 1, premium-only,
                                // on a trial fails both tests and is logged.
                                if (plugin.VERSION > pluginlocalversion || (!plugin.PREMIUMONLY || (plugin.PREMIUMONLY && !AppHelper.IsTrial)))
                                {
                                    // The AUTODETECT Id is left out of the list, yet it still
                                    // counts as handled and is not logged as ignored.
                                    if (plugin.Id != Constants.AUTODETECT)
                                    {
                                        _remotePlugins.Add(plugin);
                                    }
                                    continue;
                                }
                            }
                            // Reached for plugins that are disabled and not forced, or that fail
                            // the version and tier test.
                            HelperClass.Log("MakeRemotePlugins Ignore: " + plugin.Nome + " -> " + plugin.MINVER + " -> " + plugin.Enabled);
                        }
                    }
                }
                catch
                {
                }
                // When nothing decodes or survives the filter, the old settings copy is left
                // untouched.
                if (Rplugins != null && Rplugins.Any() && _remotePlugins.Any())
                {
                    RemotePlugins = _remotePlugins;
                    AppSettings.set("RemotePlugins", _remotePlugins);
                    AppSettings.set("LastLoadedGet", DateTime.Now);
                }
            }
            else
            {
                try
                {
                    // The getter already tries the stored copy when the field is empty, so this
                    // reload matters only when that copy was empty too. Reassigning still rebuilds
                    // the menu.
                    if (!RemotePlugins.Any())
                    {
                        _remotePlugins = AppSettings.get("RemotePlugins", _remotePlugins);
                        HelperClass.Log("Load Remote Plugins failed. Loaded lastest local copy: " + _remotePlugins.Count);
                        RemotePlugins = _remotePlugins;
                    }
                }
                catch
                {
                }
            }

            HelperClass.Log("Remote Plugins Updated");
        }

        /// <summary>
        /// Builds a GETPLUGINS request carrying the tier, the PushUserID and fixed version and OS
        /// numbers. The loop makes at most two attempts; the second runs only when the first gave
        /// null or fewer than 500 characters. A short second reply is still returned and decoded by
        /// the caller.
        /// </summary>
        private async Task<string> GetRemoteData()
        {
            var pushId = AppSettings.get("PushUserID", "");
            int os = 2;
            var req = new MasterRequest()
            {
                operation = RequestOperation.GETPLUGINS,
                PREMIUM = !AppHelper.IsTrial,
                upid = pushId,
                version = 16,
                OS = os
            };
            string result = null;
            for (int i = 0; i < 2; i++)
            {
                if (result == null || result.Length < 500)
                {
                    result = await new DownloadString().ClientDownloadWeb(HelperClass.JsonEncode(req), "couries", 9000, null);
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilds AddMenu and the Icons and Nomes lookups from AllLocalPlugins and RemotePlugins
        /// in four steps. These are local entries present on the remote list, a merge pass over
        /// remote plugins, an optional fixed entry, then dedup, sort and save. The whole body sits
        /// in a try that swallows errors, so a failure before ReplaceRange leaves the previous menu
        /// in place.
        /// </summary>
        internal void FormatPlugins()
        {
            try
            {
                var tempAdd = new List<SearchReply>();

                if (AllLocalPlugins.Count == 0)
                {
                    // Reflection discovery runs lazily here, which is how the RemotePlugins setter
                    // ends up loading local plugins.
                    LoadLocalPlugins();
                }

                HelperClass.Log("FormatPlugins All Local Count: " + AllLocalPlugins.Count);
                HelperClass.Log("FormatPlugins Remote Count: " + RemotePlugins.Count);

                foreach (var item in AllLocalPlugins)
                {
                    if (item.Enabled)
                    {
                        if (!item.PREMIUMONLY || (item.PREMIUMONLY && !AppHelper.IsTrial))
                        {
                            // A local plugin is listed only when the remote list has its Id, with
                            // Id 3 admitted regardless; others are logged and left out. When the
                            // remote list has no entry for the Id, Success defaults to 1000 and
                            // UpdateLocalOnly to false.
                            if (RemotePlugins.Where(w => w.Id == item.Id).Any() || item.Id == 3)
                            {
                                var rpl = RemotePlugins != null && RemotePlugins.Any() ? RemotePlugins.Where(r => r.Id == item.Id) : null;
                                tempAdd.Add(new SearchReply()
                                {
                                    Id = item.Id,
                                    Nome = item.Name,
                                    Icon = item.Icon,
                                    PremiumOnly = item.PREMIUMONLY,
                                    IsLocal = true,
                                    Enabled = item.Enabled,
                                    version = item.VERSION,
                                    UpdateLocalOnly = rpl != null && rpl.Any() ? rpl.ToList()[0].UpdateLocalOnly : false,
                                    Success = rpl != null && rpl.Any() ? rpl.ToList()[0].SUCCESS : 1000
                                });
                            }
                            else
                            {
                                HelperClass.Log("Local Plugin not found on Remote. Disabled: " + item.Name);
                            }
                        }
                    }
                }

                // The local SSW plugin counts only if its name contains SSW, ignoring case. It is
                // used below to pair a renamed remote SSW entry with the local icon.
                var sswOldPlugin = AllLocalPlugins.Where(r => r.Id == Constants.SSW && r.Name.Contains("SSW", StringComparison.InvariantCultureIgnoreCase));
                ILPlugin sswOldPlug = sswOldPlugin.Any() ? sswOldPlugin.ToList()[0] : null;

                foreach (var item in RemotePlugins)
                {
                    if (AllLocalPlugins == null)
                    {
                        AllLocalPlugins = new List<ILPlugin>();
                    }

                    var localList = tempAdd.Where(x => x.Id == item.Id).ToList();

                    if (localList != null && localList.Any())     // is local
                    {
                        if (item.Id == Constants.SSW)
                        {
                            // This special case applies when the remote name differs from the
                            // local one and lacks SSW. It adds a second entry and continues, so
                            // the normal merge below is skipped. If the remote version is newer,
                            // the name gets a trailing asterisk and IsLocal becomes false.
                            if ((sswOldPlug != null ? item.Nome != sswOldPlug.Name : true) && !item.Nome.Contains("SSW"))
                            {
                                try
                                {
                                    if (item.Enabled)
                                    {
                                        if (!item.PREMIUMONLY || (item.PREMIUMONLY && !AppHelper.IsTrial))
                                        {
                                            if (sswOldPlug != null)
                                            {
                                                tempAdd.Add(new SearchReply()
                                                {
                                                    Id = sswOldPlug.Id,
                                                    Nome = item.VERSION > sswOldPlug.VERSION ? item.Nome + "*" : item.Nome,
                                                    Icon = sswOldPlug.Icon,
                                                    PremiumOnly = sswOldPlug.PREMIUMONLY,
                                                    IsLocal = sswOldPlug.VERSION >= item.VERSION,
                                                    Enabled = item.Enabled,
                                                    version = item.VERSION,
                                                    Success = item.SUCCESS,
                                                    UpdateLocalOnly = item.UpdateLocalOnly
                                                });
                                            }
                                            else
                                            {
                                                // Without a matching local SSW plugin the remote
                                                // entry is added as non-local, with an asterisk on
                                                // the name.
                                                tempAdd.Add(new SearchReply()
                                                {
                                                    Id = item.Id,
                                                    Nome = item.Nome + "*",
                                                    Icon = item.Icon,
                                                    PremiumOnly = item.PREMIUMONLY,
                                                    IsLocal = false,
                                                    Enabled = item.Enabled,
                                                    version = item.VERSION,
                                                    Success = item.SUCCESS,
                                                    UpdateLocalOnly = item.UpdateLocalOnly
                                                });
                                            }
                                        }
                                    }
                                    continue;
                                }
                                catch (Exception e)
                                {
                                    HelperClass.Log("FormatPlugins SSW Exception: " + e.Message);
                                    continue;
                                }
                            }
                        }
                        // Merge for a carrier held locally: the remote tier and success rate
                        // overwrite the local entry. The entry stays local and enabled only when
                        // the remote version is positive and not above the local one. Example:
                        // local 2 and remote 2 keep the local name and enable it. Local 2 and
                        // remote 3 make it non-local and disabled, and the branch below then
                        // replaces it with a remote entry.
                        localList[0].PremiumOnly = item.PREMIUMONLY;
                        localList[0].Success = item.SUCCESS;
                        localList[0].Enabled = item.Enabled && item.VERSION > 0 && item.VERSION <= localList[0].version;
                        localList[0].IsLocal = item.VERSION <= localList[0].version;
                        localList[0].Nome = localList[0].IsLocal ? localList[0].Nome : item.Nome;
                        // Disabled remotely: the entry stays disabled and is dropped by the
                        // Enabled filter at the end.
                        if (!localList[0].Enabled && !item.Enabled)
                        {
                            HelperClass.Log("Plugin Updated (Disabled): " + localList[0].Nome + " -> " + localList[0].Enabled + " -> " + localList[0].IsLocal);
                        }
                        else if (!localList[0].Enabled && item.Enabled && item.Enabled && (!item.PREMIUMONLY || (item.PREMIUMONLY && !AppHelper.IsTrial)))
                        {
                            tempAdd.Remove(localList[0]);
                            tempAdd.Add(new SearchReply()
                            {
                                Id = item.Id,
                                Nome = item.Nome,
                                Icon = item.Icon,
                                PremiumOnly = item.PREMIUMONLY,
                                IsLocal = false,
                                Enabled = item.Enabled,
                                version = item.VERSION,
                                Success = item.SUCCESS,
                                UpdateLocalOnly = item.UpdateLocalOnly
                            });
                        }
                    }
                    else if (item.Enabled)
                    {
                        // A carrier without a local plugin is added only when it is enabled and
                        // allowed for the tier.
                        if (!item.PREMIUMONLY || (item.PREMIUMONLY && !AppHelper.IsTrial))
                        {
                            tempAdd.Add(new SearchReply()
                            {
                                Id = item.Id,
                                Nome = item.Nome,
                                Icon = item.Icon,
                                PremiumOnly = item.PREMIUMONLY,
                                IsLocal = false,
                                Enabled = item.Enabled,
                                version = item.VERSION,
                                Success = item.SUCCESS,
                                UpdateLocalOnly = item.UpdateLocalOnly
                            });
                        }
                    }
                }
                // Success value for the fixed entry below: the SUCCESS of the remote plugin with
                // Id 0 divided by 12 in integer division, so 36000 gives 3000. Without an Id 0
                // plugin, indexing the empty list throws and the catch keeps 12000.
                uint defsuccess = 12000;
                try
                {
                    defsuccess = RemotePlugins.Where(i => i.Id == 0).ToList()[0].SUCCESS / 12;
                }
                catch
                {
                }

                // A fixed local entry for a special carrier Id is added only when this HelperClass
                // flag is set. GetName returns the same name for that Id.
                if (HelperClass.OneDriveAvailable)
                {
                    tempAdd.Add(new SearchReply()
                    {
                        Id = Constants.MERCADOENVIOS,
                        Nome = "Mercado Envios (Mercado Livre)",
                        Icon = "",
                        Success = defsuccess,
                        Enabled = true,
                        IsLocal = true,
                        PremiumOnly = false,
                        version = 1,
                        UpdateLocalOnly = false
                    });
                }

                // Distinct with TransportadoraCompare keeps the first occurrence of each
                // duplicate, so earlier additions win over later ones. Entries are then sorted by
                // Success descending and by name, and disabled ones are dropped.
                AddMenu.ReplaceRange(tempAdd.Distinct(new TransportadoraCompare()).OrderByDescending(s => s.Success).ThenBy(p => p.Nome).Where(e => e.Enabled).ToList());

                // Saved so that LoadFromLocal can restore the menu before any refresh.
                AppSettings.set("AddMenu", AddMenu);

                Icons.Clear();
                Nomes.Clear();


                // TryAdd keeps the first value per Id, so local icons and names take precedence
                // over remote ones.
                foreach (var item in AllLocalPlugins)
                {
                    Icons.TryAdd(item.Id, item.Icon);
                    Nomes.TryAdd(item.Id, item.Name);
                }
                // On a trial, premium-only remote plugins add no icon or name, so GetIcon falls
                // back for them.
                foreach (var item in RemotePlugins)
                {
                    if (!item.PREMIUMONLY || (item.PREMIUMONLY && !AppHelper.IsTrial))
                    {
                        Icons.TryAdd(item.Id, item.Icon);
                        Nomes.TryAdd(item.Id, item.Nome);
                    }
                }

                HelperClass.Log("FormatPlugins Finished");

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the live collection, so later FormatPlugins calls change what callers hold.
        /// </summary>
        public ObservableCollection<SearchReply> GetAddMenu()
        {
            return AddMenu;
        }

        /// <summary>
        /// Looks up the icon built by FormatPlugins. An unknown Id or an empty map gives a fixed
        /// fallback string.
        /// </summary>
        public string GetIcon(int Id)
        {
            try
            {
                if (Icons != null && Icons.Any() && Icons.ContainsKey(Id))
                {
                    return Icons[Id];
                }
            }
            catch
            {
            }
            return "\xF061";
        }

        /// <summary>
        /// Remote plugins take precedence: the first remote match answers even if a local plugin
        /// has the same Id. Returns false when neither list has the Id.
        /// </summary>
        public bool GetCanTranslate(int Id)
        {
            try
            {
                foreach (var item in _remotePlugins)
                {
                    if (item.Id == Id)
                    {
                        return item.CanTranslate;
                    }
                }
                foreach (var item in AllLocalPlugins)
                {
                    if (item.Id == Id)
                    {
                        return item.CanTranslate;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the flag from the merged menu, where it was copied from the remote entry. Ids
        /// absent from the menu, including those dropped as disabled, give false.
        /// </summary>
        public bool UpdateLocalOnly(int Id)
        {
            try
            {
                foreach (var item in AddMenu)
                {
                    if (item.Id == Id)
                    {
                        return item.UpdateLocalOnly;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Returns the menu name for enabled entries only; after a merge it may be the remote name
        /// or carry an asterisk. One special Id falls back to a fixed name, and any other miss
        /// gives an empty string.
        /// </summary>
        public string GetName(int Id)
        {
            try
            {
                var res = AddMenu.Where(n => n.Id == Id && n.Enabled);
                if (res != null && res.Any())
                {
                    return res.ToList()[0].Nome;
                }
            }
            catch
            {
            }
            if (Id == Constants.MERCADOENVIOS)
            {
                return "Mercado Envios (Mercado Livre)";
            }
            return "";
        }

        /// <summary>
        /// Saves the learned text-to-status cache when the object is collected, so classifications
        /// persist even without a call to Destroy.
        /// </summary>
        ~PluginList()
        {
            try
            {
                if (StatusInt != null && StatusInt.Any())
                {
                    AppSettings.set("StatusInt", StatusInt);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves the status cache and drops both plugin lists. AddMenu and the status maps are left
        /// as they are, so menu and status lookups keep answering, while local plugin lookups find
        /// nothing. The next RemotePlugins read reloads the stored remote list.
        /// </summary>
        public void Destroy()
        {
            try
            {

                if (StatusInt != null && StatusInt.Any())
                {
                    AppSettings.set("StatusInt", StatusInt);
                }

                _remotePlugins = new List<TransportadoraObjV3>();

                AllLocalPlugins = new List<ILPlugin>();
            }
            catch
            {
            }
        }
    }
}
