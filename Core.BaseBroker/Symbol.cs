/*
 * Turns symbol text into a root, delivery month, option type and strike, plus an optional second
 * leg for spreads, and renders those fields back into several code formats. The string constructor
 * goes through ParseSymbolString. Dotted text is split by leg separator and each leg is read by
 * TryParseSymbol; text without a dot goes to ParseNonMonthSymbolString's regex cascade. CodeToYM
 * instead reads a root-plus-month code in a given MonthFormat. On output, SymbolCode rebuilds the
 * dotted form, M_Code uses fixed YYMM, and O_Code/O_SymbolCode map the root through CodeChgList
 * and format it with O_MonthFormat via YMtoCode. Market steers month-letter tables and the TwFut
 * date window, so it must be set before month text is read or written.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Core.BaseBroker
{
    /// <summary>
    /// Unsuffixed members describe the first leg and the members ending in 2 the second. A Side2
    /// outside SameSide, SideIsLeg1 and SideIsLeg2 makes SymbolCode and O_SymbolCode treat the
    /// symbol as single-leg.
    /// </summary>
    public class Symbol
    {
        #region Static Helpers

        /// <summary>
        /// Case-insensitive lookup of the letter's position in _FUTURES_DELIVERY_MONTH. For example
        /// 'h' becomes 'H' at index 2 and yields month 3; a letter not in the table yields 0.
        /// </summary>
        internal static int GetFutureDeliveryMonthCode(char sign)
        {
            int index = _FUTURES_DELIVERY_MONTH.IndexOf(char.ToUpperInvariant(sign));
            if (index >= 0)
                return index + 1;
            return 0;
        }

        /// <summary>
        /// Case-sensitive mapping where 'A' gives 1 and 'L' gives 12. Lowercase or later letters
        /// fall outside 1..12 and yield 0.
        /// </summary>
        internal static int GetTaiwanFuturesDeliveryMonthCode(char sign)
        {
            int month = sign - 'A' + 1;
            if (month < 1 || month > 12)
                return 0;
            return month;
        }

        /// <summary>
        /// Drops the century, so 202403 becomes 2403. A future renders as "ABC.2403" and a call
        /// option as "ABC.2403 C 18000". An empty symbolID also drops the dot, which lets a second
        /// leg on the same root render as just "2403".
        /// </summary>
        private static string GenerateSymbolName(string symbolID, int yyyymm, double strikePrice, CommodityCategory cate, OptionType type)
        {
            string separator = ".";
            if (string.IsNullOrEmpty(symbolID))
                separator = "";
            int yymm = yyyymm % 10000;
            switch (cate)
            {
                case CommodityCategory.Future:
                    return string.Format("{0}{1}{2:D4}", symbolID, separator, yymm);
                case CommodityCategory.Option:
                    string callPut = "";
                    if (type == OptionType.Call)
                        callPut = "C";
                    else if (type == OptionType.Put)
                        callPut = "P";
                    return string.Format("{0}{1}{2:D4} {3} {4}", symbolID, separator, yymm, callPut, strikePrice);
                default:
                    return symbolID;
            }
        }

        /// <summary>
        /// Matches any text starting with four digits; null is false.
        /// </summary>
        public static bool IsTWStock(string symbolName)
        {
            if (symbolName == null)
                return false;
            return _REG.IsMatch(symbolName);
        }

        #endregion
        //----------------------------------------
        #region Properties

        public string SymbolCode
        {
            get
            {
                // Without a delivery month the bare root is the whole code.
                if (YYYYMM <= 0)
                    return SymbolID;

                string leg1 = GenerateSymbolName(SymbolID, YYYYMM, OptStrikPrice, Cate, OptType);
                string sideMark = "";
                switch (Side2)
                {
                    case BrokerSymbolSide2.SameSide:
                        sideMark = ":";
                        break;
                    case BrokerSymbolSide2.SideIsLeg1:
                        sideMark = "-";
                        break;
                    case BrokerSymbolSide2.SideIsLeg2:
                        sideMark = "/";
                        break;
                    default:
                        // The non-spread case returns here, so the exchange suffix is added only
                        // when the exchange is non-empty and not one of the three local names
                        // listed.
                        if (string.IsNullOrEmpty(O_Exchange) || O_Exchange == "TAIFEX" || O_Exchange == "TAISE" || O_Exchange == "TWSE")
                            return string.Format("{0}", leg1);
                        return string.Format("{0}.{1}", leg1, O_Exchange);
                }

                string symbolID2;
                // A second leg on the same root is written with no root, giving "ABC.2403/2406"
                // instead of repeating "ABC".
                if (!string.IsNullOrEmpty(SymbolID2) && SymbolID != SymbolID2)
                    symbolID2 = SymbolID2;
                else
                    symbolID2 = "";

                // Both legs are rendered with Cate, not Cate2.
                string leg2 = GenerateSymbolName(symbolID2, YYYYMM2, OptStrikPrice2, Cate, OptType2);
                if (string.IsNullOrEmpty(O_Exchange) || O_Exchange == "TAIFEX" || O_Exchange == "TAISE" || O_Exchange == "TWSE")
                    return string.Format("{0}{1}{2}", leg1, sideMark, leg2);
                // The exchange goes after the second leg, which is where ParseSymbolString looks
                // for it on a spread.
                return string.Format("{0}{1}{2}.{3}", leg1, sideMark, leg2, O_Exchange);
            }
        }

        public string SymbolID { get; set; }

        public string M_Code
        {
            // M_MonthFormat is always YYMM, so this gives the dotted form such as "ABC.2403", or
            // "ABC.2403 C 18000" for an option.
            get { return YMtoCode(SymbolID, YYYYMM, M_MonthFormat, OptType, OptStrikPrice); }
        }

        public MarketType Market { get; set; }
        public CommodityCategory Cate { get; set; }
        public int YYYYMM { get; set; }
        public OptionType OptType { get; set; }
        public double OptStrikPrice { get; set; }
        public Condition MdcCondition { get; set; }

        public string O_Exchange
        {
            get
            {
                // An empty override falls back to M_Exchange mapped through ExchChgList; with the
                // default list that value passes through unchanged.
                if (string.IsNullOrEmpty(_o_Exchange))
                    return Cover(M_Exchange, ExchChgList);
                return _o_Exchange;
            }
            set { _o_Exchange = value; }
        }

        public string O_SymbolCode
        {
            get
            {
                // An empty O_Code2 means no second leg, so only the first leg's code is returned.
                if (string.IsNullOrEmpty(O_Code2))
                    return O_Code;

                string sideMark = "";
                switch (Side2)
                {
                    case BrokerSymbolSide2.SameSide:
                        sideMark = ":";
                        break;
                    case BrokerSymbolSide2.SideIsLeg1:
                        sideMark = "-";
                        break;
                    case BrokerSymbolSide2.SideIsLeg2:
                        sideMark = "/";
                        break;
                    default:
                        return O_Code;
                }

                string code2 = O_Code2;
                // When both legs share a root, every occurrence of SymbolID is cut from the second
                // code. For example "ABCC4" and "ABCF4" join as "ABCC4/F4".
                if (!string.IsNullOrEmpty(SymbolID2) && SymbolID == SymbolID2)
                    code2 = code2.Replace(SymbolID, "");
                return string.Format("{0}{1}{2}", O_Code, sideMark, code2);
            }
        }

        public string O_Code
        {
            get
            {
                // The root is remapped through CodeChgList before the month is appended in
                // O_MonthFormat.
                string root = Cover(SymbolID, CodeChgList);
                return YMtoCode(root, YYYYMM, O_MonthFormat, OptType, OptStrikPrice);
            }
        }

        public bool IsOption
        {
            // Only OptType counts; Cate is not consulted.
            get { return OptType == OptionType.Call || OptType == OptionType.Put; }
        }

        public string SymbolID2 { get; set; }

        public string M_Code2
        {
            get { return YMtoCode(SymbolID2, YYYYMM2, M_MonthFormat, OptType2, OptStrikPrice2); }
        }

        public CommodityCategory Cate2 { get; set; }
        public BrokerSymbolSide2 Side2 { get; set; }
        public int YYYYMM2 { get; set; }
        public double OptStrikPrice2 { get; set; }
        public OptionType OptType2 { get; set; }

        public string O_Code2
        {
            get
            {
                string root = Cover(SymbolID2, CodeChgList);
                return YMtoCode(root, YYYYMM2, O_MonthFormat, OptType2, OptStrikPrice2);
            }
        }

        public string M_Exchange { get; set; } = "";

        /// <summary>
        /// Getter-only, so every Symbol renders M_Code and M_Code2 in YYMM.
        /// </summary>
        public MonthFormat M_MonthFormat { get; } = MonthFormat.YYMM;

        private string _o_Exchange = "";

        /// <summary>
        /// The default mY format writes one month letter and one year digit, for example "ABCC4".
        /// </summary>
        public MonthFormat O_MonthFormat { get; set; } = MonthFormat.mY;

        /// <summary>
        /// Each pair maps Before to After; the first matching pair wins in Cover. The default pair
        /// only maps empty text to empty text.
        /// </summary>
        public Conversion[] ExchChgList = new Conversion[] { new Conversion("", "") };
        public Conversion[] CodeChgList = new Conversion[] { new Conversion("", "") };

        #endregion
        //----------------------------------------
        #region Constructor

        public Symbol(string code, string exch = null, MarketType market = MarketType.None, CommodityCategory cate = CommodityCategory.Unknow)
        {
            // Market is set before parsing because ParseSymbolString keeps a preset FrFut and
            // otherwise switches futures and options to TwFut. The parser may throw
            // ArgumentException on a bad month.
            Market = market;
            ParseSymbolString(code);
            // exch fills in only when the text carried no exchange of its own. Explicit market and
            // cate arguments override what the parse decided.
            if (string.IsNullOrEmpty(M_Exchange) && !string.IsNullOrEmpty(exch))
                M_Exchange = exch;
            if (market != MarketType.None)
                Market = market;
            if (cate != CommodityCategory.Unknow)
                Cate = cate;
        }

        public Symbol(string code, MonthFormat format)
        {
            string root;
            // Market is not set by this constructor, so CodeToYM sees its default value when it
            // picks a month-letter table.
            YYYYMM = CodeToYM(code, format, out root);
            SymbolID = root;
            O_MonthFormat = format;
        }

        public Symbol(MarketType market, string exch, CommodityCategory cate, string code, MonthFormat format = MonthFormat.mY, string code2 = "")
        {
            // Market is assigned before CodeToYM so the mYY and mY letters are read with the
            // matching table. The format only steers parsing; O_MonthFormat keeps its default.
            Market = market;
            M_Exchange = exch;
            Cate = cate;
            string root;
            YYYYMM = CodeToYM(code, format, out root);
            SymbolID = root;
            // An empty code2 leaves a single-leg symbol. Side2 is not set here even when a second
            // leg is read.
            if (code2 != "")
            {
                string root2;
                YYYYMM2 = CodeToYM(code2, format, out root2);
                SymbolID2 = root2;
            }
        }

        public Symbol(Symbol sb)
        {
            CopyFromSymbol(sb);
        }

        #endregion
        //----------------------------------------
        #region Method

        public void CopyFromSymbol(Symbol sb)
        {
            M_Exchange = sb.M_Exchange;
            SymbolID = sb.SymbolID;
            Market = sb.Market;
            Cate = sb.Cate;
            YYYYMM = sb.YYYYMM;
            OptType = sb.OptType;
            OptStrikPrice = sb.OptStrikPrice;
            MdcCondition = sb.MdcCondition;
            // Copies through the getter, so an O_Exchange derived from M_Exchange becomes an
            // explicit override in the copy. Cate2 and the conversion lists are not copied, and
            // the copy keeps its own defaults.
            O_Exchange = sb.O_Exchange;
            O_MonthFormat = sb.O_MonthFormat;
            SymbolID2 = sb.SymbolID2;
            Side2 = sb.Side2;
            YYYYMM2 = sb.YYYYMM2;
            OptStrikPrice2 = sb.OptStrikPrice2;
            OptType2 = sb.OptType2;
        }

        private void ParseSymbolString(string str)
        {
            // Null or empty text leaves every field at its default.
            if (string.IsNullOrEmpty(str))
                return;

            // Dotted text carries an explicit month, as in "ABC.2403"; undotted text is treated as
            // a compact code.
            int dotPos = str.IndexOf('.');
            if (dotPos < 0)
            {
                ParseNonMonthSymbolString(str);
                return;
            }
            SymbolID = str.Substring(0, dotPos);

            char[] legSeparators = new char[] { ':', '/', '-' };
            // The first separator found decides Side2 later. With more than two legs parsing
            // stops, leaving only SymbolID set.
            int separatorPos = str.IndexOfAny(legSeparators);
            string[] legs = str.Split(legSeparators);
            if (legs.Length == 0 || legs.Length > 2)
                return;

            int yyyymm, strikeMul;
            double strikePrice;
            OptionType optType;

            string leg = legs[0];
            SymbolID = leg.Substring(0, dotPos);
            string monthPart = leg.Substring(dotPos + 1);
            // A second dot inside the first leg marks an exchange. For example "ABC.2403.EX"
            // yields month "2403", M_Exchange "EX" and Market FrFut.
            string[] exchParts = monthPart.Split('.');
            if (exchParts.Length == 2)
            {
                monthPart = exchParts[0];
                M_Exchange = exchParts[1];
                Market = MarketType.FrFut;
            }

            Cate = TryParseSymbol(monthPart, out optType, out yyyymm, out strikePrice, out strikeMul);
            if (Cate == CommodityCategory.Future || Cate == CommodityCategory.Option)
            {
                // Only recognised futures and options are moved to TwFut, and FrFut set by an
                // exchange suffix or by the caller is kept.
                if (Market != MarketType.FrFut)
                    Market = MarketType.TwFut;
            }
            // Only the first space-separated token is validated, so for "2403 C 18000" just "2403"
            // is checked.
            if (!isLegalYYYYMM(monthPart.Split(' ')[0]))
                throw new ArgumentException(string.Format("Symbol格式無法解析或不合規定。\nInput = {0}", str), "symbolID");

            YYYYMM = yyyymm;
            OptStrikPrice = strikePrice;
            OptType = optType;

            if (legs.Length == 2)
            {
                switch (str[separatorPos])
                {
                    case '-':
                        Side2 = BrokerSymbolSide2.SideIsLeg1;
                        break;
                    case '/':
                        Side2 = BrokerSymbolSide2.SideIsLeg2;
                        break;
                    case ':':
                        Side2 = BrokerSymbolSide2.SameSide;
                        break;
                    default:
                        return;
                }

                leg = legs[1];
                // A trailing ".EXCH" after the second leg, as SymbolCode writes a foreign spread,
                // belongs to the whole spread.
                int exchPos = leg.LastIndexOf('.');
                // The character after the dot must be a letter, so a decimal strike such as
                // "18000.5" is not taken as an exchange.
                if (exchPos >= 0 && exchPos + 1 < leg.Length && char.IsLetter(leg[exchPos + 1]))
                {
                    M_Exchange = leg.Substring(exchPos + 1);
                    Market = MarketType.FrFut;
                    leg = leg.Substring(0, exchPos);
                }
                dotPos = leg.IndexOf('.');
                // A leg with no root before a dot, such as "2406" or ".2406", reuses the first
                // leg's root. "ABC.2403/DEF.2406" instead gives SymbolID2 "DEF".
                if (dotPos <= 0)
                {
                    SymbolID2 = SymbolID;
                    monthPart = leg.TrimStart('.');
                }
                else
                {
                    SymbolID2 = leg.Substring(0, dotPos);
                    monthPart = leg.Substring(dotPos + 1);
                }

                // Cate2 is recorded from the second leg, but Cate and Market stay as the first leg
                // set them.
                Cate2 = TryParseSymbol(monthPart, out optType, out yyyymm, out strikePrice, out strikeMul);
                if (!isLegalYYYYMM(monthPart.Split(' ')[0]))
                    throw new ArgumentException(string.Format("Symbol第二隻腳格式無法解析或不合規定。\nInput = {0}", str), "symbolID");

                YYYYMM2 = yyyymm;
                OptStrikPrice2 = strikePrice;
                OptType2 = optType;
            }
        }

        private bool isLegalYYYYMM(string input)
        {
            // Accepts YYMM or YYYYMM digits only. Because the parse is exact with format "yyyyMM",
            // a month of 13 fails.
            if (input.Length != 4 && input.Length != 6)
                return false;

            if (input.Length == 4)
            {
                DateTime month;
                // A four-digit value is given the current century's first two digits, so "2403" is
                // read as year 2024, month 03.
                if (!DateTime.TryParseExact(DateTime.Now.Year.ToString().Substring(0, 2) + input, "yyyyMM", null, DateTimeStyles.None, out month))
                    return false;
                if (Market == MarketType.TwFut)
                {
                    // Only for TwFut the month must lie strictly after one year ago and strictly
                    // before ten years ahead; other markets skip this window.
                    DateTime upper = DateTime.Now.AddYears(10);
                    DateTime lower = DateTime.Now.AddYears(-1);
                    if (!(month > lower) || !(month < upper))
                        return false;
                }
            }
            else
            {
                DateTime month;
                if (!DateTime.TryParseExact(input, "yyyyMM", null, DateTimeStyles.None, out month))
                    return false;
                if (Market == MarketType.TwFut)
                {
                    DateTime upper = DateTime.Now.AddYears(10);
                    DateTime lower = DateTime.Now.AddYears(-1);
                    if (!(month > lower) || !(month < upper))
                        return false;
                }
            }
            return true;
        }

        private static CommodityCategory TryParseSymbol(string value, out OptionType oType, out int deliveryYYYYMM, out double strikePrice, out int strikePriceMul)
        {
            // Leading dots are removed so ".2403" from a rootless second leg parses like "2403".
            value = value.TrimStart('.');
            oType = OptionType.Unknow;
            CommodityCategory cate;
            char[] separators = new char[] { 'C', 'P', ' ', '.' };
            // Delivery digits end at the first 'C', 'P', space or dot.
            int pos = value.IndexOfAny(separators);
            strikePrice = 0d;
            strikePriceMul = 0;

            // Plain digits are a future; non-numeric text makes the category Unknow.
            if (pos < 0)
            {
                if (!int.TryParse(value, out deliveryYYYYMM))
                    return CommodityCategory.Unknow;
                cate = CommodityCategory.Future;
            }
            else
            {
                if (!int.TryParse(value.Substring(0, pos).Trim(), out deliveryYYYYMM))
                    return CommodityCategory.Unknow;

                // The search starts at the first separator, so the 'C' or 'P' must follow the
                // delivery digits; without one the leg is a future.
                pos = value.IndexOfAny(new char[] { 'C', 'P' }, pos);
                if (pos < 0)
                {
                    cate = CommodityCategory.Future;
                }
                else
                {
                    cate = CommodityCategory.Option;
                    oType = value[pos] == 'C' ? OptionType.Call : OptionType.Put;
                    // Trace for "2403 C 18000*50": delivery 2403, 'C' at index 5 gives a call, and
                    // the strike text "18000*50" splits into strikePriceMul 50 and strike 18000. A
                    // strike that does not parse stays 0.
                    string strike = value.Substring(pos + 1).Trim().TrimStart('.');
                    int mulPos = strike.IndexOf('*');
                    if (mulPos >= 0)
                    {
                        int.TryParse(strike.Substring(mulPos + 1), out strikePriceMul);
                        strike = strike.Substring(0, mulPos);
                    }
                    double.TryParse(strike, out strikePrice);
                }
            }

            // Values up to 9998 are taken as YYMM and moved into this century's YYYYMM, so 2403
            // becomes 202403. The early Unknow returns skip this step.
            if (deliveryYYYYMM < 9999)
                deliveryYYYYMM = deliveryYYYYMM + 200000;
            return cate;
        }

        private int ParseTaiwanFutureYYYYMM(char yCode, char mCode)
        {
            // 'A' is January. The year digit goes through ParseYearFromCode, so 'C' with '4' gives
            // month 3 of the current decade's year ending in 4.
            int month = mCode - 'A' + 1;
            return ParseYearFromCode(yCode) * 100 + month;
        }

        private int ParseOptionYYYYMM(char yCode, char mCode, out OptionType type)
        {
            int month = 0;
            type = OptionType.Unknow;
            // Calls use A..L and puts use M..X for months 1..12, so 'O' is a March put. Any other
            // letter leaves month 0 and the type Unknow.
            if (mCode >= 'A' && mCode <= 'L')
            {
                month = mCode - 'A' + 1;
                type = OptionType.Call;
            }
            if (mCode >= 'M' && mCode <= 'X')
            {
                month = mCode - 'M' + 1;
                type = OptionType.Put;
            }
            return ParseYearFromCode(yCode) * 100 + month;
        }

        private int ParseYearFromCode(char yCode)
        {
            int yearDigit = yCode - '0';
            int thisYear = DateTime.Today.Year;
            int lastDigit = thisYear % 10;
            // Swaps the current year's last digit for the code digit. In 2031, '8' gives 2038 and
            // '0' gives 2030; the result never moves to another decade.
            return thisYear - lastDigit + yearDigit;
        }

        private void ParseNonMonthSymbolString(string str)
        {
            // Upper-casing lets lower-case input match the upper-case patterns. Patterns are tried
            // in order, and the first match sets the fields and returns.
            str = str.ToUpper();

            // Root of 3–5 letters, then month letter and year digit. For example "ABCC4" gives
            // root "ABC" and month 3 of the year ending in 4.
            Regex futureReg = new Regex("^[A-Z]{3,5}[A-L][0-9]$");
            if (futureReg.IsMatch(str))
            {
                int monthPos = str.Length - 2;
                string id = str.Substring(0, monthPos);
                int yyyymm = ParseTaiwanFutureYYYYMM(str[monthPos + 1], str[monthPos]);
                SymbolID = id;
                Market = MarketType.TwFut;
                Cate = CommodityCategory.Future;
                YYYYMM = yyyymm;
                return;
            }

            // Two months on one root, such as "ABCC4/F4". Side2 is always SideIsLeg2 for this
            // form.
            Regex futureSpreadReg = new Regex("^[A-Z]{3,5}[A-L][0-9]/[A-L][0-9]$");
            if (futureSpreadReg.IsMatch(str))
            {
                int monthPos = str.Length - 5;
                string id = str.Substring(0, monthPos);
                int yyyymm = ParseTaiwanFutureYYYYMM(str[monthPos + 1], str[monthPos]);
                int yyyymm2 = ParseTaiwanFutureYYYYMM(str[monthPos + 4], str[monthPos + 3]);
                SymbolID = id;
                Market = MarketType.TwFut;
                Cate = CommodityCategory.Future;
                YYYYMM = yyyymm;
                SymbolID2 = id;
                YYYYMM2 = yyyymm2;
                Side2 = BrokerSymbolSide2.SideIsLeg2;
                return;
            }

            // Fixed positions: a 3-character root, a 5-digit strike at 3..7, a month letter at 8
            // and a year digit at 9. For example "ABC18000C4" is an 18000 call.
            Regex optionReg = new Regex("^[A-Z]{2}[A-Z1-5][0-9]{5}[A-X][0-9]$");
            if (optionReg.IsMatch(str))
            {
                string id = str.Substring(0, 3);
                double strike;
                double.TryParse(str.Substring(3, 5), out strike);
                OptionType optType;
                int yyyymm = ParseOptionYYYYMM(str[9], str[8], out optType);
                SymbolID = id;
                Market = MarketType.TwFut;
                Cate = CommodityCategory.Option;
                YYYYMM = yyyymm;
                OptType = optType;
                OptStrikPrice = strike;
                return;
            }

            // The second root takes four characters in the pattern, as in "ABCC4/DEFXF4", but only
            // the first three become SymbolID2. Its month letter and year are read at indexes 10
            // and 11.
            Regex futureCrossReg = new Regex("^[A-Z]{2}[A-Z1-5][A-L][0-9]/[A-Z]{2}[A-Z1-5][A-Z0-9][A-L][0-9]$");
            if (futureCrossReg.IsMatch(str))
            {
                string id = str.Substring(0, 3);
                string id2 = str.Substring(6, 3);
                int yyyymm = ParseTaiwanFutureYYYYMM(str[4], str[3]);
                int yyyymm2 = ParseTaiwanFutureYYYYMM(str[11], str[10]);
                SymbolID = id;
                Market = MarketType.TwFut;
                Cate = CommodityCategory.Future;
                YYYYMM = yyyymm;
                SymbolID2 = id2;
                YYYYMM2 = yyyymm2;
                Side2 = BrokerSymbolSide2.SideIsLeg2;
                return;
            }

            // "ABC18000C4/F4" style. Both legs share root and strike; the separator at index 10
            // sets Side2, and leg two's month and call/put come from index 11.
            Regex optionMonthSpreadReg = new Regex("^[A-Z]{2}[A-Z1-5][0-9]{5}[A-X][0-9][/:-][A-X][0-9]$");
            if (optionMonthSpreadReg.IsMatch(str))
            {
                string id = str.Substring(0, 3);
                double strike;
                double.TryParse(str.Substring(3, 5), out strike);
                OptionType optType;
                int yyyymm = ParseOptionYYYYMM(str[9], str[8], out optType);
                OptionType optType2;
                int yyyymm2 = ParseOptionYYYYMM(str[12], str[11], out optType2);
                BrokerSymbolSide2 side = BrokerSymbolSide2.None;
                switch (str[10])
                {
                    case '-':
                        side = BrokerSymbolSide2.SideIsLeg1;
                        break;
                    case '/':
                        side = BrokerSymbolSide2.SideIsLeg2;
                        break;
                    case ':':
                        side = BrokerSymbolSide2.SameSide;
                        break;
                }
                SymbolID = id;
                Market = MarketType.TwFut;
                Cate = CommodityCategory.Option;
                YYYYMM = yyyymm;
                OptType = optType;
                OptStrikPrice = strike;
                SymbolID2 = id;
                YYYYMM2 = yyyymm2;
                Side2 = side;
                OptStrikPrice2 = strike;
                OptType2 = optType2;
                return;
            }

            // "ABC18000/18500C4" style. The legs differ only in strike, so month and option type
            // are shared.
            Regex optionStrikeSpreadReg = new Regex("^[A-Z]{2}[A-Z1-5][0-9]{5}/[0-9]{5}[A-X][0-9]$");
            if (optionStrikeSpreadReg.IsMatch(str))
            {
                string id = str.Substring(0, 3);
                double strike;
                double.TryParse(str.Substring(3, 5), out strike);
                double strike2;
                double.TryParse(str.Substring(9, 5), out strike2);
                OptionType optType;
                int yyyymm = ParseOptionYYYYMM(str[15], str[14], out optType);
                SymbolID = id;
                Market = MarketType.TwFut;
                Cate = CommodityCategory.Option;
                YYYYMM = yyyymm;
                OptType = optType;
                OptStrikPrice = strike;
                SymbolID2 = id;
                YYYYMM2 = yyyymm;
                Side2 = BrokerSymbolSide2.SideIsLeg2;
                OptStrikPrice2 = strike2;
                OptType2 = optType;
                return;
            }

            // "ABC18000C4/DEFF4" style. The second leg has no strike of its own and reuses the
            // first leg's strike.
            Regex optionCrossReg = new Regex("^[A-Z]{2}[A-Z1-5][0-9]{5}[A-X][0-9]/[A-Z]{2}[A-Z1-5][A-X][0-9]$");
            if (optionCrossReg.IsMatch(str))
            {
                string id = str.Substring(0, 3);
                string id2 = str.Substring(11, 3);
                double strike;
                double.TryParse(str.Substring(3, 5), out strike);
                OptionType optType;
                int yyyymm = ParseOptionYYYYMM(str[9], str[8], out optType);
                OptionType optType2;
                int yyyymm2 = ParseOptionYYYYMM(str[15], str[14], out optType2);
                SymbolID = id;
                Market = MarketType.TwFut;
                Cate = CommodityCategory.Option;
                YYYYMM = yyyymm;
                OptType = optType;
                OptStrikPrice = strike;
                SymbolID2 = id2;
                YYYYMM2 = yyyymm2;
                Side2 = BrokerSymbolSide2.SideIsLeg2;
                OptStrikPrice2 = strike;
                OptType2 = optType2;
                return;
            }

            // "ABC18000C4:18500O4" style. Each leg has its own strike, month and call/put, and
            // Side2 is SameSide.
            Regex optionSameSideReg = new Regex("^[A-Z]{2}[A-Z1-5][0-9]{5}[A-X][0-9]:[0-9]{5}[A-X][0-9]$");
            if (optionSameSideReg.IsMatch(str))
            {
                string id = str.Substring(0, 3);
                double strike;
                double.TryParse(str.Substring(3, 5), out strike);
                double strike2;
                double.TryParse(str.Substring(11, 5), out strike2);
                OptionType optType;
                int yyyymm = ParseOptionYYYYMM(str[9], str[8], out optType);
                OptionType optType2;
                int yyyymm2 = ParseOptionYYYYMM(str[17], str[16], out optType2);
                SymbolID = id;
                Market = MarketType.TwFut;
                Cate = CommodityCategory.Option;
                YYYYMM = yyyymm;
                OptType = optType;
                OptStrikPrice = strike;
                SymbolID2 = id;
                YYYYMM2 = yyyymm2;
                Side2 = BrokerSymbolSide2.SameSide;
                OptStrikPrice2 = strike2;
                OptType2 = optType2;
                return;
            }

            // Four leading digits mark a stock, for example "2330".
            if (IsTWStock(str))
            {
                SymbolID = str;
                Market = MarketType.TwStk;
                Cate = CommodityCategory.Stock;
                OptType = OptionType.Unknow;
                return;
            }

            // Unrecognised text becomes the upper-cased root, and every other field is left as it
            // was.
            SymbolID = str;
        }

        /// <summary>
        /// Returns After for the first pair whose Before equals the text; with no match the text
        /// comes back unchanged, null included.
        /// </summary>
        public static string Cover(string txt, Conversion[] covers)
        {
            foreach (Conversion conv in covers)
            {
                if (txt == conv.Before)
                    return conv.After;
            }
            return txt;
        }

        /// <summary>
        /// The reverse of Cover: matches on After and returns Before.
        /// </summary>
        public string Recover(string txt, Conversion[] covers)
        {
            foreach (Conversion conv in covers)
            {
                if (txt == conv.After)
                    return conv.Before;
            }
            return txt;
        }

        public string YMtoCode(string root, int ym, MonthFormat format, OptionType otype = OptionType.Unknow, double stkprice = 0d)
        {
            // A zero or negative month means no delivery, so only the root is returned.
            if (ym <= 0)
                return root;

            // For example 202403 gives yy 24 and mm 3.
            int yy = ym / 100 % 100;
            int mm = ym % 100;

            if (otype == OptionType.Unknow)
            {
                switch (format)
                {
                    case MonthFormat.YYMM:
                        return string.Format("{0}.{1:D2}{2:D2}", root, yy, mm);
                    case MonthFormat.YMM:
                        // YMM keeps one year digit, giving "ABC403".
                        return string.Format("{0}{1}{2:D2}", root, yy % 10, mm);
                    case MonthFormat.mYY:
                        // FrFut uses the international letter table and other markets the A..L
                        // table, so March 2024 is "ABCH24" or "ABCC24". mm must be 1..12, or
                        // indexing the table throws.
                        if (Market == MarketType.FrFut)
                            return string.Format("{0}{1}{2:D2}", root, _FUTURES_DELIVERY_MONTH[mm - 1], yy);
                        return string.Format("{0}{1}{2:D2}", root, _FUTURES_DELIVERY_MONTH_TAIWAN[mm - 1], yy);
                    case MonthFormat.mY:
                        if (Market == MarketType.FrFut)
                            return string.Format("{0}{1}{2}", root, _FUTURES_DELIVERY_MONTH[mm - 1], yy % 10);
                        return string.Format("{0}{1}{2}", root, _FUTURES_DELIVERY_MONTH_TAIWAN[mm - 1], yy % 10);
                    case MonthFormat.mm:
                        // The year is dropped, giving "ABC03".
                        return string.Format("{0}{1:D2}", root, mm);
                    default:
                        return root;
                }
            }

            // For options, YYMM uses the spaced dotted form. Every other format uses the compact
            // strike-plus-letter form that ParseNonMonthSymbolString reads back.
            switch (format)
            {
                case MonthFormat.YYMM:
                    if (otype == OptionType.Call)
                        return string.Format("{0}.{1:D2}{2:D2} C {3}", root, yy, mm, stkprice);
                    if (otype == OptionType.Put)
                        return string.Format("{0}.{1:D2}{2:D2} P {3}", root, yy, mm, stkprice);
                    break;
                default:
                    // The strike is truncated and zero-padded to five digits. A March 2024 call at
                    // 18000 becomes "ABC18000C4", and the put "ABC18000O4".
                    int strike = (int)stkprice;
                    if (otype == OptionType.Call)
                        return string.Format("{0}{1:D5}{2}{3}", root, strike, (char)(mm + 'A' - 1), yy % 10);
                    if (otype == OptionType.Put)
                        return string.Format("{0}{1:D5}{2}{3}", root, strike, (char)(mm + 'M' - 1), yy % 10);
                    break;
            }
            // Reached by an option type other than Call or Put, which has no rendering.
            return root;
        }

        public int CodeToYM(string code, MonthFormat format, out string root)
        {
            // root keeps the whole code if a Substring below throws, and the catch then returns 0.
            root = code;
            int yy = 0;
            int mm = 0;
            try
            {
                string tail;
                switch (format)
                {
                    case MonthFormat.YYMM:
                        // For YYMM the last five characters hold the dot and digits, so "ABC.2403"
                        // gives root "ABC", yy 24 and mm 3.
                        tail = code.Substring(code.Length - 5);
                        root = code.Substring(0, code.Length - 5);
                        if (tail.Length == 5)
                        {
                            if (int.TryParse(tail.Substring(1, 2), out yy))
                                int.TryParse(tail.Substring(3, 2), out mm);
                        }
                        else if (tail.Length == 4 && int.TryParse(tail.Substring(0, 2), out yy))
                        {
                            int.TryParse(tail.Substring(2, 2), out mm);
                        }
                        break;
                    case MonthFormat.YMM:
                        tail = code.Substring(code.Length - 3);
                        root = code.Substring(0, code.Length - 3);
                        if (tail.Length == 3)
                        {
                            if (int.TryParse(tail.Substring(0, 1), out yy))
                                yy += DateTime.Today.Year / 10 % 10 * 10;
                            int.TryParse(tail.Substring(1, 2), out mm);
                        }
                        break;
                    case MonthFormat.mYY:
                        tail = code.Substring(code.Length - 3);
                        root = code.Substring(0, code.Length - 3);
                        // Month letters are read with the table YMtoCode writes for the market.
                        if (tail.Length == 3 && int.TryParse(tail.Substring(1, 2), out yy))
                            mm = Market == MarketType.FrFut ? GetFutureDeliveryMonthCode(tail[0]) : GetTaiwanFuturesDeliveryMonthCode(tail[0]);
                        break;
                    case MonthFormat.mY:
                        tail = code.Substring(code.Length - 2);
                        root = code.Substring(0, code.Length - 2);
                        // Trace for "ABCC4" in 2031 with a non-FrFut market: tail "C4", yy 4+30=34
                        // and mm 3, so the result is 203403. An unknown letter leaves mm 0.
                        if (tail.Length == 2 && int.TryParse(tail.Substring(1, 1), out yy))
                        {
                            yy += DateTime.Today.Year / 10 % 10 * 10;
                            mm = Market == MarketType.FrFut ? GetFutureDeliveryMonthCode(tail[0]) : GetTaiwanFuturesDeliveryMonthCode(tail[0]);
                        }
                        break;
                    case MonthFormat.mm:
                        tail = code.Substring(code.Length - 2);
                        root = code.Substring(0, code.Length - 2);
                        if (tail.Length == 2 && int.TryParse(tail, out mm))
                            yy = DateTime.Today.Year % 100;
                        break;
                }
                // The century comes from today. Fields that failed to parse stay 0, so text with
                // no readable month still gives a value like 200000 rather than 0.
                return DateTime.Today.Year / 100 % 100 * 10000 + yy * 100 + mm;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Virtual so derived symbols can react to a format change. With no argument it resets to
        /// mY.
        /// </summary>
        public virtual void SetOMonthFormat(MonthFormat mon = MonthFormat.mY)
        {
            O_MonthFormat = mon;
        }

        #endregion
        //----------------------------------------
        #region Constants

        internal static readonly string _FUTURES_DELIVERY_MONTH = "FGHJKMNQUVXZ";
        /// <summary>
        /// Taiwan futures letters: index mm−1 gives the letter for month mm, and YMtoCode writes
        /// these for any market other than FrFut.
        /// </summary>
        internal static readonly string _FUTURES_DELIVERY_MONTH_TAIWAN = "ABCDEFGHIJKL";
        internal static readonly string _OPTION_CALL_DELIVERY_MONTH = "ABCDEFGHIJKL";
        internal static readonly string _OPTION_PUT_DELIVERY_MONTH = "MNOPQRSTUVWX";
        /// <summary>
        /// Used by IsTWStock: any text starting with four digits counts as a stock.
        /// </summary>
        private static string _STOCK_SYMBOL_PATTERN = "^[0-9]{4}.*$";
        private static Regex _REG = new Regex(_STOCK_SYMBOL_PATTERN);

        #endregion
    }
}
