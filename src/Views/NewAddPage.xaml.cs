/*
 * Adds shipment tracking entries from a form that takes a code, a description, an info note and up
 * to two extra document fields. Handle_SearchClicked reads the fields and chooses between one
 * search and a batch of semicolon-separated codes. It then calls CheckEncsToAdd, which validates
 * the input, queries carriers through CheckEncomendas.Atualiza and does one of three things: adds
 * a single result, fills listViewEncomendas with candidates, or in batch mode saves directly.
 * Picking a candidate runs Handle_ItemSelected, which repeats the duplicate and finished-status
 * checks before the add dialog. Transportadora and Title can change mid-flow when a result reports
 * another carrier, and the Show/Hide overlay is shared by all handlers.
 */
using Newtonsoft.Json;
using RennoTo.Helpers;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;

namespace RennoTo.Views
{
    public partial class NewAddPage : BasePage
    {
        /// <summary>
        /// When Cookie or Tracker is non-null, Handle_SearchClicked uses it in place of the docView
        /// or docView3 text.
        /// </summary>
        private string Cookie, Tracker, cdwid, ckwid, trwid;

        /// <summary>
        /// Runs when a candidate row in listViewEncomendas is picked. It checks the description,
        /// refreshes the item, asks about duplicates and finished shipments, and then opens the add
        /// dialog.
        /// </summary>
        private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as TrackerViewObject;
            // The handler sets SelectedItem back to null itself, which fires this event again with
            // no item; this return ends that second call.
            if (item == null) return;
            try
            {
                // An empty description is filled with the item's name, but not when that name is
                // only the carrier name.
                if (string.IsNullOrEmpty(descView.Text) && !item.type_name.Equals(item.nome, StringComparison.OrdinalIgnoreCase)) descView.Text = item.nome;
                string desc = descView.Text;
                // A description equal to the carrier name counts as empty. With type_name
                // "Correios" and that text in the field, desc becomes "" and the length error
                // below is shown.
                if (item.type_name.Equals(desc, StringComparison.OrdinalIgnoreCase)) desc = string.Empty;
                if (string.IsNullOrEmpty(desc) || desc.Contains("\n") || desc.Length > 90 || desc.Length < 3)
                {
                    await AppHelper.ShowDialog(this, "Erro", "A descrição precisa ter entre 3 e 90 caracteres.", "Ok");
                    // Clearing the selection lets the user tap the same row again after fixing the
                    // description.
                    listViewEncomendas.SelectedItem = null;
                    return;
                }
                item.nome = desc;
                await Show("Adicionando");
                listViewEncomendas.SelectedItem = null;
                // If the item reports a carrier other than the page's current one, the page
                // switches to it. Otherwise the item is refreshed, unless it already holds an
                // empty status list.
                if (await AppHelper.CheckEncChangedType(item, Transportadora))
                {
                    Transportadora = item.type;
                    Title = "Adicionar " + App.PL.GetName(item.type);
                }
                else if (item.objetos == null || item.objetos.Any()) await new CheckEncomendas(App.PL).Atualiza(item, false);
                if (AppSettings.EncomendaExists(item.codigo))
                {
                    await Hide();
                    // A true result from this two-button dialog is treated as the user declining,
                    // and the page closes without adding.
                    if (await AppHelper.ShowDialog(this, "Informação", "Existe uma encomenda cadastrada com nome \"" + item.nome + "\" usando este mesmo código.\n\nDeseja continuar e substituir a encomenda existente com os novos dados?", "Cancelar", "Continuar"))
                    {
                        Handle_CloseClicked(sender, e);
                        return;
                    }
                }
                // The dialog text treats statuses 7 and 8 as a finished shipment, so the user must
                // confirm before it is added.
                if (item.status == 7 || item.status == 8)
                {
                    await Hide();
                    if (await AppHelper.ShowDialog(this, "Encomenda finalizada", "Foi localizado o rastreio na transportadora " + item.type_name + ", porém, ele encontra-se finalizado.\n\nGostaria de adicionar a encomenda mesmo assim?", "Cancelar", "Adicionar"))
                    {
                        Handle_CloseClicked(sender, e);
                        return;
                    }
                }
                // The overlay is shown again because either dialog above may have hidden it.
                await Show("Adicionando");
                int Added = await AppHelper.ShowAddFinishedDialog(item, this);
                // Only types below 15000 update the carrier status store. Higher types are looked
                // up as remote plugins elsewhere in this page.
                if (item.type < 15000) AppSettings.UpdateTransportadorasStatus(new List<TrackerViewObject>() { item });
                // A result of 1 clears the form for another entry, keeping the code and document
                // fields while a candidate list is shown. A result of 0 closes the page, and any
                // other value leaves it as is.
                if (Added == 1)
                {
                    if (listViewEncomendas.ItemsSource == null)
                    {
                        docView.Text = string.Empty;
                        codView.Text = string.Empty;
                        docView3.Text = string.Empty;
                    }
                    descView.Text = string.Empty;
                    descInfo.Text = string.Empty;
                }
                else if (Added == 0) Handle_CloseClicked(null, null);
            }
            catch (Exception x)
            {
                await Hide();
                HelperClass.Log("AutoAddPage.ItemSelected: " + x.Message);
            }
        }
        /// <summary>
        /// Validates one code and searches for it. With one set to true, it interacts through
        /// dialogs and may show a candidate list. With one set to false (batch), it skips the
        /// description check and list step and saves a successful result directly. It returns true
        /// only when an entry was added.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CheckEncsToAdd(string cod, string desc, string doc, string doc3, string info, bool one = true)
        {
            await HelperClass.MakeNetworkHandler();
            bool ret = false;
            if (string.IsNullOrEmpty(cod))
            {
                await AppHelper.ShowDialog(this, "Erro", lblAsk1.Text + " para prosseguir.", "Ok");
                return false;
            }
            // A codetype of "U" demands a full URL starting with "http". A codetype of "D" demands
            // a valid CPF or CNPJ in the codView field.
            if (!string.IsNullOrEmpty(codetype) && codetype.ToUpper() == "U" && !cod.ToLower().StartsWith("http", StringComparison.CurrentCulture))
            {
                await AppHelper.ShowDialog(this, "Erro", "Para rastrear sua encomenda nesta transportadora, insira a URL completa de rastreio. Você aparentemente entrou com um código, mas este rastreio pede uma URL (endereço) iniciando com http...", "Entendi");
                return false;
            }
            if (!string.IsNullOrEmpty(codetype) && codetype.ToUpper() == "D" && !HelperClass.IsCpf(codView.Text) && !HelperClass.IsCnpj(codView.Text))
            {
                await AppHelper.ShowDialog(this, "Erro", "O campo \"" + lblAsk1.Text + "\" deve conter apenas números de CPF ou CNPJ válidos.", "Entendi");
                return false;
            }
            // The same CPF/CNPJ rule applies to the second and third fields when their ask types
            // are "D".
            if (!string.IsNullOrEmpty(ask2Type) && ask2Type.ToUpper() == "D" && !HelperClass.IsCpf(docView.Text) && !HelperClass.IsCnpj(docView.Text))
            {
                await AppHelper.ShowDialog(this, "Erro", "O campo \"" + lblAsk2.Text + "\" deve conter apenas números de CPF ou CNPJ válidos.", "Entendi");
                return false;
            }
            if (!string.IsNullOrEmpty(ask3Type) && ask3Type.ToUpper() == "D" && !HelperClass.IsCpf(docView3.Text) && !HelperClass.IsCnpj(docView3.Text))
            {
                await AppHelper.ShowDialog(this, "Erro", "O campo \"" + lblAsk3.Text + "\" deve conter apenas números de CPF ou CNPJ válidos.", "Entendi");
                return false;
            }
            // Callers trim the code, so this catches inner spaces, such as a code and a
            // description pasted together.
            if (!string.IsNullOrEmpty(cod) && cod.IndexOf(' ') > 0)
            {
                await AppHelper.ShowDialog(this, "Erro", "O código de rastreio não pode conter espaços em branco. Verifique se não inverteu equivocadamente o código de rastreio com a descrição.", "Verificar");
                return false;
            }
            // Quotes are stripped from the description before the length check below, so the
            // saved description has at least 3 characters of its own.
            desc = !string.IsNullOrEmpty(desc) ? desc.Replace("\"", string.Empty).Replace("'", string.Empty).Trim() : "";
            // The description rule is skipped in batch mode. It is also skipped when the code is a
            // CPF or CNPJ and doc3 is empty, since such a search can return several shipments that
            // are named later from their carrier.
            if (one) { if ((!HelperClass.IsCpf(cod) && !HelperClass.IsCnpj(cod)) || !string.IsNullOrEmpty(doc3)) { if (string.IsNullOrEmpty(desc) || desc.Contains("\n") || desc.Length > 90 || desc.Length < 3) { await AppHelper.ShowDialog(this, "Erro", "A descrição precisa ter entre 3 e 90 caracteres.", "Ok"); return false; } } }
            // Correios codes must pass the format check before any network call is made.
            if (Transportadora == Constants.CORREIOS && !HelperClass.CheckCorreiosCode(cod))
            {
                await AppHelper.ShowDialog(this, "Erro", "Entre com um código de rastreio válido de 13 dígitos: 2 letras indicando o tipo de pacote, 9 números e 2 letras do país de origem. Ex: AA123456789BR.", "Ok");
                return false;
            }
            // Carrier types of 15000 and up go through a remote plugin. The document fields are
            // passed as cookie and Tracker on the object sent to Atualiza.
            if (Transportadora >= 15000)
            {
                await HelperClass.MakeNetworkHandler();
                TransportadoraObjV3 p = App.PL.GetRemotePlugin(Transportadora);
                if (p != null && p.Enabled)
                {
                    await Show("Verificando");
                    TrackerViewObject o = new TrackerViewObject() { codigo = cod, nome = desc, cookie = doc, Tracker = doc3, type = Transportadora, situacao = "Visualização via Web" };
                    await new CheckEncomendas(App.PL).Atualiza(o, false);
                    await Hide();
                    string fullcode = o.codigo;
                    // For a CPF or CNPJ code, "#" is appended until no stored entry matches. For
                    // example, "12345678909" becomes "12345678909#", or "12345678909##" if that is
                    // also taken, so several entries can share one document number.
                    if (HelperClass.IsCpf(fullcode) || HelperClass.IsCnpj(fullcode))
                    {
                        while (AppSettings.EncomendaExists(fullcode, 2))
                        {
                            fullcode += "#";
                        }
                        o.codigo = fullcode;
                    }
                    else
                    {
                        if (AppSettings.EncomendaExists(o.codigo, 2))
                        {
                            if (await AppHelper.ShowDialog(this, "Informação", "Existe uma encomenda cadastrada com nome \"" + o.nome + "\" usando este mesmo código.\n\nDeseja continuar e substituir a encomenda existente com os novos dados?", "Cancelar", "Continuar"))
                            { return false; }
                        }
                    }
                    // The remote path requires Atualiza to have set a URL. The method stops here
                    // when the error dialog returns true.
                    if (string.IsNullOrEmpty(o.url))
                    {
                        if (await AppHelper.ShowDialog(this, "Erro", "Para este tipo de rastreamento, a URL é obrigatória, e houve falha na identificação da mesma.\n\nUser o menu Reportar e informe os dados de rastreio para que possamos verificar o ocorrido.", "Entendi")) return false;
                    }
                    // A single placeholder status line is given to the entry, so it has something
                    // to show before its first view.
                    o.objetos = new List<StatusObject>() { new StatusObject("TOQUE PARA VISUALIZAR O RASTREIO", DateTime.Now.ToString("dd/MM/yyyy HH:mm"), "", "", 0, 0) };
                    int Added = await AppHelper.ShowAddFinishedDialog(o, this);
                    if (Added == 1)
                    {
                        if (listViewEncomendas.ItemsSource == null)
                        {
                            docView.Text = string.Empty;
                            codView.Text = string.Empty;
                            docView3.Text = string.Empty;
                        }
                        descView.Text = string.Empty;
                        descInfo.Text = string.Empty;
                        return true;
                    }
                    else if (Added == 0) Handle_CloseClicked(null, null);

                }
                // For the remote path this returns true once the add dialog ran, and false when
                // the plugin is missing or disabled.
                return p != null && p.Enabled;
            }
            else
            {
                TrackerViewObject resultadoObj = null;
                List<TrackerViewObject> lista;
                await HelperClass.MakeNetworkHandler();
                // International codes are tried with the "1TRACKAPP" cookie, then with
                // "100PARCELS", and then with a carrier guessed offline by TrackingMore. The guess
                // is used only if it is not "cainiao" or "brazil-correios". Each step runs only
                // when the previous one did not return updatestatus 1.
                if (Transportadora == Constants.INTERNACIONAL)
                {
                    resultadoObj = new TrackerViewObject() { codigo = cod, nome = "Internacional", type = Constants.INTERNACIONAL, situacao = "Aguardando cadastro no sistema", cookie = "1TRACKAPP" };
                    resultadoObj.objetos = new List<StatusObject>() { new StatusObject("Toque aqui para Verificar", DateTime.Now.ToString("dd/MM/yyyy HH:mm"), "", "", 0, 0) };
                    await Show("Pesquisando\n" + resultadoObj.type_name);
                    await new CheckEncomendas(App.PL).Atualiza(resultadoObj, false);
                    if (resultadoObj.updatestatus != 1)
                    {
                        resultadoObj.cookie = "100PARCELS";
                        await Show("Pesquisando\n" + resultadoObj.type_name);
                        await new CheckEncomendas(App.PL).Atualiza(resultadoObj, false);
                        if (resultadoObj.updatestatus != 1)
                        {
                            var carrier = await TrackingMore.GetCarrierOffline(cod);
                            if (!string.IsNullOrEmpty(carrier) && carrier != "cainiao" && carrier != "brazil-correios")
                            {
                                resultadoObj = new TrackerViewObject() { codigo = cod, nome = "Internacional", type = Constants.INTERNACIONAL, situacao = "Aguardando cadastro no sistema", Tracker = carrier };
                                resultadoObj.objetos = new List<StatusObject>() { new StatusObject("Toque aqui para Verificar", DateTime.Now.ToString("dd/MM/yyyy HH:mm"), "", "", 0, 0) };
                                await Show("Pesquisando\n" + resultadoObj.type_name);
                                await new CheckEncomendas(App.PL).Atualiza(resultadoObj, false);
                            }
                        }

                    }
                }
                else
                {
                    if (!cod.StartsWith("http", StringComparison.CurrentCultureIgnoreCase)) await Show(HelperClass.IsCnpj(cod) ? "pesquisando\nCNPJ" : HelperClass.IsCpf(cod) ? "Pesquisando\nCPF" : "Pesquisando\n" + cod);
                    else await Show("Pesquisando\n" + cod);
                    // The pause before searching is 500 ms in trial mode and 200 ms otherwise.
                    await HelperClass.Sleep(AppHelper.IsTrial ? 500 : 200);
                    // A code in Correios format entered under another carrier (other than Cainiao,
                    // DirectLog or Loggi) is first tried as Correios. On success, the page
                    // switches to the returned carrier and uses the returned code.
                    if (HelperClass.CheckCorreiosCode(cod) && Transportadora != Constants.CAINIAO && Transportadora != Constants.DIRECTLOG && Transportadora != Constants.LOGGI) //tenta descobrir se é Correios
                    {
                        await HelperClass.MakeNetworkHandler();
                        if (string.IsNullOrEmpty(desc)) desc = App.PL.GetName(Transportadora);
                        resultadoObj = new TrackerViewObject() { codigo = cod, nome = desc, type = Constants.CORREIOS, situacao = "Aguardando Cadastro no sistema" };
                        lista = await new CheckEncomendas(App.PL).Atualiza(resultadoObj, false);
                        if (resultadoObj.updatestatus == 1)
                        {

                            Transportadora = resultadoObj.type;
                            cod = resultadoObj.codigo;
                            Title = "Adicionar " + resultadoObj.type_name;
                        }
                    }
                }
                if (!cod.StartsWith("http", StringComparison.CurrentCultureIgnoreCase)) await Show(HelperClass.IsCnpj(cod) ? "pesquisando\nCNPJ" : HelperClass.IsCpf(cod) ? "Pesquisando\nCPF" : "Pesquisando\n" + cod);
                else await Show("Pesquisando\n" + cod);
                // When no earlier attempt returned updatestatus 1, the search runs with the
                // selected carrier and the document fields. Otherwise the successful object
                // becomes the only item in the result list.
                if (resultadoObj == null || resultadoObj.updatestatus != 1)
                {
                    await HelperClass.MakeNetworkHandler();
                    if (string.IsNullOrEmpty(desc)) desc = App.PL.GetName(Transportadora);
                    resultadoObj = new TrackerViewObject() { codigo = cod, nome = desc, type = Transportadora, situacao = "Aguardando Cadastro no sistema", cookie = doc, Tracker = doc3 };
                    lista = await new CheckEncomendas(App.PL).Atualiza(resultadoObj, false);
                }
                else
                {
                    lista = new List<TrackerViewObject>();
                    lista.Add(resultadoObj);
                }
                // An analytics event records the carrier, the code and the update status of the
                // last object tried.
                if (resultadoObj != null) HelperClass.SendEvent("ADICIONAR", resultadoObj.type_name, resultadoObj.codigo + " -> " + resultadoObj.updatestatus);
                if (lista != null && lista.Any())
                {
                    // Duplicate results are removed with FullTrackerCompare before they are
                    // counted.
                    lista = lista.Distinct(new FullTrackerCompare()).ToList();
                    if (one)
                    {
                        // The user picks from a list when there are several results, when the code
                        // is a CPF or CNPJ, or when the carrier is set to autodetect.
                        if (lista.Count > 1 || HelperClass.IsCnpj(cod) || HelperClass.IsCpf(cod) || Transportadora == Constants.AUTODETECT)
                        {
                            // Results without status lines are checked through their local plugin
                            // if it is enabled, or else through an enabled remote plugin.
                            foreach (var i in lista)
                            {
                                if (i.objetos != null && i.objetos.Any())
                                {
                                    i.objetos = i.objetos;
                                    continue;
                                }
                                ILPlugin plugin = App.PL.GetLocalPlugin(i.type);
                                if (plugin != null && plugin.Enabled) await plugin.VerificaEncomenda(i, false);
                                else
                                {
                                    TransportadoraObjV3 plugin2 = App.PL.GetRemotePlugin(i.type);
                                    if (plugin2 != null && plugin2.Enabled) await new CheckEncomendas(App.PL).Atualiza(i, false);
                                }
                            }
                            List<TrackerViewObject> lista2 = new List<TrackerViewObject>();
                            foreach (var i in lista)
                            {
                                // Only results that have status lines and a concrete carrier are
                                // shown, and an empty name falls back to the carrier name.
                                if (i.objetos != null && i.objetos.Any() && i.type != Constants.AUTODETECT)
                                {
                                    if (string.IsNullOrEmpty(i.nome)) i.nome = i.type_name;
                                    lista2.Add(i);
                                }
                            }
                            await Hide();
                            if (!lista2.Any())
                            {
                                await AppHelper.ShowDialog(this, "Erro", "Nenhuma encomenda foi localizada usando os dados informados.", "OK");
                                return ret;
                            }
                            // Candidates are sorted by idaysago. A single successful candidate is
                            // selected automatically, which runs Handle_ItemSelected. This path
                            // returns false, because the add happens in that handler.
                            listViewEncomendas.ItemsSource = lista2.OrderBy(p => p.idaysago).ToList();
                            if (lista2.Count == 1 && lista2[0].objetos.Any() && lista2[0].updatestatus == 1) listViewEncomendas.SelectedItem = lista2[0];
                            return ret;
                        }
                    }
                    if (one)
                    {
                        // With one result, the first entry is used and takes the typed description
                        // as its name.
                        TrackerViewObject o = lista[0];
                        // If the result came back under another carrier, the page switches to it.
                        if (await AppHelper.CheckEncChangedType(o, Transportadora))
                        {
                            Transportadora = o.type;
                            Title = "Adicionar " + App.PL.GetName(o.type);
                        }
                        o.nome = desc;
                        // A true result from the duplicate dialog stops the add and leaves the
                        // page open.
                        if (AppSettings.EncomendaExists(o.codigo))
                        {
                            await Hide();
                            if (await AppHelper.ShowDialog(this, "Informação", "Existe uma encomenda cadastrada com nome \"" + o.nome + "\" usando este mesmo código.\n\nDeseja continuar e substituir a encomenda existente com os novos dados?", "Cancelar", "Continuar"))
                            {
                                return ret;
                            }
                        }
                        if (o.status == 7 || o.status == 8)
                        {
                            await Hide();
                            if (await AppHelper.ShowDialog(this, "Encomenda finalizada", "Foi localizado o rastreio na transportadora " + o.type_name + ", porém, ele encontra-se finalizado.\n\nGostaria de adicionar a encomenda mesmo assim?", "Cancelar", "Adicionar"))
                            {
                                Handle_CloseClicked(null, null);
                                return ret;
                            }
                        }
                        await Show("Adicionando");
                        await HelperClass.MakeNetworkHandler();
                        // The info note is read from the field here, not from the info parameter,
                        // which is used only in batch mode.
                        o.Info = descInfo.Text;
                        int Added = await AppHelper.ShowAddFinishedDialog(o, this);
                        if (o.type < 15000) AppSettings.UpdateTransportadorasStatus(new List<TrackerViewObject>() { o });
                        // Same handling of the add-dialog result as in Handle_ItemSelected, and a
                        // result of 1 also makes this method return true.
                        if (Added == 1)
                        {
                            if (listViewEncomendas.ItemsSource == null)
                            {
                                docView.Text = string.Empty;
                                codView.Text = string.Empty;
                                docView3.Text = string.Empty;
                            }
                            descView.Text = string.Empty;
                            descInfo.Text = string.Empty;
                            return true;
                        }
                        else if (Added == 0) Handle_CloseClicked(null, null);

                    }
                    else
                    {
                        // In batch mode there are no dialogs. A successful result is saved through
                        // AddEncomenda with its info note, and a failure only changes the overlay
                        // text.
                        if (resultadoObj.updatestatus == 1)
                        {
                            await Show("Encomenda\n" + resultadoObj.nome + "\nadicionada");
                            resultadoObj.Info = info;
                            await AppSettings.AddEncomenda(0, resultadoObj);
                            ret = true;
                            await HelperClass.Sleep(150);
                        }
                        else await Show("Falha ao adicionar\n" + resultadoObj.nome);
                    }

                }
                else
                {

                    // When nothing was found, the error dialog appears only in single mode, so a
                    // batch simply counts the code as failed.
                    await Hide();
                    if (one) await AppHelper.ShowDialog(this, "Erro", "Nenhuma encomenda foi localizada usando os dados informados.");

                }
            }



            return ret;
        }

