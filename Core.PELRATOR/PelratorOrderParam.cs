/*
 * Holds the data for orders in this area. OrderParam carries the account, symbol, price, quantity
 * and setting values for one order. PelratorOrder pairs an OrderParam with a random key of its
 * own, SendedOrder stamps a broker order with a number and a send time, and RpOrder pairs a broker
 * order with the BrokerWrapper it belongs to. The copy constructor of OrderParam builds a
 * per-symbol piece from a parent order and keeps the parent's AppOrdKey. RecordLog appends
 * time-stamped lines to a text log that is read through Log.
 */
using System;

using Core.BaseBroker;
using Core.Setting;
using Core.Setting.SettingEnums;
using Core.Setting.OrderGroupList;
using Core.Setting.OrderAccount;
using Core.Setting.SymbolGroup;

namespace Core.PELRATOR
{
    /// <summary>
    /// AppOrderKey is drawn on its own here and is a separate value from the wrapped param's
    /// AppOrdKey.
    /// </summary>
    class PelratorOrder
    {
        public OrderParam Param { get; private set; }
        public string AppOrderKey { get; private set; } = string.Empty;
        public PelratorOrder(OrderParam param)
        {
            AppOrderKey = GenerateShortGuid();
            Param = param;
        }
        private string GenerateShortGuid()
        {
            // The first 8 bytes of a new Guid read as a signed long, then % int.MaxValue;
            // C# remainder keeps the sign, so the key ranges from -2147483646 to
            // 2147483646 and may start with '-'. Keys are random, so two orders can share one.
            return (BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) % int.MaxValue).ToString();
        }
    }

    public class OrderParam
    {
        /// <summary> Application Order Key 自動下單用</summary>
        public string AppOrdKey { get; private set; } = string.Empty;

        public string OrderGroupName;

        public int TradeID;
        /// <summary> TradeID 對應主畫面委託單的 index </summary>
        public int OrderID;

        public string Account;
        public OrderAccountInfo[] AccountInfos;



        public string Exchange;

        public OrderSymbolInfo[] OrderSymbolInfos;



        public string MC_SymbolName;
        /// <summary> 類別名稱，Setting層定義 </summary>
        public OrderSetting OrderSetting;
        /// <summary> 類別設定，Setting層解讀 </summary>
        public SettingList.Setting Setting;

        public BuySell Action;
        /// <summary> 原始設定 </summary>
        public OrderPType OriginalPtype;
        /// <summary> 最終送出的 Ptype </summary>
        public OrderPType Ptype;

        public OrderEType Etype;

        public TimeInForce Tif;
        /// <summary> 未處理前原始價格 </summary>
        public double OrigOrderPrice;
        /// <summary> 未處理前原始觸發價格 </summary>
        public double OrigOrderTriggerPrice;
        /// <summary> OrigOrderPrice 經補償後(補跳數、補1跳或無補償)的價格 </summary>
        public double Price;

        public double TriggerPrice;

        /// <summary>
        /// Starts at 1 for orders made with the parameterless constructor, while the copy
        /// constructor takes the parent's value.
        /// </summary>
        public double MultiplePrice = 1;
        /// <summary> 未處理前原始數量 </summary>
        public int OrigOrderQty;
        /// <summary> OrigOrderQty 經數量處理後 </summary>
        public int Quantity;

        public SettingType SettingType;

        /// <summary> 是否執行補洗價指令 </summary>
        internal bool DoWash = false;
        /// <summary> 是否啟動自動補單機制 </summary>
        internal bool DoAllowance = false;
        /// <summary> 是否啟動交叉單的自動下單機制 </summary>
        internal bool IsAutoOrder = false;



        public override string ToString()
        {
            string accts = "";
            string delimiter = "";
            // A null AccountInfos or OrderSymbolInfos, as the constructors may leave them, lists
            // nothing.
            foreach (var acct in this.AccountInfos ?? new OrderAccountInfo[0])
            {
                // Account keys are joined with '|', so two accounts give "k1|k2" and a single
                // account gives its key alone.
                accts += delimiter + acct.Key;
                delimiter = "|";
            }

            string symbs = "";
            delimiter = "";
            foreach (var symb in this.OrderSymbolInfos ?? new OrderSymbolInfo[0])
            {
                // Each symbol is shown as Name(BS, MultiplePrice, Qty), and entries are joined
                // with '|' in the same way as the accounts.
                symbs += string.Format("{0}{1}({2}, {3}, {4})", delimiter, symb.SymbolName, symb.BS, symb.MultiplePrice, symb.Qty);
                delimiter = "|";
            }

            return string.Format("OrderGroupName={0}, TradeID={1}, OrderID={2}, Account={3}, AcctInfos={4}, Exch={5}, MC_Symbol={6}, SymbolInfos={7}",
                this.OrderGroupName, this.TradeID, this.OrderID, this.Account, accts, this.Exchange, this.MC_SymbolName, symbs);
        }

        /// <summary> 當作單號使用 </summary>
        public OrderParam()
        {
            // A new key is drawn only here; the copy constructor reuses the parent's key instead.
            this.AppOrdKey = GenerateShortGuid();
        }

        /// <summary> 拆單內容的複製、設定 </summary>
        public OrderParam(OrderParam p, SymbolSetting symb, BuySell action, OrderEType etype)
        {
            // This local shadows the OrderSetting field and combines the parent's setting with the
            // SymbolMod and Market of the given symbol.
            OrderSetting OrderSetting = new OrderSetting(p.OrderSetting, symb.SymbolMod, symb.Market);
            var symbol = new Symbol(OrderSetting.SymbolMod.Symbol, p.Exchange, OrderSetting.Market, CommodityCategory.Both);

            // Every piece split from one parent carries the same AppOrdKey, so the key does not
            // tell the pieces apart.
            this.AppOrdKey = p.AppOrdKey;

            this.OrderGroupName = p.OrderGroupName;

            this.TradeID = p.TradeID;
            this.OrderID = p.OrderID;
            this.SettingType = p.SettingType;

            this.Account = p.Account;
            // The array reference is assigned rather than copied, so the parent and all its pieces
            // share one AccountInfos array.
            this.AccountInfos = p.AccountInfos;

            this.Exchange = p.Exchange;

            this.OrderSetting = OrderSetting;
            this.MC_SymbolName = p.MC_SymbolName;
            this.Setting = p.Setting;

            this.Action = action;
            // Only Ptype, Price and TriggerPrice come from the parent. OriginalPtype, the Orig*
            // values, OrderSymbolInfos and the Do/IsAutoOrder flags keep their defaults here.
            this.Ptype = p.Ptype;
            this.Etype = etype;

            this.Tif = p.Tif;
            this.Price = p.Price;
            this.TriggerPrice = p.TriggerPrice;
            // The quantity comes from the symbol setting, not from the parent's Quantity.
            this.Quantity = symb.OrderQuantity;

            this.MultiplePrice = p.MultiplePrice;
        }

        private string log = "";
        public string Log { get { return log; } }
        public void RecordLog(string txt)
        {
            // Each call adds one line stamped with local time to six fractional second digits,
            // then the text and a newline.
            log += string.Format("{0:yyyy/MM/dd HH:mm:ss:ffffff} {1}\n", DateTime.Now, txt);
        }

        private string GenerateShortGuid()
        {
            // Uses the same scheme as PelratorOrder, so this key may also be negative.
            return (BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) % int.MaxValue).ToString();
        }

    }

    public class SendedOrder
    {
        public Core.BaseBroker.Order Order;
        public int Number;

        public int SendTime;

        public SendedOrder(Core.BaseBroker.Order order, int number)
        {
            this.Order = order;

            this.Number = number;
            // The stamp has at most ten digits, and 1231235959 is below int.MaxValue, so parsing
            // succeeds. A leading zero is lost, so "0105093000" becomes 105093000.
            int.TryParse(DateTime.Now.ToString("MMddHHmmss"), out SendTime);
        }

        private string makeSendKey()
        {
            // Joins RegID, the account key and Number with '/', for example "R/A/3".
            return string.Format("{0}/{1}/{2}", this.Order.RegID, this.Order.AccRec.AccKey, this.Number);
        }
    }

    /// <summary>
    /// Holds a broker order together with its BrokerWrapper; both are set once in the constructor
    /// and then exposed read-only.
    /// </summary>
    public class RpOrder
    {
        private Core.BaseBroker.Order order;
        private BrokerWrapper broker;

        public RpOrder(Core.BaseBroker.Order ord, BrokerWrapper brk)
        {
            order = ord;
            broker = brk;
        }

        public Core.BaseBroker.Order Order
        {
            get { return order; }
        }

        public BrokerWrapper Broker
        {
            get { return broker; }
        }
    }
}
