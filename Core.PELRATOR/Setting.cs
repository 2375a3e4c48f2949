/*
 * Holds the order settings for one symbol. OrderSetting pairs a SymbolMod with a market type. The
 * SymbolGroup types carry a symbol's name, side, price multiple and quantity. OrderAccountInfo
 * carries only a Key, and SettingType and SettingList.Setting declare no members.
 */
using Core.BaseBroker;
using Core.Setting.SymbolGroup;

namespace Core.Setting
{
    /// <summary>
    /// An order's setting for one symbol; a split order builds its own from the parent's.
    /// </summary>
    public class OrderSetting
    {
        public SymbolMod SymbolMod { get; set; }
        public MarketType Market { get; set; }

        /// <summary>
        /// Sets SymbolMod and Market from the arguments.
        /// </summary>
        public OrderSetting(OrderSetting parent, SymbolMod symbolMod, MarketType market)
        {
            SymbolMod = symbolMod;
            Market = market;
        }
    }
}

namespace Core.Setting.SettingEnums
{
    public enum SettingType
    {
    }
}

namespace Core.Setting.OrderGroupList
{
    public class SettingList
    {
        public class Setting
        {
        }
    }
}

namespace Core.Setting.OrderAccount
{
    public class OrderAccountInfo
    {
        public string Key { get; set; }
    }
}

namespace Core.Setting.SymbolGroup
{
    public class SymbolMod
    {
        public string Symbol { get; set; }
    }

    /// <summary>
    /// Per-symbol record of a symbol, its market and an order quantity.
    /// </summary>
    public class SymbolSetting
    {
        public SymbolMod SymbolMod { get; set; }
        public MarketType Market { get; set; }
        public int OrderQuantity { get; set; }
    }

    /// <summary>
    /// One symbol's line, with its name, BuySell side, price multiple and quantity.
    /// </summary>
    public class OrderSymbolInfo
    {
        public string SymbolName { get; set; }
        public BuySell BS { get; set; }
        public double MultiplePrice { get; set; }
        public int Qty { get; set; }
    }
}
