/*
 * Searches for a package from the text in codView. It first decides whether the entry passes the
 * CPF or CNPJ checks, is a code with letters, or is made only of digits, then asks the "search"
 * endpoint through DownloadString.ClientDownloadWeb which carrier types may match, and turns each
 * reply into a TrackerViewObject. Candidates are checked through the shared CheckEncomendas field
 * ce, with AtualizaTodas or Atualiza, and their updatestatus values decide which entries reach
 * lista, the collection shown by listViewEncomendas. A null sender marks an unattended call: it
 * skips the loading label and the no-result dialogs, may switch to page 2, and clears
 * _addPage.codView when nothing is left. Each result branch calls Hide to remove the overlay
 * started by Show.
 */
using RennoTo.Helpers;
using RennoTo.Models;
using RennoTo.Services;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
    
namespace RennoTo.Views
{
    public partial class AutoPage : BasePage
    {
        /// <summary>
        /// Hides the base Search with new. Because it is an async void handler, no caller sees a
        /// failure, so the outer try turns any exception into a log entry and a dialog. A non-null
        /// sender means an interactive call, which shows the loading label and the no-result
        /// dialogs. A null sender, marked nova below, may switch pages and clears _addPage.codView
        /// instead of showing dialogs.
        /// </summary>
        new public async void Search(object sender, EventArgs e)
        {
            try
            {
                // Collects every candidate built by the search branches. The result section reads
                // only this list, so a branch that adds nothing ends in the no-result path.
                ObservableRangeCollection<TrackerViewObject> operacoes = new ObservableRangeCollection<TrackerViewObject>();
                // ce is created once with App.PL and then kept in the page field, so later
                // searches reuse it.
                if (ce == null)
                    ce = new CheckEncomendas(App.PL);

                await HelperClass.MakeNetworkHandler();
                // A null Text becomes an empty string, so the Trim below cannot throw.
                var texto = string.IsNullOrEmpty(codView.Text) ? "" : codView.Text;
                
                // Verifica Enviar Código de Rastreio para Analise
                string codigoView = texto.Trim();
                // Counts carrier types confirmed with updatestatus 1 in the code branch. The
                // fallback over the bypass types runs only while this count is still zero.
                int searchByTypeCounter = 0;

                if (string.IsNullOrEmpty(codigoView) || (!codigoView.ToLower().StartsWith("http") && (codigoView.Any(char.IsDigit) && codigoView.Contains(" "))))
                {
                    await AppHelper.ShowDialog(this, "Erro", "Entre com o código de rastreio para prosseguir.", "Ok");
                    return;
                }

                // Clearing lista first keeps rows from a previous search out of this one.
                if (lista != null && lista.Any())
                    lista.Clear();

                // Dots, dashes and slashes are stripped only to test the value as a CPF or CNPJ.
                // The stripped form replaces codigoView only when one of those checks accepts it.
                // For example, "123.456.789-09" becomes "12345678909" if IsCpf accepts it, while
                // "AB-123" stays as typed.
                string t2 = codigoView.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty);
                if (HelperClass.IsCnpj(t2) || HelperClass.IsCpf(t2))
                    codigoView = t2;

                // Only the digit-only branch sets this. When it is true and nothing was collected,
                // the final no-result dialog is skipped. It stays false when the reply is empty or
                // too short, so that case still shows the dialog.
                bool exibeDados = false;
                // An entry of one or two characters skips all network work, leaves operacoes empty
                // and falls to the no-result section.
                if(codigoView.Length > 2)
                {
                    try
                    {
                        // Solicita Autorização para enviar dados ao servidor (primeiro login)
                        if (AppSettings.get("RastreiosSearchV2", true))
                        {
                            // The RastreiosSearchV2 setting defaults to true, so this consent
                            // dialog appears on each search until the user agrees, and only
                            // agreement stores false. A refusal returns before any request is
                            // sent. No loading overlay has been shown yet at that point, so no
                            // Hide call is needed.
                            var concordou = await AppHelper.ShowDialog(this, "Informações", "O App Rastreador de Encomendas poderá enviar o código de rastreio para pesquisa em nosso servidor (https://tracking-api.example). Isso é necessário para ajudar a identificar a transportadora com base no padrão do código de rastreio informado, e não será salvo em nosso servidor. O código é transmitido de forma segura e rápida apenas para a pesquisa. \n\nA pesquisa automática apenas funcionará se o código de rastreio puder ser analisado em nosso servidor.", "Concordo", "Não concordo");
                            if (!concordou)
                            {
                                await AppHelper.ShowDialog(this, "Não autorizado", "A pesquisa automática não pôde ser executada, pois o usuário não concordou com o envio do código de rastreio para análise em nosso servidor.", "OK");
                                return;
                            }
                            AppSettings.set("RastreiosSearchV2", false);
                        }

                        // Inicializa Pesquisa de Códigos de Rastreio (Get Autocomplete)
                        if (sender != null)
                            await this.Show((HelperClass.IsCnpj(codigoView) ? "Pesquisando\nCNPJ":
                                            HelperClass.IsCpf(codigoView) ? "Pesquisando\nCPF" : "Pesquisando\ncódigo"));

                        //*************************************************
                        // Código de Pesquisa por CPF/CNPJ
                        //*************************************************
                        if (HelperClass.IsCnpj(codigoView) || HelperClass.IsCpf(codigoView))
                        {
                            // This request for the CPF/CNPJ branch uses the same operation and
                            // version as the code branches. Premium is set when the app is not in
                            // trial mode. The third argument of ClientDownloadWeb is 18000 here,
                            // against 8000 and 15000 in the code branches.
                            var searchOperationR = new SearchRequest()
                            {
                                operation = 1,
                                version = 16,
                                search = codigoView,
                                Premium = !AppHelper.IsTrial
                            };
                            string buscaR = await new DownloadString().ClientDownloadWeb(HelperClass.JsonEncode(searchOperationR), "search", 18000);

                            HelperClass.SendEvent("PESQUISAR", "CPF_CNPJ", codigoView);
                            ObservableRangeCollection<TrackerViewObject> operacoesR = new ObservableRangeCollection<TrackerViewObject>();

                            // A reply of ten characters or fewer counts as no result, so
                            // operacoesR stays empty. AtualizaTodas is still called with that
                            // empty list below.
                            if (!string.IsNullOrEmpty(buscaR) && buscaR.Length > 10)
                            {
                                var respR = HelperClass.JsonDecode(buscaR, new System.Collections.Generic.List<SearchReply>());
                                if (respR != null && respR.Any())
                                {
                                    foreach (var tracker in respR)
                                    {
                                        // Each reply becomes a placeholder that carries the
                                        // searched document as codigo and a single "Toque aqui
                                        // para Verificar" status stamped with the current time.
                                        // The real status comes from AtualizaTodas.
                                        TrackerViewObject n1Track = new TrackerViewObject()
                                        {
                                            codigo = codigoView,
                                            nome = tracker.Nome,
                                            type = tracker.Id,
                                            situacao = "Pesquisando...",
                                        };
                                        n1Track.objetos = new System.Collections.Generic.List<StatusObject> {
                                            new StatusObject("Toque aqui para Verificar", DateTime.Now.ToString("dd/MM/yyyy HH:mm"),"","",0.00,0.00)
                                        };

                                        operacoesR.Add(n1Track);
                                    }
                                }
                            }

                            // Unlike the code branch, this path uses the list that AtualizaTodas
                            // returns and logs its count. Only entries with updatestatus 1 and
                            // idaysago below 86400 are kept, and an empty nome falls back to
                            // type_name. Every other entry is only written to the log.
                            var r = await ce.AtualizaTodas(operacoesR);
                            HelperClass.SendEvent("PESQUISAR", "CPF_CNPJ", codigoView + " -> " + r.Count);
                            foreach (var track in r)
                            {
                                if (track.updatestatus == 1 && track.idaysago < 86400)
                                {
                                    track.nome = string.IsNullOrEmpty(track.nome) ? track.type_name : track.nome;
                                    operacoes.Add(track);
                                }
                                else
                                {
                                    HelperClass.Log("CPF/CNPJ Antiga: " + track.type_name + " -> " + track.codigo + " -> " + track.situacao + " -> " + track.status);
                                }
                            }
                        }
                        else
                        {
                            // Código de Pesquisa por Codigo de Rastreio
                            string buscaD = null;

                            // In this code branch, a value with both letters and digits, or made
                            // only of ASCII letters, is sent for carrier detection. A digit-only
                            // value goes to the later branch. Anything else, such as "AB CD" or a
                            // link without digits, matches neither and ends with no result.
                            if ((codigoView.Any(char.IsDigit) && codigoView.Any(char.IsLetter)) || Regex.IsMatch(codigoView, @"^[a-zA-Z]+$"))
                            {
                                var searchOperation = new SearchRequest()
                                {
                                    operation = 1,
                                    version = 16,
                                    search = codigoView,
                                    Premium = !AppHelper.IsTrial
                                };

                                buscaD = await new DownloadString().ClientDownloadWeb(HelperClass.JsonEncode(searchOperation), "search", 8000);
                                HelperClass.SendEvent("PESQUISAR", "CODIGO", codigoView);

                                // This branch ignores replies of twenty characters or fewer, a
                                // stricter limit than the ten used by the other two requests.
                                if (!string.IsNullOrEmpty(buscaD) && buscaD.Length > 20)
                                {
                                    //Deserializa o JSON e extrai classe do JSON
                                    var respD = HelperClass.JsonDecode(buscaD, new System.Collections.Generic.List<SearchReply>());

                                    if (respD != null && respD.Any()) //Verifica se a lista possui algum registro
                                    {
                                        bool bypassCorreiosPesquisa = false;
                                        // Holds the candidates for the bulk check. The replies
                                        // that feed it are walked by Id and, within one Id, by
                                        // Success descending, so the most successful reply of a
                                        // type comes first and wins the per-type check when
                                        // results are copied into operacoes.
                                        ObservableRangeCollection<TrackerViewObject> novosQueSaoValidos = new ObservableRangeCollection<TrackerViewObject>();

                                        // Verifica se vai exibir os dados
                                        foreach (var tracker in respD.OrderBy(x => x.Id).ThenByDescending(x => x.Success))
                                        {
                                            // Any reply whose Nome contains the searched code,
                                            // ignoring case, is skipped as a carrier candidate.
                                            if (tracker.Nome.Contains(codigoView, StringComparison.OrdinalIgnoreCase))
                                                continue;

                                            // Replies of the seven types INTERNACIONAL, PX4,
                                            // CAINIAO, DHL, UPS, USPS and FEDEX are left out of
                                            // the bulk check and only raise the flag. These types
                                            // are tried one at a time by the fallback further
                                            // down.
                                            if (tracker.Id == Constants.INTERNACIONAL || tracker.Id == Constants.PX4 || tracker.Id == Constants.CAINIAO || tracker.Id == Constants.DHL || tracker.Id == Constants.UPS || tracker.Id == Constants.USPS || tracker.Id == Constants.FEDEX)
                                            {
                                                bypassCorreiosPesquisa = true;
                                                continue;
                                            }

                                            // Unlike the CPF/CNPJ placeholders, these entries
                                            // carry Tracker, cookie and type_name from the reply.
                                            // The status check can reuse them, and nome is reset
                                            // to type_name afterwards.
                                            TrackerViewObject n1Track = new TrackerViewObject()
                                            {
                                                codigo = codigoView,
                                                nome = tracker.Nome,
                                                type = tracker.Id,
                                                situacao = "Aguardando cadastro no sistema",
                                                Tracker = tracker.Tracker,
                                                cookie = tracker.Cookie,
                                                type_name = tracker.Nome
                                            };
                                            n1Track.objetos = new System.Collections.Generic.List<StatusObject> {
                                                new StatusObject("Toque aqui para Verificar", DateTime.Now.ToString("dd/MM/yyyy HH:mm"),"","",0.00,0.00)
                                            };
                                            if (!operacoes.Where(cd => cd.type == n1Track.type && cd.updatestatus != 2).Any())
                                                novosQueSaoValidos.Add(n1Track);
                                        }

                                        if (novosQueSaoValidos.Any())
                                        {
                                            // AtualizaTodas sets updatestatus on the same objects
                                            // in novosQueSaoValidos, and the loop below reads that
                                            // status. The returned list is not used.
                                            await ce.AtualizaTodas(novosQueSaoValidos);
                                            // Pesquisa complementar pois a pesquisa contém mais de uma transportadora possível
                                            foreach (var n1Track in novosQueSaoValidos)
                                            {
                                                // Entries with updatestatus 1 or 2 are added once
                                                // per type, so a later reply with the same Id is
                                                // dropped.
                                                n1Track.nome = n1Track.type_name;
                                                if (n1Track.updatestatus == 1 || n1Track.updatestatus == 2)
                                                {
                                                    var exists = operacoes.Where(ee => ee.type == n1Track.type);
                                                    if (exists == null || !exists.Any())
                                                        operacoes.Add(n1Track);
                                                    // Only a status 1 entry with at least one status
                                                    // object counts as a hit. Status 2 entries are
                                                    // listed but still leave room for the fallback
                                                    // below.
                                                    if (n1Track.updatestatus == 1 && n1Track.objetos.Any())
                                                        searchByTypeCounter++;
                                                }
                                            }
                                        }

                                        // Se resultado via Codigo de Rastreio não possuir nenhuma encomenda validada para o Brasil
                                        if (bypassCorreiosPesquisa && searchByTypeCounter == 0)
                                        {
                                            //Primeiro localiza pelos universais, CLM, PJA, Loggi
                                            var respOrder = respD.OrderBy(x => x.Id).ThenByDescending(x => x.Success)
                                                .Where(cd => cd.Id == Constants.INTERNACIONAL || cd.Id == Constants.CAINIAO || cd.Id == Constants.DHL || cd.Id == Constants.FEDEX || cd.Id == Constants.UPS || cd.Id == Constants.USPS || cd.Id == Constants.PX4).OrderByDescending(p => p.Success);

                                            // This fallback over the seven bypass types runs only
                                            // when a reply named one of them and no hit was
                                            // counted. The last OrderByDescending on Success is
                                            // stable, so ties keep the earlier Id order.
                                            // intentLocal counts the individual checks made.
                                            var intentLocal = 0;
                                            foreach (var tracker in respOrder)
                                            {
                                                TrackerViewObject n1Track = new TrackerViewObject()
                                                {
                                                    codigo = codigoView,
                                                    nome = tracker.Nome,
                                                    type = tracker.Id,
                                                    situacao = "Toque aqui para Verificar",
                                                    Tracker = tracker.Tracker,
                                                    cookie = tracker.Cookie
                                                };
                                                n1Track.objetos = new System.Collections.Generic.List<StatusObject> {
                                                    new StatusObject("Toque aqui para Verificar", DateTime.Now.ToString("dd/MM/yyyy HH:mm"),"","",0.00,0.00)
                                                };
                                                // This skips a type already in operacoes and any
                                                // reply marked NOTFOUND. Once six checks have run,
                                                // every remaining reply is skipped, because
                                                // intentLocal is tested before it is increased and
                                                // only values 0 to 5 pass. For example, after the
                                                // sixth Atualiza call intentLocal is 6, and the loop
                                                // only walks through the remaining replies.
                                                if (operacoes.Where(cd => cd.type == n1Track.type).Any() || intentLocal > 5 || n1Track.Tracker == "NOTFOUND")
                                                    continue;

                                                // Here the loading label depends on e, while the
                                                // other loading calls in this method depend on
                                                // sender.
                                                if (e != null)
                                                    await this.Show("Pesquisando em\n" + n1Track.type_name);

                                                // CAINIAO entries are not queried. They get
                                                // updatestatus 2 directly, so they pass the status
                                                // test below and are listed without a lookup.
                                                if (n1Track.type != Constants.CAINIAO)
                                                {
                                                    await ce.Atualiza(n1Track);
                                                } else
                                                {
                                                    n1Track.updatestatus = 2; // Forçar a reentrada para mensagem "ENTRAR EM CONTATO"
                                                }

                                                intentLocal += 1;
                                                // The first checked type that reaches status 1 or 2
                                                // and is not already present is added and counted,
                                                // and the loop stops there. This fallback therefore
                                                // adds at most one entry.
                                                if (n1Track.updatestatus == 1 || n1Track.updatestatus == 2)
                                                {
                                                    // Duplicates here are matched by type, as every
                                                    // entry has the same codigo.
                                                    var exists = operacoes.Where(cd => cd.type == n1Track.type);
                                                    if (exists == null || !exists.Any())
                                                    {
                                                        searchByTypeCounter++;
                                                        operacoes.Add(n1Track);
                                                        break;
                                                    }
                                                }

                                                if (searchByTypeCounter > 0)
                                                    break;
                                            }
                                        }

                                        novosQueSaoValidos = null;
                                    }
                                }
                            }
                            else if (codigoView.Any(char.IsDigit) && !codigoView.Any(char.IsLetter))
                            {
                                // In the digit-only branch the event is sent before the request.
                                // Every reply with a non-empty Nome is listed with updatestatus 0,
                                // ordered by Success descending, and no per-carrier check runs
                                // inside this branch.
                                HelperClass.SendEvent("PESQUISAR", "CODIGO", codigoView);
                                var searchOperation = new SearchRequest()
                                {
                                    operation = 1,
                                    version = 16,
                                    search = codigoView,
                                    Premium = !AppHelper.IsTrial
                                };

                                buscaD = await new DownloadString().ClientDownloadWeb(HelperClass.JsonEncode(searchOperation), "search", 15000);

                                if (!string.IsNullOrEmpty(buscaD) && buscaD.Length > 10)
                                {
                                    var respD = HelperClass.JsonDecode(buscaD, new System.Collections.Generic.List<SearchReply>());
                                    if (respD != null && respD.Any())
                                    {
                                        foreach (var tracker in respD.OrderByDescending(x => x.Success))
                                        {
                                            if(!string.IsNullOrEmpty(tracker.Nome))
                                            {
                                                var t = new TrackerViewObject()
                                                {
                                                    type = tracker.Id,
                                                    nome = tracker.Nome,
                                                    codigo = codigoView,
                                                    Tracker = tracker.Tracker,
                                                    cookie = tracker.Cookie,
                                                    type_name = tracker.Nome,
                                                    updatestatus = 0
                                                };
                                                t.objetos = new System.Collections.Generic.List<StatusObject> {
                                                    new StatusObject("Toque aqui para Verificar", DateTime.Now.ToString("dd/MM/yyyy HH:mm"),"","",0.00,0.00)
                                                };
                                                operacoes.Add(t);
                                            }
                                        }

                                        // searchByTypeCounter is still zero here, so a non-empty
                                        // reply sets exibeDados. An empty decoded list sets it
                                        // too, which suppresses the later no-result dialog.
                                        if (searchByTypeCounter == 0)
                                            exibeDados = true;
                                    }
                                    else
                                    {
                                        exibeDados = true;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Oculta Loading
                        await this.Hide();
                        // A failure inside the search only hides the overlay and is logged.
                        // Execution then continues to the result section with whatever operacoes
                        // already holds, so no error dialog comes from here.
                        HelperClass.Log("Search Transportadora Exception: " + ex.Message);
                    }
                }

                // Resultado da pesquisa da pesquisa por código ou CPF/CNPJ
                if (operacoes.Any())
                {
                    // Exibir somente as não atualizáveis
                    var paraAtualizar = new ObservableRangeCollection<TrackerViewObject>();
                    // Set when the recheck below confirms at least one entry. It makes the method
                    // return early, before the candidate selection further down.
                    bool encontradoEncomenda = false;

                    // For codes, the seven bypass types are left out of the recheck. They stay in
                    // operacoes and return to lista through the ReplaceRange after this block when
                    // no entry is confirmed.
                    if (!HelperClass.IsCnpj(codigoView) && !HelperClass.IsCpf(codigoView))
                    {        
                        // Exibe os dados na tela
                        var novosRelacionados = operacoes.Where(cd => cd.type != Constants.INTERNACIONAL && cd.type != Constants.FEDEX && cd.type != Constants.CAINIAO && cd.type != Constants.DHL && cd.type != Constants.PX4 && cd.type != Constants.UPS && cd.type != Constants.USPS).ToList();

                        if (novosRelacionados.Any())
                        {
                            paraAtualizar.ReplaceRange(novosRelacionados);
                            // Rechecks the entries that are not bypass types, including the
                            // updatestatus 0 entries from the digit-only branch. Only those that
                            // end with updatestatus 1 go to lista.
                            await ce.AtualizaTodas(paraAtualizar);

                            // Ajusta para a primeira opção
                            var enc = (from r in novosRelacionados
                                       where r.updatestatus == 1
                                       select r).ToList();
                            if (enc.Any())
                            {
                                encontradoEncomenda = true;
                                // lista takes only the confirmed entries, and the early return
                                // below keeps it that way.
                                lista.ReplaceRange(enc);

                                await this.Hide();

                                // With exactly one confirmed entry whose status is neither 7 nor
                                // 8, an unattended call moves to page 2 when it is not already
                                // there. The entry is then selected in the list. Both steps happen
                                // only when AppSettings.EncomendaExists reports its codigo as not
                                // saved.
                                if (enc.Count() == 1)
                                {
                                    if (enc.ToList()[0].status != 7 && enc.ToList()[0].status != 8)
                                    {
                                        if (sender == null /* nova */ && AppHelper.GetPage() != 2 && !AppSettings.EncomendaExists(enc.ToList()[0].codigo))
                                            AppHelper.ChangePage(2);

                                        if (!AppSettings.EncomendaExists(enc.ToList()[0].codigo))
                                            listViewEncomendas.SelectedItem = enc.ToList()[0];
                                    }
                                }
                            }
                        }
                        paraAtualizar = null;

                        if (encontradoEncomenda)
                            return;

                        // Reached only when no entry was confirmed. lista then shows every
                        // candidate, bypass types included, for the selection logic below.
                        lista.ReplaceRange(operacoes);
                    }
                    else
                    {
                        // Ajusta Exibe 
                        lista.ReplaceRange(operacoes.Where(w => w.objetos[0].odate > DateTime.Now.AddDays(-15) || (w.status != 7 && w.status != 8))
                            .OrderBy(p => p.IsDelivered).ThenBy(p => p.idaysago));
                    }

                    // Grid control
                    listViewEncomendas.ScrollTo(0, -1, ScrollToPosition.MakeVisible, true);

                    // verificados gathers entries with updatestatus 1 or 2, but only when
                    // HelperClass.IsNumber rejects the code. For a number it stays empty, and
                    // candidatos falls back to lista.
                    var verificados = new ObservableRangeCollection<TrackerViewObject>();
                    if( !HelperClass.IsNumber(codigoView) )
                    {
                        foreach (var operacao in operacoes)
                        {
                            if (operacao.updatestatus == 1 || operacao.updatestatus == 2)
                                verificados.Add(operacao);
                        }
                    }

                    // candidatos can be lista itself, so Clear and Add here change the displayed
                    // collection directly.
                    var candidatos = verificados.Any() ? verificados : lista;
                    // If exactly one CORREIOS or CAINIAO entry has updatestatus 1 and status
                    // objects, it becomes the only candidate. For example, when candidatos is
                    // lista and holds that entry plus two other types, the list on screen shrinks
                    // to that one entry.
                    var correiosOuCainiao = candidatos.Where(t => t.type == Constants.CORREIOS || t.type == Constants.CAINIAO).ToList();
                    if (correiosOuCainiao.Count == 1 && correiosOuCainiao[0].objetos != null && correiosOuCainiao[0].objetos.Any() && correiosOuCainiao[0].updatestatus == 1)
                    {
                        candidatos.Clear();
                        candidatos.Add(correiosOuCainiao[0]);
                    }

                    if (candidatos.Any())
                    {
                        var toLoad = new System.Collections.Generic.List<TrackerViewObject>();
                        // toLoad is filled only for codes. For a CPF or CNPJ it stays empty, so
                        // that search always takes the several-results branch below.
                        if (!HelperClass.IsCnpj(codigoView) && !HelperClass.IsCpf(codigoView))
                        {
                            // Status 1 entries are preferred. Status 2 entries are added only when
                            // a CORREIOS entry has status 2 and none has status 1. For example,
                            // {X:1, CORREIOS:2} loads both, while {CORREIOS:1, X:2} loads only
                            // CORREIOS. With no status 1 entry the status 2 entries are used, and
                            // if those are empty too, every candidate is used.
                            var encontrados = candidatos.Where(w => w.updatestatus == 1);
                            var naoEncontrados = candidatos.Where(w => w.updatestatus == 2);
                            if (encontrados.Any())
                            {
                                toLoad.AddRange(encontrados);
                                if (naoEncontrados.Any())
                                {
                                    var correiosNaoEncontrados = naoEncontrados.Where(c => c.type == Constants.CORREIOS);
                                    var correiosEncontrados = toLoad.Where(c => c.type == Constants.CORREIOS);
                                    if (correiosNaoEncontrados.Any() && !correiosEncontrados.Any())
                                    {
                                        toLoad.AddRange(naoEncontrados);
                                    }
                                }
                            }
                            else
                            {
                                // Se não tiver nos "updatestatus == 1" 
                                toLoad.AddRange(naoEncontrados);
                            }

                            if (!toLoad.Any())
                                toLoad.AddRange(candidatos);

                            // The chosen entries replace lista, sorted by idaysago in ascending
                            // order.
                            lista.ReplaceRange(toLoad.ToList().OrderBy(p => p.idaysago).ToList());
                        }

                        // Exactly one loaded entry counts as a direct hit. Zero or several go to
                        // the list branch, where the overlay is also hidden.
                        if (toLoad.Count == 1)
                        {
                            await this.Hide();

                            // The single entry is selected only when it has status objects,
                            // updatestatus 1, a status other than 7 and 8, an unsaved codigo and a
                            // type outside the seven bypass types. The page switch for unattended
                            // calls uses the same saved-code test.
                            if (toLoad[0].objetos.Any() && toLoad[0].updatestatus == 1 && toLoad[0].status != 7 && toLoad[0].status != 8)
                            {
                                if (sender == null /* nova */ && AppHelper.GetPage() != 2 && !AppSettings.EncomendaExists(toLoad[0].codigo))
                                    AppHelper.ChangePage(2);

                                if (!AppSettings.EncomendaExists(toLoad[0].codigo))
                                {
                                    var resultado = toLoad[0];
                                    if (resultado.type != Constants.INTERNACIONAL && resultado.type != Constants.FEDEX && resultado.type != Constants.CAINIAO && resultado.type != Constants.DHL && resultado.type != Constants.PX4 && resultado.type != Constants.UPS && resultado.type != Constants.USPS)
                                        listViewEncomendas.SelectedItem = resultado;
                                }
                            }
                        } else
                        {
                            // Primeria linha para invibilizar o espaço para as notícias da aba pesquisa
                            listViewEncomendas.HorizontalOptions = LayoutOptions.FillAndExpand;
                            await this.Hide();

                            /**************************************
                             *** Pesquisa de Encomendas Por CPF ***
                             **************************************/
                            if (sender == null)
                            {
                                // Remove as encomendas já cadastradas na lista
                                System.Collections.Generic.List<TrackerViewObject> resultadoLista = new System.Collections.Generic.List<TrackerViewObject>();
                                // Unattended calls drop every entry whose codigo
                                // EncomendaExists(codigo, true) reports as saved. Status 7 and 8
                                // entries are then dropped when any entries remain. An empty
                                // result clears lista.
                                foreach (var cdad in lista)
                                {
                                    if (!AppSettings.EncomendaExists(cdad.codigo, true))
                                        resultadoLista.Add(cdad);
                                }

                                if (resultadoLista.Any())
                                    lista.ReplaceRange(resultadoLista.Where(w => w.status != 7 && w.status != 8));
                                else
                                    lista.ReplaceRange(resultadoLista);

                                // The snackbar count is taken after filtering and appears only
                                // when page 2 is not the current page. An empty list clears the
                                // entry box on _addPage instead.
                                if (lista.Any() && AppHelper.GetPage() != 2)
                                    AppHelper.ShowSnackBar(this, lista.Count() + (lista.Count() == 1 ? " encomenda localizada via CPF/CNPJ" : " encomendas localizadas via CPF/CNPJ"), IconFont.InfoCircle);

                                if (!lista.Any())
                                    _addPage.codView.Text = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        // Oculta Loading
                        await this.Hide();

                        // Nenhuma encomenda válida foi encontrada para consulta/rastreio, exibir a mensagem
                        if (sender != null)
                        {
                            // Reached when operacoes had entries but both verificados and lista
                            // ended up empty. For example, the date and status filter for a CPF or
                            // CNPJ can leave lista with no rows. The message depends on whether
                            // the code passed the CPF/CNPJ checks, and the interstitial ad follows
                            // the dialog.
                            if (HelperClass.IsCnpj(codigoView) || HelperClass.IsCpf(codigoView))
                                await AppHelper.ShowDialog(this, "Sem resultados", "Não localizamos encomenda com o CPF/CNPJ do destinatário nas transportadoras compatíveis.", "Entendi");
                            else
                                await AppHelper.ShowDialog(this, "Sem resultados", "Não localizamos encomenda nas transportadoras suportadas com o código informado.\n\nSelecione a transportadora pelo ícone + no canto superior direito da tela.\n\nOBS: Encomendas postadas recentemente podem levar horas para serem lançadas no sistema, ou dias, no caso de encomendas Internacionais. Nestes casos, tente pesquisar novamente em outro momento.", "Entendi");

                            AppHelper.ShowInterAd();
                        }
                        else
                        {
                            // Unattended calls show nothing here and only clear the entry box on
                            // _addPage.
                            _addPage.codView.Text = string.Empty;
                        }
                    }
                }
                else
                {
                    // Se nao foi exibido na tela de encomendas, mostra mensagem de erro na pesquisa
                    // Oculta Loading
                    await this.Hide();

                    // When nothing was collected, the dialog appears only for interactive calls
                    // that did not set exibeDados. An empty decoded reply in the digit-only branch
                    // therefore ends silently.
                    if (!exibeDados && sender != null)
                    {
                        if (HelperClass.IsCnpj(codigoView) || HelperClass.IsCpf(codigoView))
                            await AppHelper.ShowDialog(this, "Sem resultados", "Não localizamos encomenda com o CPF/CNPJ do destinatário nas transportadoras compatíveis.", "Entendi");
                        else
                            await AppHelper.ShowDialog(this, "Sem resultados", "Não localizamos encomenda nas transportadoras suportadas com o código informado.\n\nSelecione a transportadora pelo ícone + no canto superior direito da tela.\n\nOBS: Encomendas postadas recentemente podem levar horas para serem lançadas no sistema, ou dias, no caso de encomendas Internacionais. Nestes casos, tente pesquisar novamente em outro momento.", "Entendi");

                        AppHelper.ShowInterAd();
                    }

                    if (sender == null)
                    {
                        // Unattended calls clear the entry box whatever exibeDados holds.
                        _addPage.codView.Text = string.Empty;
                    }
                }
                operacoes = null;
                codigoView = null;
            }
            catch (Exception ex)
            {
                // Any exception that escapes the search or the result handling lands here. It is
                // logged, the overlay is hidden, and a generic failure dialog and an ad follow. If
                // any of those calls throws, the inner catch only calls Hide again.
                try
                {
                    HelperClass.Log("AddPage Search Exception: " + ex.Message);

                    // Oculta Loading
                    await this.Hide();

                    await AppHelper.ShowDialog(this, "Falha", "Erro buscando informações.\n\nTente novamente mais tarde.");
                    AppHelper.ShowInterAd();
                }
                catch 
                {
                    await this.Hide();
                }
            }
        }
    }
}
