/*
 * Defines two view-model types around a list of status rows. StatusObject is one row: its setters
 * normalise the status text (upper-cased unless it contains "http"), trim and parse the date into
 * odate, and look up status, colour and icon through App.PL, but only once App.PL and
 * RemoteItemsPage.remoteItemsPage are both non-null. TrackerViewObject owns a list of rows.
 * Assigning objetos sorts and deduplicates the list except for Constants.CORREIOS, and then
 * UpdateDates takes firstDate, lastDate and situacao from the two ends of the list. The situacao
 * setter in turn rebuilds LOCAL, LASTHOURSHORT and DETAILSDTUPDATE. UpdateBasic and UpdateAll
 * merge another instance into this one, and most setters go through SetProperty from
 * Helpers.BaseViewModelNotify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RennoTo.Helpers;
using RennoTo.Views;

namespace RennoTo
{
    [Serializable]
    public class StatusObject
    {
        /// <summary>
        /// _situacaoTranslate holds an optional translated text. _Situacao is the display text that
        /// the isTranslate setter fills from either the translation or situacao.
        /// </summary>
        private string _situacaoTranslate;
        private bool _isTranslate;
        private string _Situacao;

        /// <summary>
        /// situacao is set first so the status lookup sees the trimmed, upper-cased text. data is
        /// then parsed into odate. A null status text makes situacao read as "", and null or empty
        /// origem and destino become "" so ShowOrigem and ShowDestino never see null.
        /// </summary>
        public StatusObject(string _situacao, string _data, string _origem = "", string _destino = "", double latitude = 0, double longitude = 0)
        {
            if (_situacao != null)
            {
                situacao = _situacao.Trim();
            }
            ShowTimeLine = true;
            // Lookups run only when both statics are non-null; otherwise status stays 0.
            if (App.PL != null && RemoteItemsPage.remoteItemsPage != null)
            {
                _status = App.PL.GetStatus(situacao);
            }
            data = _data;
            this.latitude = latitude;
            this.longitude = longitude;
            if (!string.IsNullOrEmpty(_destino))
            {
                destino = _destino;
            }
            else
            {
                destino = "";
            }
            if (!string.IsNullOrEmpty(_origem))
            {
                origem = _origem;
            }
            else
            {
                origem = "";
            }
        }

        public string icon
        {
            // Returns null until both statics exist, so any binding must tolerate a missing icon.
            get { return (App.PL != null && RemoteItemsPage.remoteItemsPage != null) ? App.PL.GetStatusIcon(status) : null; }
        }
        public string situacaoTranslate
        {
            get { return _situacaoTranslate; }
            set
            {
                _situacaoTranslate = value;
            }
        }
        /// <summary>
        /// Setting this rebuilds Situacao. True with a non-empty translation shows the translation.
        /// Otherwise it shows situacao, or a single space when situacao is empty. Either text is
        /// upper-cased unless it contains "http" in any letter case, in which case it keeps its
        /// case.
        /// </summary>
        public bool isTranslate
        {
            get { return _isTranslate; }
            set
            {
                _isTranslate = value;
                situacaoTranslate = situacaoTranslate;
                if (isTranslate && !string.IsNullOrEmpty(situacaoTranslate))
                {
                    Situacao = !situacaoTranslate.Contains("http", StringComparison.OrdinalIgnoreCase) ? situacaoTranslate.ToUpper() : situacaoTranslate;
                }
                else
                {
                    Situacao = !string.IsNullOrEmpty(situacao) ? !situacao.Contains("http", StringComparison.OrdinalIgnoreCase) ? situacao.ToUpper() : situacao : " ";
                }
            }
        }
        /// <summary>
        /// The getter can write. When _Situacao is empty or the single-space placeholder, it sets
        /// isTranslate to false, which refills _Situacao from situacao. It then returns _Situacao
        /// if that now holds real text and situacao otherwise, so callers get "" rather than " "
        /// when no status text exists.
        /// </summary>
        public string Situacao
        {
            get
            {
                if (string.IsNullOrEmpty(_Situacao) || _Situacao == " ")
                {
                    isTranslate = false;
                }
                return !string.IsNullOrEmpty(_Situacao) && _Situacao != " " ? _Situacao : situacao;
            }
            set { _Situacao = value; }
        }
        /// <summary>
        /// The getter turns null into "". The setter skips a value equal to the stored one and
        /// upper-cases new text unless it contains "http". It then refreshes status by looking up
        /// the value as passed, before upper-casing.
        /// </summary>
        public string situacao
        {
            get { return _situacao != null ? _situacao : ""; }
            set
            {
                if (_situacao != value) // guard to save updates
                {
                    _situacao = !value.Contains("http", StringComparison.OrdinalIgnoreCase) ? value.ToUpper() : value;
                    if (App.PL != null && RemoteItemsPage.remoteItemsPage != null)
                    {
                        _status = App.PL.GetStatus(value);
                    }
                }
            }
        }
        /// <summary>
        /// At most 19 characters are kept for parsing into odate, and once parsing succeeds only 16
        /// are kept for display. A 25-character value is cut to 19, parsed, then cut to 16; an
        /// 18-character value is parsed whole and then cut to 16. On a parse failure the error is
        /// logged, _data keeps up to 19 characters and odate keeps its previous value. Empty or
        /// null input falls back to the current time minus one hour.
        /// </summary>
        public string data
        {
            get { return _data; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length > 19)
                    {
                        _data = value.Substring(0, 19);
                    }
                    else
                    {
                        _data = value;
                    }
                    try
                    {
                        odate = HelperClass.ConvertDateD(_data);
                        if (value.Length > 16)
                        {
                            _data = value.Substring(0, 16);
                        }
                    }
                    catch (Exception e)
                    {
                        HelperClass.Log("Set ODate Fail: " + e.Message + " : " + _data);
                    }
                }
                else
                {
                    DateTime dtemp = DateTime.Now;
                    dtemp = dtemp.AddHours(-1);
                    _data = dtemp.ToString("dd/MM/yyyy HH:mm"); ;
                    odate = HelperClass.ConvertDateD(_data);
                }
            }
        }
        public string origem { get; set; }
        public string destino { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public DateTime odate { get; private set; }
        /// <summary>
        /// A year of 1 means odate still holds default(DateTime), so assigning data to itself
        /// re-runs the setter to try the parse again. The result is then formatted as day and short
        /// month, a newline, then hours and minutes.
        /// </summary>
        public string DATAHORALINE
        {
            get
            {
                if (odate.Year == 1)
                {
                    data = data;
                }
                return odate.ToString("d MMM") + "\n" + odate.ToString("HH:mm");
            }
        }
        public int status { get { return _status; } }
        public bool ShowTimeLine
        {
            get; set;
        }
        private string _statuscolor { get; set; }
        /// <summary>
        /// The lookup result is cached once it is non-empty. An empty result, for example one read
        /// before the statics exist, is retried on later reads. A non-empty value set directly is
        /// kept and never replaced by a lookup.
        /// </summary>
        public string statuscolor
        {
            get
            {
                if (string.IsNullOrEmpty(_statuscolor) && App.PL != null && RemoteItemsPage.remoteItemsPage != null)
                {
                    _statuscolor = App.PL.GetStatusColor(status);
                }
                return _statuscolor;
            }
            set
            {
                _statuscolor = value;
            }
        }
        private int _status { get; set; }
        private string _situacao { get; set; }
        private string _data { get; set; }

        /// <summary>
        /// Text of two characters or fewer counts as absent, so both "" and "-" give false.
        /// </summary>
        public bool ShowOrigem
        {
            get
            {
                return !string.IsNullOrEmpty(origem) && origem.Length > 2;
            }
        }
        public bool ShowDestino
        {
            get
            {
                return !string.IsNullOrEmpty(destino) && destino.Length > 2;
            }
        }
    }

    [Serializable]
    public class TrackerViewObject : Helpers.BaseViewModelNotify
    {
        public int errors { get; set; } = 0;
        public bool CanTranslate { get; set; }
        public string url { get; set; }
        public bool ShowLocal { get; set; } = false;
        private string _local;
        /// <summary>
        /// ShowLocal is recomputed only when the value changes. It is true for text longer than two
        /// characters.
        /// </summary>
        public string LOCAL
        {
            get
            {
                return _local;
            }
            internal set
            {
                if (_local != value)
                {
                    ShowLocal = !string.IsNullOrEmpty(value) && value.Length > 2;
                    SetProperty(ref _local, value);
                }
            }
        }
        /// <summary>
        /// Formats LastNetUpdate, so after the type setter resets that value to default(DateTime)
        /// this reads "00:00".
        /// </summary>
        public string LASTUPDHOUR { get { return LastNetUpdate.ToString("HH:mm"); } }
        private string _lasthour;
        public string LASTHOUR { get { return _lasthour; } private set { SetProperty(ref _lasthour, value); } }

        /// <summary>
        /// 7 and 8 are the same pair that LOCAL, DETAILSDTUPDATE, DETAILSDTFIRST, LASTHOUR and
        /// idaysago test to choose their alternate texts and dates.
        /// </summary>
        public bool IsDelivered
        {
            get
            {
                return status == 7 || status == 8;
            }
        }

        public int OS { get { return 2; } }
        private string _icon;
        /// <summary>
        /// Falls back to "box" while nothing is stored. In this class, a value is written only by
        /// the statuscolor getter.
        /// </summary>
        public string icon
        {
            get
            {
                if (!string.IsNullOrEmpty(_icon))
                {
                    return _icon;
                }
                return "box";
            }
            private set { SetProperty(ref _icon, value); }
        }
        private string _nome;
        /// <summary>
        /// Names of zero or one character read as "", and longer names read upper-cased. The stored
        /// value keeps its original case.
        /// </summary>
        public string nome
        {
            get
            {
                return _nome != null && _nome.Length > 1 ? _nome.ToUpper() : "";
            }
            set
            {
                SetProperty(ref _nome, value);
            }
        }

        private bool _Updating;
        public bool Updating
        {
            get { return _Updating; }
            set
            {
                SetProperty(ref _Updating, value);
            }
        }
        private string _WasUpdatedColor;
        public string WasUpdatedColor
        {
            get { return "#00FFFFFF"; }
            set
            {
                _WasUpdatedColor = value;
            }
        }

        private bool _WasUpdate;
        /// <summary>
        /// Each assignment is logged when codigo is set, even an assignment that repeats the
        /// current value.
        /// </summary>
        public bool WasUpdate
        {
            get { return _WasUpdate; }
            set
            {
                if (!string.IsNullOrEmpty(codigo))
                {
                    HelperClass.Log("Set WasUpdate: " + codigo + " -> " + value);
                }
                SetProperty(ref _WasUpdate, value);
            }
        }
        private string _situacao;

        /// <summary>
        /// When nothing is stored, the first row's Situacao is cached in _situacao and returned. A
        /// single space stands for no text, both when the row text is empty and when there are no
        /// rows. Because of the cache, later row changes show here only after situacao is assigned
        /// again.
        /// </summary>
        public string situacao
        {
            get 
            {
                if (!string.IsNullOrEmpty(_situacao))
                {
                    return _situacao;
                }
                else
                {
                    if (objetos != null && objetos.Any())
                    {
                        _situacao = objetos[0].Situacao;
                        if (!string.IsNullOrEmpty(_situacao))
                        {
                            return _situacao;
                        }
                        else
                        {
                            return " ";
                        }
                    }
                    else
                    {
                        return " ";
                    }
                }
            }
            // A null value skips the lookup and storage but still rebuilds LOCAL and
            // DETAILSDTUPDATE from the current rows and dates. firstDate and lastDate must already
            // be set, which is why UpdateDates assigns them first. If either parse throws, the
            // catch leaves both texts at their previous values.
            set
            {
                if (value != null)
                {
                    if (App.PL != null && RemoteItemsPage.remoteItemsPage != null)
                    {
                        status = App.PL.GetStatus(value.ToUpper());
                        statuscolor = App.PL.GetStatusColor(status);
                    }
                    SetProperty(ref _situacao, value.ToUpper());
                    try
                    {
                        if (objetos.Any())
                        {
                            DateTime date = objetos[0].odate;
                            LASTHOURSHORT = date.ToString("d MMM") + "\n" + date.ToString("HH:mm");
                        }
                    }
                    catch { }
                }
                try
                {
                    DateTime firstdateformated = HelperClass.ConvertDateD(firstDate);
                    DateTime lastdateformated = HelperClass.ConvertDateD(lastDate);
                    if (status != 7 && status != 8)
                    {
                        // Picks the newest row's destino, falling back to its origem. If the pick
                        // is shorter than 3 characters, it picks again with origem first. With
                        // destino "AB" and origem "XYZ", "AB" is too short and LOCAL becomes
                        // "XYZ".
                        string loctmp = (objetos.Any() ? !string.IsNullOrEmpty(objetos[0].destino) ? objetos[0].destino : (!string.IsNullOrEmpty(objetos[0].origem) ? objetos[0].origem : "") : "");
                        if (loctmp.Length < 3)
                        {
                            loctmp = (objetos.Any() ? !string.IsNullOrEmpty(objetos[0].origem) ? objetos[0].origem : (!string.IsNullOrEmpty(objetos[0].destino) ? objetos[0].destino : ""):"");
                        }
                        LOCAL = loctmp != null ? !loctmp.Contains("http", StringComparison.OrdinalIgnoreCase) ? loctmp.ToUpper() : loctmp : "";
                    }
                    else
                    {
                        // When the first and last events are more than 60 minutes apart, the span
                        // text plus GetWorkDays output is used. A shorter span shows the raw
                        // lastDate string instead.
                        if ((lastdateformated - firstdateformated).TotalMinutes > 60)
                        {
                            LOCAL = "Finalizado em " + FormatObject.getUpdateMsgBasic(firstdateformated, lastdateformated) + HelperClass.GetWorkDays(firstdateformated, lastdateformated);
                        }
                        else
                        {
                            LOCAL = "Finalizado em " + lastDate;
                        }
                    }
                    if (status != 7 && status != 8)
                    {
                        string temp = FormatObject.getUpdateMsgBasic(lastdateformated, DateTime.Now) + HelperClass.GetWorkDays(lastdateformated, DateTime.Now);
                        // Any text containing "alguns instantes" becomes an empty string.
                        // Otherwise status 0 gets the "Adicionado" wording and every other status
                        // gets "Atualizado".
                        DETAILSDTUPDATE = !temp.Contains("alguns instantes") ? (status != 0 ? "Atualizado há " + temp : "Adicionado há " + temp) : "";
                    }
                    else
                    {
                        string msg = "";
                        // Applies the same 60-minute rule as LOCAL above, falling back to a fixed
                        // text for a shorter span.
                        if ((lastdateformated - firstdateformated).TotalMinutes > 60)
                        {
                            msg = "Entregue em " + FormatObject.getUpdateMsgBasic(firstdateformated, lastdateformated) + HelperClass.GetWorkDays(firstdateformated, lastdateformated);
                        }
                        else
                        {
                            msg = "Rastreio Finalizado";
                        }
                        DETAILSDTUPDATE = msg;
                    }
                }
                catch { }
            }
        }
        private List<StatusObject> _objetos;

        /// <summary>
        /// The getter creates the list on first read, so it never returns null, and the setter
        /// ignores null. Rows of any type other than Constants.CORREIOS are copied, sorted newest
        /// odate first and passed through Distinct with StatusCompare, which keeps the first of any
        /// rows it treats as equal. Constants.CORREIOS lists are stored as given, so they must
        /// already be newest first. If sorting or comparing throws, the unsorted list is stored
        /// instead. UpdateDates runs in both cases.
        /// </summary>
        public List<StatusObject> objetos
        {
            get
            {
                if (_objetos == null)
                {
                    _objetos = new List<StatusObject>();
                }
                return _objetos;
            }
            set
            {
                if (value != null)
                {
                    try
                    {
                        List<StatusObject> temp = type != Constants.CORREIOS ? new List<StatusObject>(value.OrderByDescending(o => o.odate).Distinct(new StatusCompare())) : value;
                        SetProperty(ref _objetos, temp);
                        UpdateDates();
                    }
                    catch
                    {
                        SetProperty(ref _objetos, value);
                        UpdateDates();
                    }
                    
                }
            }
        }
        /// <summary>
        /// Assumes index 0 is the newest row and the last index the oldest, the order the objetos
        /// setter produces. Dates are set first because the situacao setter reads them. situacao
        /// then drives status, LOCAL and DETAILSDTUPDATE. The per-row pass follows, and finally
        /// status and type_icon are looked up again and LASTHOUR is built. Any exception is logged
        /// and skips the remaining steps.
        /// </summary>
        internal void UpdateDates()
        {
            try
            {
                if (_objetos == null || !_objetos.Any())
                {
                    return;
                }

                if (_objetos != null && _objetos.Any())
                {
                    firstDate = _objetos[_objetos.Count - 1].data;
                    lastDate = _objetos[0].data;
                }
                else
                {
                    firstDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                    lastDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                }
                // A lone Constants.CORREIOS row has translation switched off, which resets its
                // Situacao to the original text before it is read below.
                if (type == Constants.CORREIOS && _objetos.Count == 1)
                {
                    _objetos[0].isTranslate = false;
                }

                // Uses the row's display text unless it is empty or the single-space placeholder.
                situacao = !string.IsNullOrEmpty(_objetos[0].Situacao) && _objetos[0].Situacao != " " ? _objetos[0].Situacao : _objetos[0].situacao;
                IgnoreCorreiosCheck = AppSettings.get<bool>("IgnoreCorreiosCheck", false);


                statuscolor = _objetos[0].statuscolor;

                int count = 0;
                // Rows whose odate is still at year 1 get another parse attempt. ShowTimeLine is
                // true for every row but the last: with 3 rows, counts 0 and 1 give true and count
                // 2 gives false.
                foreach (StatusObject sobj in _objetos)
                {
                    if (sobj.odate.Year == 1)
                    {
                        sobj.data = sobj.data;
                    }
                    sobj.ShowTimeLine = count != _objetos.Count - 1;
                    count++;
                }

                if (App.PL != null && RemoteItemsPage.remoteItemsPage != null)
                {
                    status = App.PL.GetStatus(situacao);
                    type_icon = App.PL.GetIcon(_type);
                }
                DisableAlerts = false;
                // Uses the newest date when RemoteItemsPage.SortOrder is true or status is 7 or 8,
                // and the oldest otherwise, the same choice idaysago makes.
                DateTime last = HelperClass.ConvertDateD(RemoteItemsPage.SortOrder || status == 7 || status == 8 ? lastDate : firstDate);
                LASTHOUR = last.ToString("d MMM") + "\n" + last.ToString("HH:mm"); ;
            }
            catch (Exception e)
            {
                HelperClass.Log("CorreiosObject.UpdateData(): " + e.Message + " - " + e.StackTrace);
            }
        }
        private string _countryName { get; set; }
        /// <summary>
        /// For other statuses, no rows or status 0 give the waiting text, and anything else gives
        /// the span from the oldest row's odate to now. For status 7 or 8, it shows the raw
        /// lastDate string, or just "Finalizado" when that is empty.
        /// </summary>
        public string DETAILSDTFIRST
        {
            get
            {
                if (status != 7 && status != 8)
                {
                    if (_objetos != null && _objetos.Any())
                    {
                        DateTime firstEventDate = _objetos[_objetos.Count - 1].odate;
                        string date = FormatObject.getUpdateMsg(firstEventDate, DateTime.Now) + HelperClass.GetWorkDays(firstEventDate, DateTime.Now);
                        if (status == 0)
                        {
                            return "Aguardando cadastro no sistema";
                        }
                        else
                        {
                            return "Em trânsito há " + date;
                        }
                    }
                    else
                    {
                        return "Aguardando cadastro no sistema";
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(lastDate))
                    {
                        return "Finalizado em " + lastDate;
                    }
                    else
                    {
                        return "Finalizado";
                    }
                }
            }
        }
        private string _DETAILSDTUPDATE;

        public string DETAILSDTUPDATE
        {
            get { return _DETAILSDTUPDATE; }
            private set
            {
                SetProperty(ref _DETAILSDTUPDATE, value);
            }
        }
        private string _LASTHOURSHORT;
        public string LASTHOURSHORT
        {
            get { return _LASTHOURSHORT; }
            private set
            {
                SetProperty(ref _LASTHOURSHORT, value);
            }
        }
        private string _lastDate;

        public string lastDate
        {
            get { return _lastDate; }
            set
            {
                SetProperty(ref _lastDate, value);
            }
        }
        private string _firstDate;

        public string firstDate
        {
            get { return _firstDate; }
            set
            {
                SetProperty(ref _firstDate, value);
            }
        }
        public string remetente { get; set; }

        private int _status;

        private string _type_icon;

        public string type_icon
        {
            get { return _type_icon; }
            set
            {
                SetProperty(ref _type_icon, value);
            }
        }
        private string _country;

        /// <summary>
        /// Recomputed on every read from codigo, or from NextCodigo when codigo fails
        /// CheckCorreiosCode; _country is not consulted. The last two characters form the file
        /// name, so a code ending "XY" gives "country_xy.png". If neither code qualifies, the
        /// result is an empty string.
        /// </summary>
        public string country
        {
            get
            {
                string country = string.Empty;
                string cCountry = HelperClass.CheckCorreiosCode(codigo) ? codigo.Substring(codigo.Length - 2, 2) : HelperClass.CheckCorreiosCode(NextCodigo) ? NextCodigo.Substring(NextCodigo.Length - 2, 2) : "";
                if (!string.IsNullOrEmpty(cCountry))
                { 
                    country = "country_" + cCountry.ToLower() + ".png";
                }
                return country;
            }

        }
        /// <summary>
        /// Only the situacao setter and UpdateDates change this, both through the status lookup.
        /// </summary>
        public int status
        {
            get
            {
                return _status;
            }
            private set { SetProperty(ref _status, value); }
        }
        public string cookie { get; set; }
        private string _type_name;
        public string type_name
        {
            get
            {
                // Looked up from type on first read once the statics exist. An empty result is
                // retried on later reads.
                if (string.IsNullOrEmpty(_type_name) && App.PL != null && RemoteItemsPage.remoteItemsPage != null)
                {
                    _type_name = App.PL.GetName(type);
                }
                return _type_name;
            }
            set
            {
                SetProperty(ref _type_name, value.Trim());
            }
        }
        public string countryName
        {
            get
            {
                return _countryName;
            }
        }
        private int _type;
        /// <summary>
        /// Changing from one non-zero type to another resets LastNetUpdate to default(DateTime);
        /// the first assignment from 0 leaves it alone. Icon and name are looked up for the new
        /// value before it is stored.
        /// </summary>
        public int type
        {
            get { return this._type; }
            set
            {
                if (_type != 0 && _type != value)
                {
                    LastNetUpdate = new DateTime();
                }
                if (App.PL != null && RemoteItemsPage.remoteItemsPage != null)
                {
                    type_icon = App.PL.GetIcon(value);
                    type_name = App.PL.GetName(value);
                }
                SetProperty(ref _type, value);
            }
        }
        private string _codigo;
        /// <summary>
        /// The getter returns null for an empty code, and null values are ignored. A trimmed value
        /// that CheckCorreiosCode accepts is stored upper-cased, and its last two characters feed
        /// getPaisName for countryName and the country file name stored in _country. If that lookup
        /// throws, the code stays stored but countryName and _country keep their earlier values.
        /// Any other value is stored trimmed, with countryName cleared.
        /// </summary>
        public string codigo
        {
            get
            {
                return !string.IsNullOrEmpty(_codigo) ? _codigo : null;
            }

            set
            {

                if (value != null && _codigo != value)
                {
                    string country = null;
                    if (HelperClass.CheckCorreiosCode(value.Trim()))
                    {
                        SetProperty(ref _codigo, value.ToUpper().Trim());
                        try
                        {
                            string cCountry = HelperClass.CheckCorreiosCode(_codigo) ? codigo.Substring(_codigo.Length - 2, 2) : !string.IsNullOrEmpty(NextCodigo) ? NextCodigo.Substring(NextCodigo.Length - 2, 2) : "";
                            _countryName = new FormatObject().getPaisName(_codigo.Substring(_codigo.Length - 2, 2).ToLower());
                            country = "country_" + cCountry.ToLower() + ".png";
                            SetProperty(ref _country, country);
                        }
                        catch
                        {
                            country = "";
                        }
                    }
                    else
                    {
                        SetProperty(ref _codigo, value.Trim());
                        _countryName = "";
                    }
                }
            }
        }
        /// <summary>
        /// True only when both instances hold exactly one row and those rows' situacao texts match
        /// ignoring case. Any exception, such as a null argument, gives false.
        /// </summary>
        public bool IsWaitingPost(TrackerViewObject upd)
        {
            try
            {
                if (upd.objetos.Count == 1 && objetos.Count == 1 && objetos[0].situacao.Equals(upd.objetos[0].situacao, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Copies state from old into this instance. type is copied before objetos because the
        /// objetos setter branches on type. The rows are taken from old unless this instance
        /// already has rows, the counts match and IsWaitingPost is true. In that case, and when old
        /// has no rows, the current list is assigned back to itself so the setter re-sorts it and
        /// reruns UpdateDates. NextCodigo is filled from old only when empty here.
        /// </summary>
        internal void UpdateBasic(TrackerViewObject old)
        {
            codigo = old.codigo;
            errors = old.errors;
            bool NoUpdate = IsWaitingPost(old);
            DisableAlerts = old.DisableAlerts;
            type = old.type;
            if (string.IsNullOrEmpty(NextCodigo))
            {
                NextCodigo = old.NextCodigo;
            }
            Descricao = old.Descricao;
            situacao = old.situacao;
            if (old.objetos.Any())
            {
                if(!objetos.Any() || objetos.Count != old.objetos.Count || !NoUpdate)
                {
                    objetos = old.objetos;
                }
                else
                {
                    objetos = objetos;
                }
            }
            else
            {
                objetos = objetos;
            }
            // The cookie is copied only when neither IsCpf nor IsCnpj accepts it.
            if (!HelperClass.IsCpf(old.cookie) && !HelperClass.IsCnpj(old.cookie))
            {
                cookie = old.cookie;
            }
            url = old.url;
            // Quotes are stripped and the rest lower-cased, so a Tracker of "'Abc'" becomes "abc".
            Tracker = old.Tracker != null ? old.Tracker.Replace("\"", string.Empty).Replace("'", string.Empty).ToLower() : null;
            if (!string.IsNullOrEmpty(old.Descricao))
            {
                Descricao = old.Descricao;
            }
            if (!string.IsNullOrEmpty(old.Info))
            {
                Info = old.Info;
            }
            updatestatus = old.updatestatus;
            LastNetUpdate = old.LastNetUpdate;
            Updating = old.Updating;
            // WasUpdate is copied only when true, so this merge can set the flag but never clear
            // it.
            if (old.WasUpdate)
            {
                WasUpdate = old.WasUpdate;
            }
        }
        /// <summary>
        /// Performs the same merge as UpdateBasic, with upd as the source.
        /// </summary>
        internal void Update(TrackerViewObject upd)
        {
            UpdateBasic(upd);
        }
        /// <summary>
        /// Unlike UpdateBasic, this also copies nome, NextType and PushNotified, always overwrites
        /// cookie, and replaces NextCodigo only with a non-empty value. IsWaitingPost runs before
        /// anything is copied, so it compares this instance's current rows with upd's.
        /// </summary>
        internal void UpdateAll(TrackerViewObject upd)
        {
            bool NoUpdate = IsWaitingPost(upd);
            DisableAlerts = upd.DisableAlerts;
            errors = upd.errors;
            nome = upd.nome;
            codigo = upd.codigo;
            
            type = upd.type;
            // This is assigned before objetos, so when new rows are taken, UpdateDates later
            // overwrites it from the first of those rows.
            situacao = upd.situacao;
            cookie = upd.cookie;
            url = upd.url;
            Tracker = upd.Tracker != null ? upd.Tracker.Replace("\"", string.Empty).Replace("'", string.Empty).ToLower() : null;
            if (!string.IsNullOrEmpty(upd.NextCodigo))
            {
                NextCodigo = upd.NextCodigo;
            }
            NextType = upd.NextType;
            updatestatus = upd.updatestatus;
            LastNetUpdate = upd.LastNetUpdate;
            PushNotified = upd.PushNotified;
            if (!objetos.Any() || objetos.Count != upd.objetos.Count || !NoUpdate)
            {
                objetos = upd.objetos;
            }
            else
            {
                objetos = objetos;
            }
            if (!string.IsNullOrEmpty(upd.Descricao))
            {
                Descricao = upd.Descricao;
            }
            if (!string.IsNullOrEmpty(upd.Info))
            {
                Info = upd.Info;
            }
            Updating = upd.Updating;
            if (upd.WasUpdate)
            {
                WasUpdate = upd.WasUpdate;
            }
        }
        public string NextCodigo { get; set; }
        public string Tracker { get; set; }
        public bool DisableAlerts { get; set; }
        private double _idaysago { get; set; }
        /// <summary>
        /// Minutes, despite the name, since the reference date. The newest event is used when
        /// sorting by recency or when status is 7 or 8, otherwise the oldest. The previous value is
        /// returned when there are no rows or parsing fails.
        /// </summary>
        public double idaysago
        {
            get
            {
                try
                {
                    if (_objetos != null && _objetos.Count > 0)
                    {
                        string dt_obj = lastDate;
                        if (status != 7 && status != 8 && !RemoteItemsPage.SortOrder)
                        {
                            dt_obj = firstDate;
                        }
                        if (!string.IsNullOrEmpty(dt_obj))
                        {
                            DateTime last = HelperClass.ConvertDateD(dt_obj);
                            _idaysago = (DateTime.Now - last).TotalMinutes;
                        }
                    }
                }
                catch { }
                return _idaysago;
            }
        }
        public string Descricao { get { return _descricao; } set { SetProperty(ref _descricao, value); } }
        private string _descricao;
        public string Info { get { return _Info; } set { SetProperty(ref _Info, value); } }
        private string _Info;

        private int _updatestatus;
        public int updatestatus
        {
            get { return _updatestatus; } set { _updatestatus = value; }
        }
        /// <summary>
        /// Read from settings on every access; empty when no PushUserID is stored.
        /// </summary>
        public string upid
        {
            get { return AppSettings.get<string>("PushUserID", string.Empty); }
        }
        /// <summary>
        /// Reset to default(DateTime) by the type setter when the type changes; the merges copy it
        /// from their source.
        /// </summary>
        public DateTime LastNetUpdate { get; set; }
        public bool ShowDescricao
        {
            get
            {
                return !string.IsNullOrEmpty(Descricao);
            }
        }
        public bool ShowInfo
        {
            get
            {
                return !string.IsNullOrEmpty(Info);
            }
        }
        public int NextType { get; set; }
        public bool premium
        {
            get
            {
                return !AppHelper.IsTrial;
            }
        }
        private string _statuscolor = "#FFff5e40";
        /// <summary>
        /// With rows present, the getter also copies the newest row's icon into icon and returns
        /// that row's colour, ignoring the stored value. The stored value, starting at the field
        /// default, is returned only for an empty list.
        /// </summary>
        public string statuscolor
        {
            get
            {
                if (objetos != null && objetos.Any())
                {
                    icon = objetos[0].icon;
                    return objetos[0].statuscolor;
                }
                else
                {
                    return _statuscolor;
                }
            }
            private set
            {
                SetProperty(ref _statuscolor, value);
            }
        }

        public bool PushNotified { get; internal set; }
        /// <summary>
        /// MemberwiseClone makes a shallow copy: the clone shares the same objetos list and
        /// StatusObject rows, so changing a row through either instance changes both.
        /// </summary>
        public TrackerViewObject clone()
        {
            return (TrackerViewObject)MemberwiseClone();
        }

        public bool IgnoreCorreiosCheck { get; internal set; }
    }
}