        /// <summary>
        /// Builds the inputs from the form, runs a single search, or runs a batch of up to 40 codes
        /// and reports how many were added.
        /// </summary>
        private async void Handle_SearchClicked(object sender, EventArgs e)
        {
            try
            {
                listViewEncomendas.ItemsSource = null;
                string desc = descView.Text;
                // Codes are upper-cased only for Correios, Cainiao and international tracking. For
                // every carrier they are trimmed.
                string doc = Cookie != null ? Cookie : docView.Text, cod = string.IsNullOrEmpty(codView.Text) ? "" : Transportadora == Constants.CORREIOS || Transportadora == Constants.CAINIAO || Transportadora == Constants.INTERNACIONAL ? codView.Text.ToUpper().Trim() : codView.Text.Trim();
                string info = descInfo.Text, doc3 = Tracker != null ? Tracker : docView3.Text;
                // Codes, descriptions and info notes are each split on ";", and empty pieces are
                // dropped.
                string[] cods = string.IsNullOrEmpty(cod) ? new string[] { } : cod.Split(char.Parse(";"), StringSplitOptions.RemoveEmptyEntries), descs = string.IsNullOrEmpty(desc) ? new string[] { } : desc.Split(char.Parse(";"), StringSplitOptions.RemoveEmptyEntries), infos = string.IsNullOrEmpty(info) ? new string[] { } : info.Split(char.Parse(";"), StringSplitOptions.RemoveEmptyEntries);
                // A batch needs at least two codes, the same number of descriptions, and both
                // document fields empty. For example, "A;B" with the description "x" is sent whole
                // to a single search.
                if (!string.IsNullOrEmpty(doc3) || !string.IsNullOrEmpty(doc) || cods.Count() < 2 || descs.Count() < 2 || cods.Count() != descs.Count())
                {
                    await CheckEncsToAdd(cod, desc, doc, doc3, info);
                    return;
                }
                else
                {
                    // An info that splits into nothing, such as ";", is kept as one entry. An
                    // empty info becomes one empty entry, so infos[0] is always present in the
                    // loop.
                    if (!infos.Any() && !string.IsNullOrEmpty(info)) infos = new string[] { info };
                    else if (string.IsNullOrEmpty(info)) infos = new string[] { string.Empty };
                    // Info notes must number one (shared by all codes) or exactly as many as the
                    // codes.
                    if (cods.Any() && descs.Any() && cods.Count() == descs.Count() && cods.Count() <= 40 && (!infos.Any() || infos.Count() == 1 || infos.Count() == cods.Count()))
                    {
                        int Ok = 0;
                        for (int i = 0; i < cods.Count(); i++)
                        {
                            // Each code is added without document fields and without dialogs, with
                            // a 200 ms pause between calls. Only calls that return true are
                            // counted.
                            if (await CheckEncsToAdd(cods[i].Trim(), descs[i].Trim(), "", "", (infos.Count() == cods.Count()) ? infos[i].Trim() : infos[0].Trim(), false)) Ok++;
                            await HelperClass.Sleep(200);
                        }
                        await Hide();
                        await AppHelper.ShowDialog(this, "Inclusão em lote", Ok.ToString() + " encomendas foram adicionadas com sucesso.\n\nInclusões com Falha: " + (cods.Count() - Ok).ToString(), "OK");
                        if (Ok > 0)
                        {
                            // After a batch with any successes, the add dialog is opened with a
                            // count instead of an entry, and its result is handled as in a single
                            // add.
                            int Added = await AppHelper.ShowAddFinishedDialog(1, this);
                            if (Added == 1)
                            {
                                if (listViewEncomendas.ItemsSource == null)
                                {
                                    docView.Text = string.Empty;
                                    codView.Text = string.Empty;
                                    docView3.Text = string.Empty;
                                }
                                descView.Text = string.Empty;
                                descInfo.Text = string.Empty;
                            }
                            else if (Added == 0) Handle_CloseClicked(null, null);
                        }
                    }
                    else if (cods.Count() > 40) await AppHelper.ShowDialog(this, "Inclusão em lote", "Inclua até o limite de 40 códigos por vez.", "OK");
                }
                await Hide();
            }
            catch (Exception x)
            {
                // Errors raised while logging or showing the error dialog are swallowed, so
                // nothing escapes this async void handler.
                try
                {
                    HelperClass.Log("AutoAddPage.Search Exception: " + x.Message);
                    await Hide();
                    listViewEncomendas.ItemsSource = null;
                    await AppHelper.ShowDialog(this, "Erro", "Erro buscando informações. Tente novamente mais tarde...");
                }
                catch { }
            }
        }


        /// <summary>
        /// Closes the page and, after 150 ms, switches the main view to index 0 for carrier types
        /// below 15000 or to index 1 otherwise.
        /// </summary>
        private async void Handle_CloseClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync(AppHelper.PushAnimate);
            await HelperClass.Sleep(150);
            AppHelper.ChangePage(Transportadora < 15000 ? 0 : 1);
        }
    }
}
