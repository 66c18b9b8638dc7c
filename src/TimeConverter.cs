/*
 * XAML value converter in which the binding parameter string picks the output. Convert looks at
 * the bound value in turn as a bool, a TrackerViewObject, a StatusObject or a string. Each
 * matching parameter returns text, a flag, a margin or an icon. An unmatched case on a tracker or
 * event, or any other value type, ends at null. Exceptions are logged and also give null.
 * Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Linq;
using RennoTo.Helpers;
using RennoTo.Views;
using Xamarin.Forms;

namespace RennoTo
{

    public class TimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The default is chosen by the target type's simple name, so any type not listed here,
            // such as a nullable, gets null.
            if (value == null || parameter == null)
            {
                switch (targetType.Name)
                {
                    case "Boolean": return false;
                    case "String": return (""); 
                    case "Int32": return 0;
                    case "Double": return 0.0;
                    default: return null;

                }
            }

            string paraminput = "";
            // A non-string parameter leaves param null, so no case below matches.
            string param = parameter as string;
            try
            {
                // An unmatched parameter on a bool falls past the later type checks, which all
                // fail for a bool, and returns null.
                if (value is bool)
                {
                    bool input = (bool)value;
                    switch (param)
                    {
                        case "UPDATECOLOR":
                            if (input){
                                // The colours are returned as strings, not Color values, and
                                // depend on the current theme.
                                return AppTheme.CurrentTheme == Theme.DARK ? "#FF166a16" : "#FFc0f2c0";
                            }else
                                return AppTheme.LookupColor("BGCircleColor");
                        case "UPDATECOLORB":
                            if (input){
                                return AppTheme.CurrentTheme == Theme.DARK ? "#FF166a16" : "#FFc0f2c0";
                            }else
                                return "#46999999";
                        case "SHOWSTATUSICON":
                            return !input;
                    }
                }
                var item = value as TrackerViewObject;
                if (item != null)
                {
                    // The first-event date is parsed once here and reused by several branches
                    // below.
                    DateTime f = HelperClass.ConvertDateD(item.firstDate);
                    if (param == "DTLSFIRST")
                    {
                        // Status 7 takes the finished branch. Status 0 shows the waiting text in
                        // place of an elapsed time.
                        if (item.status != 7)
                        {
                            // The elapsed text is getUpdateMsg with GetWorkDays appended.
                            string hour = FormatObject.getUpdateMsg(f, DateTime.Now) + HelperClass.GetWorkDays(f, DateTime.Now);
                            paraminput = (item.status != 0 ? "há " + hour : "Aguardando Cadastro");
                        }
                        else //finalizado
                        {
                            paraminput = "Finalizado em " + item.lastDate;
                        }
                        return paraminput.ToUpper();
                    }
                    // This is the same as DTLSFIRST with a longer prefix.
                    if (param == "DETAILSDTFIRST")
                    {
                        if (item.status != 7)
                        {
                            string hour = FormatObject.getUpdateMsg(f, DateTime.Now) + HelperClass.GetWorkDays(f, DateTime.Now);
                            paraminput = (item.status != 0 ? "Enviado há " + hour : "Aguardando Cadastro");
                        }
                        else //finalizado
                        {
                            paraminput = "Finalizado em " + item.lastDate;
                        }
                        return paraminput.ToUpper();
                    }
                    if (param == "NOME")
                    {
                        // The code is shown in parentheses only when it is under 15 characters.
                        // For example, nome "Livro" with the 13-character codigo "AB123456789BR"
                        // gives "LIVRO (AB123456789BR)". A null codigo throws, and the catch makes
                        // the result null.
                        paraminput = item.nome + (item.codigo.Length < 15 ? " (" + item.codigo + ")" : string.Empty);
                        return paraminput.ToUpper();
                    }
                    if (param == "SHOWLOCAL")
                    {
                        if (item != null && item.objetos != null && item.objetos.Any())
                        {
                            // && binds tighter than ||. The result is true when the first event's
                            // origem or destino is longer than 3 characters, or when status is 7
                            // or 8. For example, origem "SP", an empty destino and status 3 give
                            // false.
                            return (!string.IsNullOrEmpty(item.objetos[0].origem) && item.objetos[0].origem.Length > 3 ||
                                     !string.IsNullOrEmpty(item.objetos[0].destino) && item.objetos[0].destino.Length > 3 ||
                                    item.status == 7 || item.status == 8);
                        }
                        else
                            return false;
                    }
                    if (param == "LOCAL")
                    {
                        if (item != null && item.status != 7 && item.status != 8 && item.objetos != null && item.objetos.Any())
                        {
                            // Destino is preferred over origem. If the pick is shorter than 3
                            // characters, origem is tried first instead. For example, destino "RJ"
                            // with origem "Curitiba" gives "RJ" first, and the retry gives
                            // "Curitiba".
                            paraminput = (!string.IsNullOrEmpty(item.objetos[0].destino)) ? item.objetos[0].destino : (!string.IsNullOrEmpty(item.objetos[0].origem)) ? item.objetos[0].origem : "";
                            if (paraminput.Length < 3)
                            {
                                paraminput = !string.IsNullOrEmpty(item.objetos[0].origem) ? item.objetos[0].origem : (!string.IsNullOrEmpty(item.objetos[0].destino)) ? item.objetos[0].destino : "";
                            }
                        }
                        else if (item.status == 7 || item.status == 8)
                        {
                            // Finished items show the span from the first to the last event.
                            DateTime l = HelperClass.ConvertDateD(item.lastDate);
                            paraminput = "Entregue em " + FormatObject.getUpdateMsgBasic(f, l) + HelperClass.GetWorkDays(f, l);

                        }
                        else
                            paraminput = "";

                        // Only text longer than 3 characters is shown, so a 3-character place
                        // becomes empty.
                        return (paraminput.Length > 3) ? paraminput.ToUpper() : "";


                    }
                    if (param == "SITLOCAL")
                    {
                        string localstr = "";
                        if (item != null && item.status != 7 && item.objetos != null && item.objetos.Any())
                        {
                            // Unlike LOCAL, origem comes first here. Finished items (status 7)
                            // show only situacao.
                            localstr = (!string.IsNullOrEmpty(item.objetos[0].origem)) ? item.objetos[0].origem : (!string.IsNullOrEmpty(item.objetos[0].destino)) ? item.objetos[0].destino : "";
                        }
                        else
                            localstr = "";
                        return item.situacao.ToUpper() + (localstr.Length > 3 ? "\n" + localstr.ToUpper() : "");
                    }
                    if (param == "STATUS")
                    {
                        paraminput = item.situacao;
                        return paraminput.ToUpper();
                    }
                    if (param == "CODIGOOULOCAL")
                    {
                        // Codes longer than 12 characters are replaced by the first event's
                        // origin. If objetos is null or empty this throws, and the result is null.
                        return (item.codigo.Length > 12 ? item.objetos[0].origem : item.codigo);
                    }

                    if (param == "DTLSUPDATE")
                    {

                        // The date shown follows the list's current sort order, last or first
                        // event; a finished item (status 7) always uses its last event.
                        DateTime dit = HelperClass.ConvertDateD(RemoteItemsPage.SortOrder || item.status == 7 ? item.lastDate : item.firstDate);
                        if (item.status != 7)
                        {
                            TimeSpan u = DateTime.Now - dit;
                            // A date in the future is pulled into the past. u.Hours is only the
                            // hours part (0–23). For example, a date 2 days and 5 hours ahead
                            // gives hours 5, so dit becomes now minus 8 hours.
                            if (u.TotalHours < 0)
                            {
                                u = dit - DateTime.Now;
                                double hours = u.Hours;
                                dit = DateTime.Now.AddHours((hours + 3) * -1);
                            }
                            string hour = FormatObject.getUpdateMsg(dit, DateTime.Now);
                            u = DateTime.Now - dit;
                            // Work days are appended only when the span is under 60 days.
                            if (u.Days < 60)
                                hour += HelperClass.GetWorkDays(dit, DateTime.Now);

                            paraminput = item.type_name;
                            // Status 0 gets no elapsed text. Text containing "alguns instantes" is
                            // dropped, leaving type_name alone, which may be empty.
                            string dt = (item.status == 0 ? "" : "há " + hour);
                            if (!string.IsNullOrEmpty(dt) && !dt.Contains("alguns instantes"))
                                paraminput = !string.IsNullOrEmpty(paraminput) ? paraminput + " - " + dt : dt;

                            return paraminput.ToUpper();
                        }
                        else //finalizado
                        {
                            // Status 7 forces dit to the last date, so this is the span from the
                            // first event to the last.
                            paraminput = "Entregue em " + FormatObject.getUpdateMsgBasic(f, dit) + HelperClass.GetWorkDays(f, dit);
                            return paraminput.ToUpper();
                        }
                    }

                    if (param == "LASTHOUR")
                    {

                        // This follows the sort order with no finished override. Both ToString
                        // calls use the thread's current culture, not the culture argument, for
                        // the month abbreviation.
                        DateTime d = HelperClass.ConvertDateD(RemoteItemsPage.SortOrder ? item.lastDate : item.firstDate);
                        TimeSpan u = DateTime.Now - d;
                        if (u.TotalHours < 0)
                        {
                            u = d - DateTime.Now;
                            double hours = u.Hours;
                            d = DateTime.Now.AddHours((hours + 3) * -1);
                        }

                        return d.ToString("d MMM") + "\n" + d.ToString("HH:mm");
                    }
                    if (param == "LASTUPDHOUR")
                    {
                        // LastNetUpdate is used as is, with no parsing or future-date adjustment.
                        DateTime d = item.LastNetUpdate;
                        return d.ToString("dd/MM HH:mm");
                    }
                 
                                        if (param == "LASTHOURONLY")
                    {

                        // This always uses the last event date, whatever the sort order.
                        DateTime d = HelperClass.ConvertDateD(item.lastDate);
                        TimeSpan u = DateTime.Now - d;
                        if (u.TotalHours < 0)
                        {
                            u = d - DateTime.Now;
                            double hours = u.Hours;
                            d = DateTime.Now.AddHours((hours + 3) * -1);
                        }

                        return d.ToString("d MMM") + "\n" + d.ToString("HH:mm");

                    }
                    if (param == "DETAILSDTUPDATE")
                    {
                        DateTime d = HelperClass.ConvertDateD(item.lastDate);
                        if (item.status != 7)
                        {
                            string when = FormatObject.getUpdateMsgBasic(d, DateTime.Now) + HelperClass.GetWorkDays(d, DateTime.Now);
                            // The text is left blank when it contains "alguns instantes". This
                            // branch returns without upper-casing, unlike its neighbours.
                            paraminput = !when.Contains("alguns instantes") ? (item.status != 0 ? "Atualizado " + when : "Adicionado " + when) : string.Empty;
                        }
                        else //finalizado
                        {
                            // Finished items show the span from the first to the last event.
                            paraminput = "Entregue em " + FormatObject.getUpdateMsgBasic(f, d) + HelperClass.GetWorkDays(f, d);
                        }
                        return paraminput;
                    }
                    if (param == "CODIGOS")
                    {
                        // The string is built in parts: the code if under 29 characters, then " ->
                        // NextCodigo", then " [Tracker]", then " (carrier name)". For example,
                        // codigo "AB1" with NextCodigo "XY2" gives "AB1 -> XY2".
                        paraminput = (item.codigo.Length < 29 ? item.codigo : "");

                        if (!string.IsNullOrEmpty(item.NextCodigo) && item.NextCodigo.ToUpper() != item.codigo.ToUpper() && item.NextCodigo.Length < 20)
                            paraminput += (" -> " + item.NextCodigo);

                        if (!string.IsNullOrEmpty(item.cookie) && !string.IsNullOrEmpty(item.Tracker) && item.Tracker.Length < 30 && !item.Tracker.Contains("=") && !HelperClass.IsNumber(item.Tracker) && item.type != Constants.SHOPEEBR)
                            paraminput += (" [" + item.Tracker + "]");

                        // If GetName fails, only the name suffix is lost, not the whole result.
                        try
                        {
                            // This codigo check is case-sensitive, while the arrow check above
                            // ignores case.
                            if (item.NextType != 0 && !string.IsNullOrEmpty(item.NextCodigo) && item.NextCodigo != item.codigo && item.type != item.NextType)
                                paraminput += (" (" + App.PL.GetName(item.NextType) + ")");
                        }
                        catch { }
                        return paraminput.ToUpper();
                    }

                }


                var evento = value as StatusObject;
                if (evento != null)
                {

                    if (param == "DATAHORALINE")
                    {
                        // The event's date and time go on two lines.
                        return evento.odate.ToString("d MMM") + "\n" + evento.odate.ToString("HH:mm");
                    }
                    if (param == "ORIGEMDESTINO")
                    {
                           // With both places the result is origem and destino on two lines. With
                           // neither it is empty text. Otherwise it is whichever one is present.
                           return (!string.IsNullOrEmpty(evento.origem) && !string.IsNullOrEmpty(evento.destino)) ? evento.origem + "\n" + evento.destino : (string.IsNullOrEmpty(evento.origem) && string.IsNullOrEmpty(evento.destino)) ? "" : !string.IsNullOrEmpty(evento.origem) ? evento.origem : evento.destino;
                    }

                }

                if (value is string)
                {
                    // letter drives the icon lookup, and paraminput drives the text cases.
                    string letter = value as string;
                    paraminput = value as string;

                    switch (param)
                    {
                        case "IMGSOURCE":
                            // Five single-character glyphs are mapped to names. Any other value
                            // shorter than 2 characters becomes "box".
                            if (letter == "\uF5B0")
                                letter = "plane-departure";
                            else if (letter == "\uF5AF")
                                letter = "plane-arrival";
                            else if (letter == "\uF4DE")
                                letter = "truck-loading";
                            else if (letter == "\uF06A")
                                letter = "exclamation-circle";
                            else if (letter == "\uF155")
                                letter = "dollar-sign";

                            if (letter.Length < 2)
                                letter = "box";

                            // Names not listed also fall back to the box icon.
                            switch (letter)
                            {
                                case "truck":
                                    return IconFont.Truck;
                                case "box":
                                    return IconFont.Box;
                                case "dollar-sign":
                                    return IconFont.DollarSign;
                                case "exclamation-circle":
                                    return IconFont.ExclamationCircle;
                                case "truck-loading":
                                    return IconFont.TruckLoading;
                                case "plane-arrival":
                                    return IconFont.PlaneArrival;
                                case "plane-departure":
                                    return IconFont.PlaneDeparture;
                                case "inbox":
                                    return IconFont.Inbox;
                                case "globe":
                                    return IconFont.Globe;
                                case "check":
                                    return IconFont.Check;
                                case "mask":
                                    return IconFont.Mask;
                                default:
                                    return IconFont.Box;
                            }
                        case "DESTINOMARGIN":
                            // Text over 60 characters gets a 70-unit bottom margin, and shorter
                            // text gets 30.
                            return paraminput != null && paraminput.Length > 60 ? new Thickness(0, 0, 0, 70) : new Thickness(0, 0, 0, 30);
                        case "SHOW":
                            return !string.IsNullOrEmpty(paraminput);
                        case "STATUSCOLOR":
                            // The colour string is returned unchanged, not upper-cased.
                            return paraminput;

                        case "ENVIADO":
                            DateTime dt = HelperClass.ConvertDateD(paraminput);
                            paraminput = FormatObject.getUpdateMsg(dt, DateTime.Now) + HelperClass.GetWorkDays(dt, DateTime.Now);
                            break;
                        case "ATUALIZADO":
                            DateTime dtl = HelperClass.ConvertDateD(paraminput);
                            string when = FormatObject.getUpdateMsg(dtl, DateTime.Now) + HelperClass.GetWorkDays(dtl, DateTime.Now);
                            paraminput = !when.Contains("alguns instantes") ? "Atualizado há " + when : "Atualizado";
                            break;
                        case "ENTREGUE":
                            paraminput = "Finalizado em " + paraminput;
                            break;
                        case "CODIGO":
                            // A code of 25 or more characters, or one containing "http", gives
                            // null.
                            paraminput = (paraminput.Length < 25 && !paraminput.Contains("http", StringComparison.OrdinalIgnoreCase) ? paraminput.ToUpper() : null);
                            return paraminput;
                        case "SHOWCODIGO":
                            // This adds a check for "=", so a code containing "=" can still have
                            // CODIGO text while SHOWCODIGO is false.
                            return (paraminput.Length < 25 && !paraminput.Contains("http", StringComparison.OrdinalIgnoreCase) && !paraminput.Contains("=", StringComparison.OrdinalIgnoreCase));
                        case "MAX20":
                            // Up to 20 characters are kept. Any longer text becomes empty.
                            if (paraminput.Length < 21)
                            {
                                paraminput = paraminput.ToUpper();
                            }
                            else
                                paraminput = "";
                            break;
                    }

                    // ENVIADO, ATUALIZADO, ENTREGUE, MAX20 and any unmatched parameter end here,
                    // upper-cased and trimmed.
                    return paraminput.ToUpper().Trim();
                }
            }
            catch (Exception ex)
            {
                // value is known to be non-null here because of the early null check.
                HelperClass.Log("ConvertObject: " + ex.Message + " = " + value.ToString());
            }

            // This is reached for an unmatched parameter on a tracker or event, or for a value of
            // any other type.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported; every call returns an empty string.
            return string.Empty;
        }
    }
}
