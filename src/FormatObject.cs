/*
 * Formats tracking data for display. A static table maps two-letter codes to Portuguese country
 * names. loadEmptyPackage gives a tracker with no real events a single placeholder status. Two
 * static helpers turn the gap between two timestamps into short Portuguese text. All instances
 * share the country table, which the constructor fills the first time any instance is made, so
 * getPaisName and the origin lookup in loadEmptyPackage depend on one having been constructed.
 * loadEmptyPackage changes the tracker it receives in place, while the time helpers need no
 * instance and return an empty string if anything inside them throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RennoTo.Helpers;

namespace RennoTo
{
    /// <summary>
    /// Holds no per-instance state; every member reads or writes the static tables or works only on
    /// its arguments.
    /// </summary>
    public sealed class FormatObject
    {

        /// <summary>
        /// Populating the table here means any construction, even one made only to call
        /// getPaisName, makes the shared lookup usable for all instances.
        /// </summary>
        public FormatObject()
        {
            FillCountry();
        }

        /// <summary>
        /// Keys are upper-case two-letter codes, so every lookup upper-cases its input before using
        /// it; the values are Portuguese country names.
        /// </summary>
        static Dictionary<string, string> Paises = new Dictionary<string, string>();
        static Dictionary<string, string> Siglas = new Dictionary<string, string>();


        /// <summary>
        /// Returns the country name for a code, matched without regard to case: "br" becomes "BR"
        /// and yields "Brasil". An unknown code gives an empty string. A null code makes ToUpper
        /// throw, which the catch also turns into an empty string, so callers never see an
        /// exception.
        /// </summary>
        public string getPaisName(string sigla)
        {

            try
            {
                if (Paises.ContainsKey(sigla.ToUpper()))
                {
                    return Paises[sigla.ToUpper()];
                }
            }
            catch 
            {

                return "";
            }

            return "";
        }

        /// <summary>
        /// Turns a named tracker with no usable events into one holding exactly one placeholder
        /// status, and sets updatestatus and LastNetUpdate. forceOk switches the placeholder text
        /// from the Portuguese waiting message to "Item pre-advice received" and marks the origin
        /// as "Brazil". A tracker with real events keeps them and only gets its status flag and
        /// timestamp changed.
        /// </summary>
        internal void loadEmptyPackage(TrackerViewObject toall, bool forceOk = false)
        {

            // The parameter is not passed by ref, so this replacement instance is visible only
            // inside this call and the caller's variable stays null.
            if (toall == null)
            {
                toall = new TrackerViewObject();
            }

          



            // Trackers without a name are left completely untouched, including updatestatus and
            // LastNetUpdate.
            if (!string.IsNullOrEmpty(toall.nome))
            {
                // The placeholder path runs when there are no events, or when the current situacao
                // holds the "tap here to check" prompt, compared without regard to case. In the
                // second case the existing first event is rewritten rather than a new one created.
                if (toall.objetos.Count == 0 || toall.situacao.Contains("toque aqui para verificar", StringComparison.OrdinalIgnoreCase))
                {

                    StatusObject s = null;

                    if (!toall.objetos.Any())
                    {
                        // The timestamp is the current local time formatted as "dd/MM/yyyy HH:mm",
                        // for example "05/03/2024 14:07".
                        s = new StatusObject(!forceOk ? "Aguardando cadastro no sistema ou primeira movimentação" : "Item pre-advice received", DateTime.Now.ToString("dd/MM/yyyy HH:mm"), forceOk ? "Brazil" : "", "", 0, 0);
                    }
                    else
                    {
                        // Reuses the first existing event object and overwrites its text and
                        // origin, so any other events are dropped when the list is rebuilt below.
                        s = toall.objetos[0];

                        s.situacao = !forceOk ? "Aguardando cadastro no sistema ou primeira movimentação" : "Item pre-advice received";
                        s.origem = forceOk ? "Brazil" : "";
                    }

                    // Looks up the origin country from the code's last two characters. A code
                    // ending in "cn" is upper-cased to "CN" and gives "China". A key missing from
                    // the table, or a code shorter than two characters, throws. The empty catch
                    // swallows that, leaving the origin set above.
                    try
                    {
                        if (HelperClass.CheckCorreiosCode(toall.codigo))
                        {
                            string sigla = toall.codigo.Substring(toall.codigo.Length - 2, 2).ToLower();
                            s.origem = Paises[sigla.ToUpper()];
                        }
                    }
                    catch
                    {

                    }


                    // Wish-type trackers always get the fixed "Wishpost order generated" text and
                    // updatestatus 1, whatever forceOk is.
                    if (toall.type == Constants.WISH)
                    {
                        s.Situacao = "Wishpost order generated";
                        // Both the Situacao and situacao properties are set to the same text, so
                        // either one can be read afterwards.
                        s.situacao = s.Situacao;
                        toall.updatestatus = 1;
                    }
                    else
                    {
                        // For other types, updatestatus is 2 for the plain waiting state and 1
                        // when forceOk is set.
                        if (!forceOk)
                        {
                            toall.updatestatus = 2;
                        }
                        else
                        {
                            toall.updatestatus = 1;
                        }

                        // Sets the placeholder text again so both properties match even when the
                        // event was reused from the existing list.
                        s.Situacao = !forceOk ? "Aguardando cadastro no sistema ou primeira movimentação" : "Item pre-advice received";
                        s.situacao = s.Situacao;
                    }

                    



                    // Replaces the event list with a one-element list, so the tracker ends up with
                    // exactly one status entry.
                    toall.objetos = new System.Collections.Generic.List<StatusObject>() { s };
                    // LastNetUpdate is set one hour ahead of the current local time, for example
                    // 15:07 when called at 14:07.
                    toall.LastNetUpdate = DateTime.Now.AddHours(1);
                    return;
                }
                else
                {
                    // Real events exist, so only the status flag and timestamp change. The flag is
                    // 1 with forceOk and 2 without.
                    toall.updatestatus = forceOk ? 1 : 2;
                    toall.objetos = toall.objetos;
                    toall.LastNetUpdate = DateTime.Now.AddHours(1);
                }
            }
        }

        /// <summary>
        /// Formats ldt minus fdt as compact text. 1 day 2 h 5 min gives "1d 2h 5m", 0 days 3 h 7
        /// min gives "3h 7m", and 45 min gives "45 min". Under one minute gives "alguns instantes".
        /// </summary>
        internal static string getUpdateMsg(DateTime fdt, DateTime ldt)
        {
            try
            {

                // These are the TimeSpan components, not totals: Hours stays in 0–23 and Minutes
                // in 0–59 for a positive span. For a negative span, when ldt is earlier than fdt,
                // they are negative.
                int Horas = (ldt - fdt).Hours;
                int Minutos = (ldt - fdt).Minutes;
                int Dias = (ldt - fdt).Days;

                string ret;

                // Negative day counts come from an ldt more than a day before fdt. They fail the
                // Dias == 0 test and fall through to "alguns instantes...".
                if (Dias < 1)
                {
                    if (Dias == 0)
                    {
                        // With zero days and zero hours only the minutes remain. A span a few
                        // minutes in the past has negative Minutes and also produces "alguns
                        // instantes".
                        if (Horas <= 0)
                        {
                            if ((ldt - fdt).Minutes <= 0)
                            {
                                ret = "alguns instantes";
                            }
                            else
                            {
                                int mins = (ldt - fdt).Minutes;

                                ret = mins.ToString() + " min";
                            }
                        }
                        else
                        {
                            ret = (Horas + "h " + Minutos + "m");
                        }

                    }
                    else
                    {
                        ret = "alguns instantes...";
                    }
                }
                else
                {
                    // Whole days, hours and minutes are always shown together here; seconds are
                    // ignored, so 1 day 0 h 0 min 50 s prints "1d 0h 0m".
                    ret = (Dias + "d " + Horas + "h " + Minutos + "m");
                }

                return ret;
            }
            catch
            {
                return "";

            }
        }
        /// <summary>
        /// Gives a coarser wording that reports only the largest unit. 2 days 5 h gives "2 dias", 1
        /// day 23 h gives "1 dia", 1 h 50 min gives "1 hora", 5 h gives "5 horas" and 12 min gives
        /// "12 minutos".
        /// </summary>
        internal static string getUpdateMsgBasic(DateTime fdt, DateTime ldt)
        {
            try
            {

                int Horas = (ldt - fdt).Hours;
                int Minutos = (ldt - fdt).Minutes;
                int Dias = (ldt - fdt).Days;

                string ret;

                // Dias <= 1 also admits any negative day count, which fails Dias == 0 and so
                // returns "1 dia".
                if (Dias <= 1)
                {
                    if (Dias == 0)
                    {
                        // Exactly one hour, Horas == 1, gets the singular "1 hora"; zero or
                        // negative hours fall through to the minutes branch.
                        if (Horas <= 1)
                        {
                            if (Horas != 1)
                            {
                                // Zero or negative minutes, including spans slightly in the past,
                                // read as "alguns instantes".
                                if ((ldt - fdt).Minutes <= 0)
                                {
                                    ret = "alguns instantes";
                                }
                                else
                                {

                                    int mins = (ldt - fdt).Minutes;

                                    ret = mins.ToString() + " minutos";
                                }
                            }
                            else
                            {
                                ret = "1 hora";
                            }
                        }
                        else
                        {
                            ret = (Horas + " horas");
                        }

                    }
                    else
                    {
                        ret = "1 dia";
                    }
                }
                else
                {
                    // Only the day count is kept; hours and minutes are dropped, so 3 days 23 h
                    // reads "3 dias".
                    ret = (Dias + " dias");
                }

                return ret;
            }
            catch
            {
                return "";

            }
        }

        /// <summary>
        /// Fills the shared country table with code-to-name pairs.
        /// </summary>
        private void FillCountry()
        {

            // Dictionary.Add throws on a duplicate key. This guard means a second construction
            // skips the fill instead of re-adding keys already present.
            if (!Paises.Any())
            {

                Paises.Add("AF", "Afeganistão");
                Paises.Add("ZA", "África do Sul");
                Paises.Add("AL", "Albânia");
                Paises.Add("DE", "Alemanha");
                Paises.Add("AD", "Andorra");
                Paises.Add("AO", "Angola");
                Paises.Add("AI", "Anguilla");
                Paises.Add("AQ", "Antártida");
                Paises.Add("AG", "Antígua e Barbuda");
                Paises.Add("AN", "Antilhas Holandesas");
                Paises.Add("SA", "Arábia Saudita");
                Paises.Add("DZ", "Argélia");
                Paises.Add("AR", "Argentina");
                Paises.Add("AM", "Armênia");
                Paises.Add("AW", "Aruba");
                Paises.Add("AU", "Austrália");
                Paises.Add("AT", "Áustria");
                Paises.Add("AZ", "Azerbaijão");
                Paises.Add("BS", "Bahamas");
                Paises.Add("BH", "Bahrein");
                Paises.Add("BD", "Bangladesh");
                Paises.Add("BB", "Barbados");
                Paises.Add("BY", "Belarus");
                Paises.Add("BE", "Bélgica");
                Paises.Add("BZ", "Belize");
                Paises.Add("BJ", "Benin");
                Paises.Add("BM", "Bermudas");
                Paises.Add("BO", "Bolívia");
                Paises.Add("BA", "Bósnia-Herzegóvina");
                Paises.Add("BW", "Botsuana");
                Paises.Add("BR", "Brasil");
                Paises.Add("BN", "Brunei");
                Paises.Add("BG", "Bulgária");
                Paises.Add("BF", "Burkina Fasso");
                Paises.Add("BI", "Burundi");
                Paises.Add("BT", "Butão");
                Paises.Add("CV", "Cabo Verde");
                Paises.Add("CM", "Camarões");
                Paises.Add("KH", "Camboja");
                Paises.Add("CA", "Canadá");
                Paises.Add("KZ", "Cazaquistão");
                Paises.Add("TD", "Chade");
                Paises.Add("CL", "Chile");
                Paises.Add("CN", "China");
                Paises.Add("CY", "Chipre");
                Paises.Add("SG", "Cingapura");
                Paises.Add("CO", "Colômbia");
                Paises.Add("CG", "Congo");
                Paises.Add("KP", "Coréia do Norte");
                Paises.Add("KR", "Coréia do Sul");
                Paises.Add("CI", "Costa do Marfim");
                Paises.Add("CR", "Costa Rica");
                Paises.Add("HR", "Croácia (Hrvatska)");
                Paises.Add("CU", "Cuba");
                Paises.Add("DK", "Dinamarca");
                Paises.Add("DJ", "Djibuti");
                Paises.Add("DM", "Dominica");
                Paises.Add("EG", "Egito");
                Paises.Add("SV", "El Salvador");
                Paises.Add("AE", "Emirados Árabes Unidos");
                Paises.Add("EC", "Equador");
                Paises.Add("ER", "Eritréia");
                Paises.Add("SK", "Eslováquia");
                Paises.Add("SI", "Eslovênia");
                Paises.Add("ES", "Espanha");
                Paises.Add("US", "Estados Unidos");
                Paises.Add("EE", "Estônia");
                Paises.Add("ET", "Etiópia");
                Paises.Add("FJ", "Fiji");
                Paises.Add("PH", "Filipinas");
                Paises.Add("FI", "Finlândia");
                Paises.Add("FR", "França");
                Paises.Add("GA", "Gabão");
                Paises.Add("GM", "Gâmbia");
                Paises.Add("GH", "Gana");
                Paises.Add("GE", "Geórgia");
                Paises.Add("GI", "Gibraltar");
                Paises.Add("GB", "Grã-Bretanha (Reino Unido, UK)");
                Paises.Add("GD", "Granada");
                Paises.Add("GR", "Grécia");
                Paises.Add("GL", "Groelândia");
                Paises.Add("GP", "Guadalupe");
                Paises.Add("GU", "Guam (Território dos Estados Unidos)");
                Paises.Add("GT", "Guatemala");
                Paises.Add("GG", "Guernsey");
                Paises.Add("GY", "Guiana");
                Paises.Add("GF", "Guiana Francesa");
                Paises.Add("GN", "Guiné");
                Paises.Add("GQ", "Guiné Equatorial");
                Paises.Add("GW", "Guiné-Bissau");
                Paises.Add("HT", "Haiti");
                Paises.Add("NL", "Holanda");
                Paises.Add("HN", "Honduras");
                Paises.Add("HK", "Hong Kong");
                Paises.Add("HU", "Hungria");
                Paises.Add("YE", "Iêmen");
                Paises.Add("BV", "Ilha Bouvet (Território da Noruega)");
                Paises.Add("IM", "Ilha do Homem");
                Paises.Add("CX", "Ilha Natal");
                Paises.Add("PN", "Ilha Pitcairn");
                Paises.Add("RE", "Ilha Reunião");
                Paises.Add("AX", "Ilhas Aland");
                Paises.Add("KY", "Ilhas Cayman");
                Paises.Add("CC", "Ilhas Cocos");
                Paises.Add("KM", "Ilhas Comores");
                Paises.Add("CK", "Ilhas Cook");
                Paises.Add("FO", "Ilhas Faroes");
                Paises.Add("FK", "Ilhas Falkland (Malvinas)");
                Paises.Add("GS", "Ilhas Geórgia do Sul e Sandwich do Sul");
                Paises.Add("HM", "Ilhas Heard e McDonald (Território da Austrália)");
                Paises.Add("MP", "Ilhas Marianas do Norte");
                Paises.Add("MH", "Ilhas Marshall");
                Paises.Add("UM", "Ilhas Menores dos Estados Unidos");
                Paises.Add("NF", "Ilhas Norfolk");
                Paises.Add("SC", "Ilhas Seychelles");
                Paises.Add("SB", "Ilhas Solomão");
                Paises.Add("SJ", "Ilhas Svalbard e Jan Mayen");
                Paises.Add("TK", "Ilhas Tokelau");
                Paises.Add("TC", "Ilhas Turks e Caicos");
                Paises.Add("VI", "Ilhas Virgens (Estados Unidos)");
                Paises.Add("VG", "Ilhas Virgens (Inglaterra)");
                Paises.Add("WF", "Ilhas Wallis e Futuna");
                Paises.Add("IN", "índia");
                Paises.Add("ID", "Indonésia");
                Paises.Add("IR", "Irã");
                Paises.Add("IQ", "Iraque");
                Paises.Add("IE", "Irlanda");
                Paises.Add("IS", "Islândia");
                Paises.Add("IL", "Israel");
                Paises.Add("IT", "Itália");
                Paises.Add("JM", "Jamaica");
                Paises.Add("JP", "Japão");
                Paises.Add("JE", "Jersey");
                Paises.Add("JO", "Jordânia");
                Paises.Add("KE", "Kênia");
                Paises.Add("KI", "Kiribati");
                Paises.Add("KW", "Kuait");
                Paises.Add("LA", "Laos");
                Paises.Add("LV", "Látvia");
                Paises.Add("LS", "Lesoto");
                Paises.Add("LB", "Líbano");
                Paises.Add("LR", "Libéria");
                Paises.Add("LY", "Líbia");
                Paises.Add("LI", "Liechtenstein");
                Paises.Add("LT", "Lituânia");
                Paises.Add("LU", "Luxemburgo");
                Paises.Add("MO", "Macau");
                Paises.Add("MK", "Macedônia (República Yugoslava)");
                Paises.Add("MG", "Madagascar");
                Paises.Add("MY", "Malásia");
                Paises.Add("MW", "Malaui");
                Paises.Add("MV", "Maldivas");
                Paises.Add("ML", "Mali");
                Paises.Add("MT", "Malta");
                Paises.Add("MA", "Marrocos");
                Paises.Add("MQ", "Martinica");
                Paises.Add("MU", "Maurício");
                Paises.Add("MR", "Mauritânia");
                Paises.Add("YT", "Mayotte");
                Paises.Add("MX", "México");
                Paises.Add("FM", "Micronésia");
                Paises.Add("MZ", "Moçambique");
                Paises.Add("MD", "Moldova");
                Paises.Add("MC", "Mônaco");
                Paises.Add("MN", "Mongólia");
                Paises.Add("ME", "Montenegro");
                Paises.Add("MS", "Montserrat");
                Paises.Add("MM", "Myanma");
                Paises.Add("NA", "Namíbia");
                Paises.Add("NR", "Nauru");
                Paises.Add("NP", "Nepal");
                Paises.Add("NI", "Nicarágua");
                Paises.Add("NE", "Níger");
                Paises.Add("NG", "Nigéria");
                Paises.Add("NU", "Niue");
                Paises.Add("NO", "Noruega");
                Paises.Add("NC", "Nova Caledônia");
                Paises.Add("NZ", "Nova Zelândia");
                Paises.Add("OM", "Omã");
                Paises.Add("PW", "Palau");
                Paises.Add("PA", "Panamá");
                Paises.Add("PG", "Papua-Nova Guiné");
                Paises.Add("PK", "Paquistão");
                Paises.Add("PY", "Paraguai");
                Paises.Add("PE", "Peru");
                Paises.Add("PF", "Polinésia Francesa");
                Paises.Add("PL", "Polônia");
                Paises.Add("PR", "Porto Rico");
                Paises.Add("PT", "Portugal");
                Paises.Add("QA", "Qatar");
                Paises.Add("KG", "Quirguistão");
                Paises.Add("CF", "República Centro-Africana");
                Paises.Add("CD", "República Democrática do Congo");
                Paises.Add("DO", "República Dominicana");
                Paises.Add("CZ", "República Tcheca");
                Paises.Add("RO", "Romênia");
                Paises.Add("RW", "Ruanda");
                Paises.Add("RU", "Rússia (antiga URSS) - Federação Russa");
                Paises.Add("EH", "Saara Ocidental");
                Paises.Add("VC", "Saint Vincente e Granadinas");
                Paises.Add("AS", "Samoa Americana");
                Paises.Add("WS", "Samoa Ocidental");
                Paises.Add("SM", "San Marino");
                Paises.Add("SH", "Santa Helena");
                Paises.Add("LC", "Santa Lúcia");
                Paises.Add("BL", "São Bartolomeu");
                Paises.Add("KN", "São Cristóvão e Névis");
                Paises.Add("MF", "São Martim");
                Paises.Add("ST", "São Tomé e Príncipe");
                Paises.Add("SN", "Senegal");
                Paises.Add("SL", "Serra Leoa");
                Paises.Add("RS", "Sérvia");
                Paises.Add("SY", "Síria");
                Paises.Add("SO", "Somália");
                Paises.Add("LK", "Sri Lanka");
                Paises.Add("PM", "St. Pierre and Miquelon");
                Paises.Add("SZ", "Suazilândia");
                Paises.Add("SD", "Sudão");
                Paises.Add("SE", "Suécia");
                Paises.Add("CH", "Suíça");
                Paises.Add("SR", "Suriname");
                Paises.Add("TJ", "Tadjiquistão");
                Paises.Add("TH", "Tailândia");
                Paises.Add("TW", "Taiwan");
                Paises.Add("TZ", "Tanzânia");
                Paises.Add("IO", "Território Britânico do Oceano índico");
                Paises.Add("TF", "Territórios do Sul da França");
                Paises.Add("PS", "Territórios Palestinos Ocupados");
                Paises.Add("TP", "Timor Leste");
                Paises.Add("TG", "Togo");
                Paises.Add("TO", "Tonga");
                Paises.Add("TT", "Trinidad and Tobago");
                Paises.Add("TN", "Tunísia");
                Paises.Add("TM", "Turcomenistão");
                Paises.Add("TR", "Turquia");
                Paises.Add("TV", "Tuvalu");
                Paises.Add("UA", "Ucrânia");
                Paises.Add("UG", "Uganda");
                Paises.Add("UY", "Uruguai");
                Paises.Add("UZ", "Uzbequistão");
                Paises.Add("VU", "Vanuatu");
                Paises.Add("VA", "Vaticano");
                Paises.Add("VE", "Venezuela");
                Paises.Add("VN", "Vietnã");
                Paises.Add("ZM", "Zâmbia");
                Paises.Add("ZW", "Zimbábue");
            }

        }




    }
}
