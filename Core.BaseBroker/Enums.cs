/*
 * Enumerations shared by the broker code: brokers, internal work kinds, account markets, cancel
 * and order states, result codes, order and inventory kinds, and log levels. Several members carry
 * DescriptionAttribute display text, which can be read back through reflection. Some enums use bit
 * values that can be combined. Two enums end in a Count member equal to the number of real
 * members.
 */
using System;
using System.ComponentModel;

namespace Core.BaseBroker
{
    /// <summary>券商。</summary>
    public enum EBroker
    {
        None,
        /// <summary>群益證券</summary>
        Capital,
        /// <summary>群益證券speedy環境</summary>
        CapitalSpeedy,
        Concord,
        JihSun,
        Sors,
        /// <summary>元大期貨</summary>
        Yuanta,
        /// <summary>元大期貨speedy環境</summary>
        YuantaSpeedy,
        /// <summary>SGX</summary>
        CapitalSGX,
        Cathay,
        HuaNan,
        KGI,
        ML,
        President,
        Fenvivia,
    }

    /// <summary>
    /// Internal to this assembly; lists the kinds of broker request.
    /// </summary>
    internal enum EWork
    {
        Send,
        Cancel,
        CancelAll,
        ChangeValue,
        ChangePrice,
        QueryOrder,
        QueryInventory,
    }

    /// <summary>
    /// Not marked [Flags], but the values are single bits (1, 2, 4, 8). All is 0xFFFF, which sets
    /// every one of those bits, so masks can be tested with bitwise AND.
    /// </summary>
    public enum AccMarket
    {
        None = 0x0000,
        TwStk = 0x0001,
        TwFut = 0x0002,
        FrStk = 0x0004,
        FrFut = 0x0008,
        All = 0xFFFF
    };

    /// <summary>
    /// Values are single bits so states can be OR-ed; the gap at 64 is unused.
    /// </summary>
    [Flags]
    public enum BrokerCancelState
    {
        //--- 刪單 -------------------
        /// <summary>message DIS-ORG-2-RPT, not send cancel request </summary>
        NoCancel = 1,
        /// <summary>message DIS-ORG-2-RPT, not send cancel request </summary>
        NoConnection = 2,
        /// <summary>message DIS-ORG-2, wait assign orderkey in the report </summary>
        WaittingOrderKey = 4,
        /// <summary>message DIS-ORG-2, send cancel request </summary>
        Sending = 8,
        /// <summary>message "Fail" </summary>
        CancelFail = 16,
        /// <summary>message "StrResultCode ="000000000000", SrcRefID==OrderKey, DstOrdNo=="000000000000"</summary>
        Canceled = 32,

        //--- 改價 -------------------
        ChgPri = 128,

        //--- 改量 -------------------
        ChgQty = Canceled | 256
    };

    /// <summary>
    /// Values are explicit, so they stay fixed if members are reordered.
    /// </summary>
    public enum BrokerOrderStatus {
        Idle =              0,
        PreNewSending =     1,
        CurNewSending =     2,
        UnknowNew =         3,
        PreSubmitted =      4,
        Submitted =         5,
        PartFilled =        6,
        Canceled =          7,
        Rejected =          8,
        FullFilled =        9,
        TDayChanged =       10
    }

    /// <summary>
    /// The underlying type is long because 0xFF000000 (4278190080) is larger than int.MaxValue.
    /// </summary>
    public enum BrokerResultCode : long
    {
        Success = 0x00000000,
        /// <summary>
        /// Failure codes all share the 0xFF high byte, and the low bytes 0 to 5 tell them apart.
        /// </summary>
        UnknowResult = 0xFF000000,
        UnknowStrResultCode = 0xFF000001,
        UnknowBrokerOrder = 0xFF000002,
        NoConnection = 0xFF000003,
        NewOrderError = 0xFF000004,
        AmendOrderError = 0xFF000005
    }

    public enum BrokerResultType
    {
        NewOrder = 0,
        NewOrderResult,
        NewOrderReport,
        AmendResult,
    }

