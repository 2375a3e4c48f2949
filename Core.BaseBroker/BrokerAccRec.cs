/*
 * Keeps one shared AccRec per branch/account/sub key in a static sorted list and creates each
 * record on its first fetch, either from a dash-separated persistent string or from explicit
 * fields. A fetch parses its input into an AccRecParams value and builds the key. Under one lock
 * it then returns the stored record, or adds a new one and raises AccRecCreated. Each record
 * caches its key, persistent string and display string, and rebuilds them and raises DataChanged
 * when its market or name changes. AccRecsBase keeps a per-owner list of records without
 * duplicates and saves or restores it as semicolon-joined persistent strings; AccRecs fills that
 * list through the shared fetch.
 */
namespace Core.BaseBroker
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// 帳號類別
    /// </summary>
    public class AccRec : IAccRec
    {
        /// <summary>
        /// 帳號建立時觸發
        /// </summary>
        public static event AccRecCreatedHandler AccRecCreated;

        /// <summary>
        /// 全域的帳號
        /// </summary>
        private static SortedList<string, AccRec> _GLOBAL_ACCRECS = new SortedList<string, AccRec>();
        /// <summary>
        /// Serialises every lookup and creation in _GLOBAL_ACCRECS, so two threads fetching the same
        /// new key end up sharing one AccRec instance and no lookup reads the list mid-insert.
        /// </summary>
        private static object _LOCKER = new object();

        /// <summary>
        /// Branch, account and sub number are assigned only in the constructor, so the key built
        /// from them stays fixed for the record's lifetime; only market and name can change
        /// afterwards.
        /// </summary>
        private AccMarket _accMarket;
        private string _branchNo;
        private string _accNo;
        private string _subNo;
        private string _accName;

        private string _accKey;
        private string _caType;

        private string _displayStr;
        private string _persistentStr;
        private string _agentId;
        /// <summary>
        /// Carries fields from either GenerateAccParam overload into FetchAccRec and the
        /// constructor; fields that are not set stay null, and AccMarket stays default(AccMarket).
        /// </summary>
        private struct AccRecParams
        {
            public AccMarket AccMarket { get; set; }
            public string BranchNo { get; set; }
            public string AccNo { get; set; }
            public string SubNo { get; set; }
            public string AccName { get; set; }
            public bool AccOk { get; set; }
            public string CaType { get; set; }

            public static AccRecParams Empty { get { return new AccRecParams(); } }
        }
        /// <summary>
        /// Assigns fields by the number of '-' pieces. Five or more pieces read market, branch,
        /// account, sub and name, so '5-001-123-0-Acct' gives market 5 and key '001-123-0'; any
        /// piece after the fifth is dropped. Four pieces skip the market, three also skip the name,
        /// and two give only branch and account. A null, empty or dash-free string returns empty
        /// params, whose key becomes '--'. A string written by OnDataChanged has at least five
        /// pieces, so it comes back through the first branch.
        /// </summary>
        private static AccRecParams GenerateAccParam(string persistentString)
        {
            AccRecParams result = new AccRecParams();
            if (string.IsNullOrEmpty(persistentString)) return result;

            string[] ss = persistentString.Split('-');
            if (ss.Length >= 5)
            {
                int at;
                result.AccMarket = (int.TryParse(ss[0], out at)) ? (AccMarket)at : default(AccMarket);
                result.BranchNo = ss[1];
                result.AccNo = ss[2];
                result.SubNo = ss[3];
                result.AccName = ss[4];
            }
            else if (ss.Length == 4)
            {
                result.BranchNo = ss[0];
                result.AccNo = ss[1];
                result.SubNo = ss[2];
                result.AccName = ss[3];
            }
            else if (ss.Length == 3)
            {
                result.BranchNo = ss[0];
                result.AccNo = ss[1];
                result.SubNo = ss[2];
            }
            else if (ss.Length == 2)
            {
                result.BranchNo = ss[0];
                result.AccNo = ss[1];
            }
            return result;
        }
        private static AccRecParams GenerateAccParam(AccMarket type, string branchNo, string accNo, string subNo, string accName)
        {
            return new AccRecParams
            {
                AccMarket = type,
                BranchNo = branchNo,
                AccNo = accNo,
                SubNo = subNo,
                AccName = accName,
            };
        }
        /// <summary>
        /// Double-checked fetch: the first locked lookup handles a hit. On a miss the lookup is
        /// repeated inside a second lock, so a record that another thread added between the two
        /// locks is reused instead of colliding in Add.
        /// </summary>
        private static AccRec FetchAccRec(AccRecParams param)
        {
            AccRec accRec;
            string accKey = GenerateAccKey(param.BranchNo, param.AccNo, param.SubNo);

            bool found;
            lock (_LOCKER) found = AccRec._GLOBAL_ACCRECS.TryGetValue(accKey, out accRec);
            if (!found)
            {
                lock (_LOCKER)
                {
                    if (!AccRec._GLOBAL_ACCRECS.TryGetValue(accKey, out accRec))
                    {
                        accRec = new AccRec(param);
                        AccRec._GLOBAL_ACCRECS.Add(accKey, accRec);

                        // AccRecCreated is raised while _LOCKER is still held. A handler on the
                        // same thread can call back into fetch or find, because the lock is
                        // reentrant, but other threads wait until the handler returns.
                        AccRecCreated?.Invoke(accRec);
                        return accRec;
                    }
                }
            }

            // An existing record with no Broker takes the caller's market and name, but only when
            // the caller supplies a nonzero market and one of the two differs. A bare key or a
            // four-piece string leaves the market at 0 and changes nothing. Records that have a
            // Broker keep their values until BaseBroker.ClearAccRecs detaches them.
            if (accRec.Broker == null)
            {
                if (param.AccMarket != 0)
                {
                    if (accRec.AccMarket != param.AccMarket || accRec.AccName != param.AccName)
                    {
                        accRec._accMarket = param.AccMarket;
                        accRec._accName = param.AccName;
                        accRec.OnDataChanged();
                    }
                }
            }

            return accRec;
        }

        /// <summary>
        /// 委託單位發生變動
        /// </summary>
        public event EventHandler DataChanged;

        /// <summary>
        /// 關聯窗商
        /// </summary>
        public BaseBroker Broker { get; set; }
        /// <summary>
        /// 電子簽章KEY
        /// </summary>
        public DefaultDigSgnCreater DigSgnCreater { get; set; }

        /// <summary>
        /// 取得值為 persistentString 的 Account 物件
        /// </summary>
        /// <param name="persistentString">4碼為:帳戶+分公司+帳號+幣別，5碼為:市場別+帳戶+分公司+帳號+幣別</param>
        public static AccRec FetchAccRec(string persistentString)
        {
            // Also accepts a bare key such as '001-123-0', which parses as three pieces and yields
            // the same key.
            return FetchAccRec(GenerateAccParam(persistentString));
        }
        /// <summary>
        /// 取得指定市場別、分公司、帳號、帳號別、帳號名稱的 Account 物件
        /// </summary>
        public static AccRec FetchAccRec(AccMarket type, string branchNo, string accNo, string subNo, string accName)
        {
            var param = GenerateAccParam(type, branchNo, accNo, subNo, accName);
            return FetchAccRec(param);
        }
        /// <summary>
        /// 傳入分公司、帳戶、幣別，回傳帳號鍵值
        /// </summary>
        public static string GenerateAccKey(string branchNo, string accNo, string subNo)
        {
            // Null parts format as empty text. Parts are joined with '-' without escaping, which
            // is why the parser can recover them by splitting on '-' as long as no part contains a
            // dash.
            return String.Format("{0}-{1}-{2}", branchNo, accNo, subNo);
        }
        /// <summary>
        /// 市場別取得簡短文字
        /// </summary>
        private static string GetShortMarketString(MarketType type)
        {
            switch (type)
            {
                case MarketType.TwStk: return "證";
                case MarketType.TwFut: return "期";
                case MarketType.FrStk: return "複";
                case MarketType.FrFut: return "外";
                default: return "";
            }
        }

        /// <summary>
        /// 取得目前已設定的帳號清單
        /// </summary>
        public static ReadOnlyCollection<AccRec> AccList
        {
            get
            {
                return new ReadOnlyCollection<AccRec>(_GLOBAL_ACCRECS.Values);
            }
        }
        /// <summary>
        /// 傳入分公司、帳戶、幣別，回傳帳號資訊 ( 找不到資訊就回傳 NULL )
        /// </summary>
        public static AccRec FindAccRec(string brokerNo, string accNo, string subNo)
        {
            return FindAccRec(GenerateAccKey(brokerNo, accNo, subNo));
        }
        /// <summary>
        /// 傳入帳號鍵值，回傳帳號資訊 ( 找不到資訊就回傳 NULL )
        /// </summary>
        public static AccRec FindAccRec(string accKey)
        {
            AccRec result;
            // Only looks up and never creates, so a missing key yields null.
            lock (_LOCKER) _GLOBAL_ACCRECS.TryGetValue(accKey, out result);
            return result;
        }

        /// <summary>
        /// Construct function( 若要建構請呼叫 FetchAccRec )
        /// </summary>
        private AccRec(AccRecParams param)
        {
            // Every field is set before OnDataChanged runs, so the key and both strings are valid
            // from the start; no handler can be attached yet, so nothing observes a DataChanged
            // for construction.
            _accMarket = param.AccMarket;
            _branchNo = param.BranchNo;
            _accNo = param.AccNo;
            _subNo = param.SubNo;
            _accName = param.AccName;

            OnDataChanged();
        }
        /// <summary>
        /// 產生市場別的前置字串
        /// </summary>
        private string GenerateAccPrefix(AccMarket market)
        {
            // AccMarket is tested as bit flags. All is checked first and returns 'All'. Otherwise
            // each set flag appends its short label in a fixed order, so a value with two flags
            // gives two labels and a value with none gives an empty prefix.
            if (market == AccMarket.All)
            {
                return "All";
            }
            else
            {
                string result = "";
                if ((market & AccMarket.TwStk) == AccMarket.TwStk)
                    result += GetShortMarketString(MarketType.TwStk);
                if ((market & AccMarket.TwFut) == AccMarket.TwFut)
                    result += GetShortMarketString(MarketType.TwFut);
                if ((market & AccMarket.FrStk) == AccMarket.FrStk)
                    result += GetShortMarketString(MarketType.FrStk);
                if ((market & AccMarket.FrFut) == AccMarket.FrFut)
                    result += GetShortMarketString(MarketType.FrFut);
                return result;
            }
        }
        /// <summary>
        /// 內部-當帳號資訊維護完成呼叫，觸發 DataChanged 事件用( 當分公司代碼、帳號、帳號別、帳戶名稱任一項目發生變動 )
        /// </summary>
        private void OnDataChanged()
        {
            // The key is built first because both the persistent and display strings embed it. The
            // persistent form writes the market as its integer value so that GenerateAccParam can
            // parse it back.
            _accKey = GenerateAccKey(_branchNo, _accNo, _subNo);
            _persistentStr = String.Format("{0}-{1}-{2}", (int)_accMarket, _accKey, _accName);// "4-123122-01-0-測試帳戶"

            _displayStr = GenerateAccPrefix(_accMarket);
            _displayStr = String.Format("{0}-{1}-{2}", _displayStr, _accKey, _accName); // "證-123122-01-0-測試帳戶"

            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// 顯示字串 = 市場別前置字串 - 帳號鍵值 - 帳號名稱
        /// </summary>
        public override string ToString()
        {
            return _displayStr;
        }

        /// <summary>
        /// 市場類型
        /// </summary>
        public AccMarket AccMarket { get { return _accMarket; } set { _accMarket = value; OnDataChanged(); } }
        /// <summary>
        /// 分公司代碼
        /// </summary>
        public string BranchNo { get { return _branchNo; } }
        /// <summary>
        /// 交易帳號
        /// </summary>
        public string AccNo { get { return _accNo; } }
        /// <summary>
        /// 帳號別
        /// </summary>
        public string SubNo { get { return _subNo; } }
        /// <summary>
        /// 帳號名稱
        /// </summary>
        public string AccName { get { return _accName; } set { _accName = value; OnDataChanged(); } }

        /// <summary>
        /// 帳號鍵值( 分公司 - 帳號 - 帳號別 )
        /// </summary>
        public string AccKey { get { return _accKey; } }
        /// <summary>
        /// 轉成儲存格式的字串 市場類型代碼 -帳號-幣別-帳號名稱
        /// </summary>
        public string PersistentString { get { return _persistentStr; } }

        public string AgentId { get { return _agentId; } set { _agentId = value; } }
        public string CaType { get { return _caType; } set { _caType = value; } }

        public bool HasCertificate
        {
            get
            {
                // True only when a creator is loaded, it has a signer and that signer has a
                // certificate; if any link is missing the result is false.
                return this.DigSgnCreater?.Signer?.Certificate != null;
            }
        }

        #region Cryper Function
        /// <summary>
        /// DigSgnCreater is cleared first, so when the loaded object is not a DefaultDigSgnCreater
        /// the record ends with no creator and the method returns false.
        /// </summary>
        public bool LoadDigSgnCreater(string dllFile, string className, string subjectName, string userid)
        {
            this.DigSgnCreater = null;
            object obj = Tools.CreateAssemblyObject(dllFile, className);
            if (obj is DefaultDigSgnCreater)
            {
                return this.LoadDigSgnCreater(obj as DefaultDigSgnCreater, subjectName, userid);
            }
            return false;
        }
        public bool LoadDigSgnCreater(DefaultDigSgnCreater creater, string subjectName, string userid)
        {
            string msg;
            return this.LoadDigSgnCreater(creater,subjectName,userid,out msg);
        }

        /// <summary>
        /// The creator is stored before the signer is created, so it stays attached even when
        /// CreateSigner returns false; msg carries whatever CreateSigner reports.
        /// </summary>
        public bool LoadDigSgnCreater(DefaultDigSgnCreater creater, string subjectName, string userid, out string msg)
        {
            msg = string.Empty;
            this.DigSgnCreater = creater;
            if (this.DigSgnCreater == null)
                return false;
            return this.DigSgnCreater.CreateSigner(subjectName, userid, this, out msg);
        }
        #endregion

        /// <summary>
        /// 帳號建立時觸發
        /// </summary>
        public delegate void AccRecCreatedHandler(AccRec accRec);
    }

    /// <summary>
    /// List of records kept by one owner, such as a broker. Derived classes decide through
    /// CreateByAccKey how a key or persistent string becomes a record.
    /// </summary>
    public abstract class AccRecsBase<TRec>
        : IEnumerable<TRec> where TRec : IAccRec
    {
        public TRec[] ToArray()
        {
            return this.Recs_.ToArray();
        }

        public int Count
        {
            get { return Recs_.Count; }
        }

        public void Clear()
        {
            this.Recs_.Clear();
        }

        public void RemoveAt(int index)
        {
            this.Recs_.RemoveAt(index);
        }

        public bool Remove(TRec accRec)
        {
            return this.Recs_.Remove(accRec);
        }

        public bool Contains(TRec accRec)
        {
            return this.Recs_.Contains(accRec);
        }

        public System.Collections.Generic.IEnumerator<TRec> GetEnumerator()
        {
            return Recs_.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Recs_.GetEnumerator();
        }

        public TRec this[int index]
        {
            get { return Recs_[index]; }
        }

        /// <summary>
        /// Rejects a record that IndexOf already finds and returns false in that case, so Fetch and
        /// SetPersistentString never store the same record twice.
        /// </summary>
        public bool Add(TRec acc)
        {
            if (Recs_.IndexOf(acc) >= 0) return false;
            Recs_.Add(acc);
            return true;
        }

        /// <summary>
        /// FetchAccRec
        /// </summary>
        public TRec Fetch(string accKey)
        {
            // Creates a record only on a miss and adds it, so the next Fetch with the same key
            // finds the stored instance.
            TRec rec = GetAccRec(accKey);
            if (rec == null)
            {
                Add(rec = CreateByAccKey(accKey));
            }
            return rec;
        }

        /// <summary>
        /// 依accKey建立類別(用於FetchAccRec)
        /// </summary>
        protected abstract TRec CreateByAccKey(string accKey);

        /// <summary>
        /// Replaces the caller's record with the stored one that has the same AccKey. A null
        /// argument, or no match, leaves the argument unchanged and returns false.
        /// </summary>
        public bool GetAccRec(ref TRec accRec)
        {
            if (accRec != null)
            {
                foreach (TRec q in Recs_)
                {
                    if (q.AccKey .CompareTo (accRec.AccKey) == 0)
                    {
                        accRec = q;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Linear scan that compares AccKey with string CompareTo; returns default(TRec), which is
        /// null for reference types, when nothing matches.
        /// </summary>
        public TRec GetAccRec(string accKey)
        {
            foreach (TRec accRec in Recs_)
            {
                if (accRec.AccKey.CompareTo(accKey) == 0)
                {
                    return accRec;
                }
            }
            return default(TRec);
        }

        public string PersistentString
        {
            get
            {
                // i starts at -1 so the first item gets no ';' before it: two records give
                // 'p1;p2', and an empty list gives an empty string.
                string s = string.Empty;
                if (this.Recs_ != null)
                {
                    int i = -1;
                    foreach (TRec rec in this.Recs_)
                    {
                        if ((i += 1) != 0) s += ";";
                        s += rec.PersistentString;
                    }
                }
                return s;
            }
            set
            {
                SetPersistentString(value);
            }
        }
        /// <summary>
        /// Clears the list first, so afterwards it holds only what the string describes. Empty
        /// segments from leading, trailing or doubled ';' are skipped, and Add drops entries that
        /// resolve to a record already in the list.
        /// </summary>
        public void SetPersistentString(string value)
        {
            Clear();
            foreach (string s in value.Split(';'))
            {
                if (string.IsNullOrEmpty(s)) continue;
                TRec rec = CreateByAccKey(s);
                Add(rec);
            }
        }
        #region vars.

        protected List<TRec> Recs_ = new List<TRec>();

        #endregion
    }
 
    public class AccRecs : AccRecsBase<AccRec>
    {
        protected override AccRec CreateByAccKey(string accKey)
        {
            // Resolves through AccRec's shared registry, so every AccRecs list holds the same
            // instance for the same key. Both a bare key and a full persistent string work,
            // because FetchAccRec parses either form.
            return AccRec.FetchAccRec(accKey);
        }
    }
}
