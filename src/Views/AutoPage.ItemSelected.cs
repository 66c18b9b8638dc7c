/*
 * Handles a tap on a carrier result in the automatic-add list and walks the user through adding
 * that tracking code. It shows progress with Show/Hide, asks once for consent through a stored
 * setting, refreshes the tracker through ce.Atualiza when it has no usable events, and then
 * branches on updatestatus. With updatestatus 1 or 2, a confirmation and naming flow saves the
 * item and reloads the remote list. Any other value shows a not-found or finished dialog instead.
 * Every exit path calls Hide so the progress display does not stay on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RennoTo.Helpers;
using RennoTo.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace RennoTo.Views
{
    public partial class AutoPage : BasePage
    {
        /// <summary>
        /// Being async void, exceptions cannot reach the caller, so the whole body sits in a try
        /// that logs any failure.
        /// </summary>
        private async void ItemSelected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                await HelperClass.MakeNetworkHandler();

                // An empty or non-tracker selection (for example after SelectedItem is reset to
                // null) only hides the progress display and stops.
                if (e.CurrentSelection == null || !e.CurrentSelection.Any() || !(e.CurrentSelection[0] is TrackerViewObject tracker))
                {
                    await Hide();
                    return;
                }

                string customName = "";
                tracker.type = tracker.type;
                await Show($"Verificando\n{tracker.type_name}");

                // The setting defaults to true and is set to false only after the dialog result is
                // true, so the notice keeps appearing until that happens.
                if (AppSettings.get("RastreiosV13", true))
                {
                    await Hide();
                    if (!await AppHelper.ShowDialog(this, "Informações", "Caso tenha algum problema ou dúvida sobre o uso do App ou sobre o rastreio em alguma das diversas transportadoras, use a opção \"Reportar problemas\" disponível no menu lateral e informe em detalhes o que está ocorrendo, juntamente com os dados de rastreio.\n\nEstamos sempre aprimorando as opções de rastreio e transportadoras do App, mas todas elas dependem exclusivamente de sites e serviços externos que podem apresentar falhas ou instabilidades, por isso, tente sempre conversar conosco pelo menu Reportar antes de fazer uma avaliação negativa do App na Loja sem ao menos buscar ajuda.\n\nEstamos à disposição!\n\nObrigado pela compreensão!", "Concordo", "Não concordo"))
                    {
                        // When the dialog returns false, the selection and the result list are
                        // cleared and nothing is added.
                        listViewEncomendas.SelectedItem = null;
                        if (lista != null && lista.Any())
                            lista.Clear();
                        return;
                    }

                    AppSettings.set("RastreiosV13", false);
                }

                // Shown again because the consent block hid the progress display.
                await Show($"Verificando\n{tracker.type_name}");

                // Refreshes only when there is a code and either no events exist or the first
                // event text contains "toque aqui", compared case-insensitively in the current
                // culture.
                if (!string.IsNullOrEmpty(tracker.codigo) && (!tracker.objetos.Any() || tracker.objetos[0].situacao.Contains("toque aqui", StringComparison.CurrentCultureIgnoreCase)))
                    await ce.Atualiza(tracker, false);

                listViewEncomendas.SelectedItem = null;
                if (tracker.updatestatus == 1 || tracker.updatestatus == 2)
                {
                    // Status 7 or 8 leads to the dialog titled "Rastreio Finalizado", and a true
                    // result cancels the add.
                    if (tracker.status == 7 || tracker.status == 8)
                    {
                        await Hide();
                        if (await AppHelper.ShowDialog(this, "Rastreio Finalizado", $"Foi localizado o rastreio em {tracker.type_name}, porém, ele encontra-se Finalizado.\n\nGostaria de adicioná-lo mesmo assim?", "Cancelar", "Adicionar"))
                        {
                            listViewEncomendas.SelectedItem = null;
                            return;
                        }
                    }

                    // A stored item with the same code and a non-empty name triggers a replace
                    // confirmation, and a true result cancels.
                    if (AppSettings.EncomendaExists(tracker.codigo, 0))
                    {
                        TrackerViewObject t = await AppSettings.GetEncomenda(0, tracker.codigo);
                        if (t != null && !string.IsNullOrEmpty(t.nome))
                        {
                            await Hide();
                            if (await AppHelper.ShowDialog(this, "Informação", $"Existe uma encomenda cadastrada com nome \"{t.nome}\" usando este mesmo código.\n\nDeseja continuar e substituir a encomenda existente com os novos dados?", "Cancelar", "Continuar"))
                            {
                                listViewEncomendas.SelectedItem = null;
                                return;
                            }
                        }
                    }

                    // Prompts for a description at most five times. A null name means the input
                    // was cancelled or empty and ends the loop, while "" means invalid and asks
                    // again.
                    int loopCount = 0;
                    List<string> results = null;
                    do
                    {
                        await Hide();
                        loopCount++;
                        // Prefills the existing name only when type_name does not already contain
                        // it, ignoring case, so a generated carrier label is not offered.
                        customName = !string.IsNullOrEmpty(tracker.nome) && !tracker.type_name.Contains(tracker.nome, StringComparison.InvariantCultureIgnoreCase) ? tracker.nome : "";
                        results = await AppHelper.InputBox(this, customName, $"Adicionando via {tracker.type_name}", tracker.Info);
                        // For example, input  "Tênis"  becomes Tênis (length 5, accepted), while
                        // "ab" (length 2) is turned into "" by the check below, and the prompt
                        // repeats.
                        customName = results != null && results.Any() ? results[0]?.Replace("\"", string.Empty).Replace("'", string.Empty).Trim() : results == null || !results.Any() ? null : "";

                        // Quotes are stripped first. The existing name passes as-is; any other
                        // text must be 3 to 90 characters, otherwise it becomes "" to force
                        // another prompt.
                        if (customName != null && customName != tracker.nome && (customName.Length < 3 || customName.Length > 90))
                        {
                            customName = "";
                            await AppHelper.ShowDialog(this, "Erro", $"A descrição precisa ter entre 3 e 90 caracteres.", "Ok");
                        }
                    }
                    while (customName == "" && loopCount < 5);

                    listViewEncomendas.SelectedItem = new object();
                    // Repeats the loop's validity rule, so a name left as "" after five failed
                    // tries, or null from a cancel, skips saving.
                    if (!string.IsNullOrEmpty(customName) && (customName == tracker.nome || (customName.Length >= 3 && customName.Length <= 90)))
                    {
                        tracker.nome = customName;
                        // Info is taken from a second result entry only when the input box
                        // returned exactly two values.
                        tracker.Info = results != null && results.Count == 2 ? results[1] : null;
                        int id = await AppHelper.ShowAddFinishedDialog(tracker, this);

                        await Hide();
                        try
                        {
                            // An id of 0 clears the selection, and when the list held only this
                            // single result, it also empties the list and the code entry.
                            if (id == 0)
                            {
                                listViewEncomendas.SelectedItem = null;
                                if (lista != null && lista.Count == 1)
                                {
                                    lista.Clear();
                                    codView.Text = string.Empty;
                                }
                            }

                            Focus();
                            await RemoteItemsPage.ReloadItems(true);
                            HelperClass.SendEvent("ADICIONAR", tracker.type_name, tracker.codigo);
                            AppHelper.ShowInterAd();
                            // Only trackers with type below 15000 are passed to
                            // UpdateTransportadorasStatus.
                            if (tracker.type < 15000)
                                await AppSettings.UpdateTransportadorasStatus(new List<TrackerViewObject>() { tracker });
                        }
                        catch { }
                    }

                    else if (tracker.updatestatus == 1 && customName != null && (customName.Contains("\n") || customName.Length > 90 || customName.Length < 3))
                    {
                        // Reached with updatestatus 1 when the final name is invalid, including ""
                        // after five failed prompts. With updatestatus 2, the same case ends
                        // silently.
                        await Hide();
                        await AppHelper.ShowDialog(this, "Erro", $"A descrição precisa ter entre 3 e 90 caracteres.", "Ok");
                        listViewEncomendas.SelectedItem = null;
                        return;
                    }
                }

                else
                {
                    await Hide();

                    // Codes that are null or contain no digit skip the dialog and leave en true.
                    bool en = tracker.codigo == null || !tracker.codigo.Any(char.IsDigit);
                    if (!en)
                        en = !await AppHelper.ShowDialog(this,
                            tracker.status != 7 && tracker.status != 8 ? "Rastreio não localizado" : "Rastreio Finalizado",
                            (tracker.status != 7 && tracker.status != 8 ? $"O rastreio não foi localizado." : $"Foi localizado o rastreio em {tracker.type_name}, porém, ele encontra-se Finalizado.") + (tracker.status == 7 || tracker.status == 8 ? "\n\nGostaria de adicioná-lo mesmo assim?" : "\n\nVerifique se o código digitado e a transportadora estão corretos."),
                            "Verificar", tracker.status == 7 || tracker.status == 8 ? "Adicionar" : null);

                    // en holds the negated dialog result. When it is true and status is 7 or 8,
                    // the tracker stays selected.
                    if (en && (tracker.status == 7 || tracker.status == 8))
                        listViewEncomendas.SelectedItem = tracker;

                    AppHelper.ShowInterAd();
                    HelperClass.SendEvent("ADICIONAR", tracker.type_name, tracker.codigo);
                }

                customName = null;
                await Hide();
                tracker = null;
            }

            catch (Exception ex)
            {
                // Hides the progress display before logging, so a failure anywhere above does not
                // leave it visible.
                await Hide();
                HelperClass.Log($"AutoAddPage.ItemSelected: {ex.Message} -> {ex.StackTrace}");
            }
        }
    }
}