    /// <summary>
    /// Tells how a two-leg symbol's side relates to its legs.
    /// </summary>
    public enum BrokerSymbolSide2
    {
        None,
        SameSide,
        SideIsLeg1,
        SideIsLeg2,
    }

    /// <summary>
    /// Void, Buy and Sell take 0, 1 and 2, the same numbers as OrderSide's Unknow, Buy and Sell.
    /// </summary>
    public enum BuySell
    {
        Void,
        Buy,
        Sell
    }

    public enum CommodityCategory
    {
        Unknow,
        Index,
        Stock,
        Future,
        Option,
        Both,
    }
    
    public enum Condition
    {
        None,
        Dividend,
        Continuous
    }

    public enum DealReplyFlag
    {
        None,
        PartDeal,
        DealOK,
        DealFail,
        Timeout,
    }

    /// <summary>
    /// 公司別-期權系統辨別使用
    /// 華南-Handtech老系統=5
    /// </summary>
    public enum MCKind
    {
        /// <summary>
        /// Profession has no explicit value and takes 1. The remaining members are numbered
        /// explicitly from 2 to 7.
        /// </summary>
        None  = 0,
        /// <summary>專業系統</summary>
        Profession,
        /// <summary>元大系統</summary>
        Yuanta = 2,
        /// <summary>群益系統，和元大的相似</summary>
        Capital = 3,
        Concord = 4,
        /// <summary>華南老系統</summary>
        Huanan = 5,
        /// <summary>華南新系統，併購第一金證-威控</summary>
        President = 6,
        /// <summary>凱基證券，Proteus風控-群益</summary>
        KGI = 7,
    }

    public enum InventoryKind
    {
        /// <summary>
        /// Members run from 0 (Net) to 15 (HdgShortTd), so Count is 16 and can size arrays indexed
        /// by this enum.
        /// </summary>
        [DescriptionAttribute( "淨庫存" )]
        Net = 0,
        /// <summary>現股（集保）</summary>
        [DescriptionAttribute( "現股(集保)" )]
        StockGn,
        /// <summary>融資</summary>
        [DescriptionAttribute( "融資" )]
        StockCr,
        /// <summary>融券</summary>
        [DescriptionAttribute( "融券" )]
        StockDb,
        /// <summary>投機多方昨倉</summary>
        [DescriptionAttribute( "投機多方昨倉" )]
        SpcLongYd,
        /// <summary>投機多方今倉</summary>
        [DescriptionAttribute( "投機多方今倉" )]
        SpcLongTd,
        /// <summary>投機空方昨倉</summary>
        [DescriptionAttribute( "投機空方昨倉" )]
        SpcShortYd,
        /// <summary>投機空方今倉</summary>
        [DescriptionAttribute( "投機空方今倉" )]
        SpcShortTd,
        /// <summary>套利多方昨倉</summary>
        [DescriptionAttribute( "套利多方昨倉" )]
        ArbLongYd,
        /// <summary>套利多方今倉</summary>
        [DescriptionAttribute( "套利多方今倉" )]
        ArbLongTd,
        /// <summary>套利空方昨倉</summary>
        [DescriptionAttribute( "套利空方昨倉" )]
        ArbShortYd,
        /// <summary>套利空方今倉</summary>
        [DescriptionAttribute( "套利空方今倉" )]
        ArbShortTd,
        /// <summary>套保多方昨倉</summary>
        [DescriptionAttribute( "套保多方昨倉" )]
        HdgLongYd,
        /// <summary>套保多方今倉</summary>
        [DescriptionAttribute( "套保多方今倉" )]
        HdgLongTd,
        /// <summary>套保空方昨倉</summary>
        [DescriptionAttribute( "套保空方昨倉" )]
        HdgShortYd,
        /// <summary>套保空方今倉</summary>
        [DescriptionAttribute( "套保空方今倉" )]
        HdgShortTd,

        /// <summary>庫存種類數量</summary>
        [DescriptionAttribute( "庫存種類數量" )]
        Count
    }

    /// <summary>
    /// Uses sequential numbers, unlike AccMarket's bit values. TwStk and TwFut have the same
    /// numbers in both enums, but FrStk is 3 here and 4 there, and FrFut is 4 here and 8 there, so
    /// a numeric cast between the two maps them differently.
    /// </summary>
    public enum MarketType
    {
        None=0,
        [DescriptionAttribute( "台灣股票" )]
        TwStk,
        [DescriptionAttribute( "台灣期貨" )]
        TwFut,
        [DescriptionAttribute( "國外股票" )]
        FrStk,
        [DescriptionAttribute( "國外期貨" )]
        FrFut,
    }

    public enum MonthFormat
    {
        unknow, YYMM, YMM, mYY, mY, mm
    };

    public enum OptionType
    {
        Unknow,
        /// <summary>賣權</summary>
        Put,
        /// <summary>買權</summary>
        Call
    }

    /// <summary>Order EType.</summary>
    public enum OrderEType
    {
        /// <summary>
        /// DayTrade through HdgCloseToday take 0 to 17, so Count is 18.
        /// </summary>
        [DescriptionAttribute("當沖")]
        DayTrade,
        /// <summary>New</summary>
        [DescriptionAttribute( "新倉" )]
        Entry,
        /// <summary>Clear</summary>
        [DescriptionAttribute( "平倉" )]
        Exit,
        [DescriptionAttribute( "自動" )]
        Auto,

        [DescriptionAttribute( "現股當沖" )]
        StockDayTrade,
        /// <summary>現股(集保)</summary>
        [DescriptionAttribute( "現股(集保)" )]
        StockGn,
        /// <summary>現股(集保)賣</summary>
        [DescriptionAttribute( "現股(集保)" )]
        StockInvGn,
        /// <summary>融資</summary>
        [DescriptionAttribute( "融資" )]
        StockCr,
        /// <summary>融券</summary>
        [DescriptionAttribute( "融券" )]
        StockDb,
        /// <summary>投機新倉</summary>
        [DescriptionAttribute( "投機新倉" )]
        SpcOpen,
        /// <summary>投機平昨倉</summary>
        [DescriptionAttribute( "投機平昨" )]
        SpcCloseYesterday,
        /// <summary>投機平今倉</summary>
        [DescriptionAttribute( "投機平今" )]
        SpcCloseToday,
        /// <summary>套利新倉</summary>
        [DescriptionAttribute( "套利新倉" )]
        ArbOpen,
        /// <summary>套利平昨倉</summary>
        [DescriptionAttribute( "套利平昨" )]
        ArbCloseYesterday,
        /// <summary>套利平今倉</summary>
        [DescriptionAttribute( "套利平今" )]
        ArbCloseToday,
        /// <summary>套保新倉</summary>
        [DescriptionAttribute( "套保新倉" )]
        HdgOpen,
        /// <summary>套保平昨倉</summary>
        [DescriptionAttribute( "套保平昨" )]
        HdgCloseYesterday,
        /// <summary>套保平今倉</summary>
        [DescriptionAttribute( "套保平今" )]
        HdgCloseToday,
        Count
    }

    public enum OrderPType
    {
        /// <summary>Market price</summary>
        Market,
        /// <summary>Stop price</summary>
        Stop,
        /// <summary>Limit-price</summary>
        Limit,
        StopLimit
    }

    public enum OrderReplyFlag
    {
        SendOK,
        SendFail,
        OrderOK,
        OrderFail,
        CancelOK,
        CancelFail,
        Timeout
    }

    /// <summary>Order type.</summary>
    public enum OrderSide
    {
        Unknow = 0,
        Buy = 1,
        Sell = 2,
    }

    /// <summary>交易回報(或通知)類型，判斷成交回報為完全或部份。</summary>
    public enum MatchRptType
    {
        /// <summary>
        /// Same numbering as MatchType: Summary is 0 and Single is 1.
        /// </summary>
        Summary = 0,
        Single
    }
    /// <summary>委託記錄成交回報類別</summary>
    public enum MatchType
    {
        /// <summary>Summary</summary>
        Summary = 0,
        /// <summary>Single</summary>
        Single
    }
    /// <summary>application-log</summary>
    public enum LogFlag
    {
        Log,
        Warring,
        Error,
        Detail,
    }
}
