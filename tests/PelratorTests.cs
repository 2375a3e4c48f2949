/*
 * Checks OrderParam's ToString text, the constructor that builds a split order from a parent order
 * plus a SymbolSetting, and RecordLog. Parent builds a new parent order with two accounts and two
 * symbol legs on each call, so each test starts from its own copy.
 */
using Core.BaseBroker;
using Core.PELRATOR;
using Core.Setting.OrderAccount;
using Core.Setting.SymbolGroup;
using Xunit;

namespace Tests
{
    public class PelratorTests
    {
        /// <summary>
        /// Each value here differs from the others, and Quantity 9 differs from the SymbolSetting's
        /// OrderQuantity 4, so the split test can tell which source the child took a field from.
        /// </summary>
        static OrderParam Parent() => new OrderParam
        {
            OrderGroupName = "G1", TradeID = 7, OrderID = 3, Account = "ACC", Exchange = "TAIFEX", MC_SymbolName = "TXF",
            Price = 18000, TriggerPrice = 17990, MultiplePrice = 2, Quantity = 9,
            AccountInfos = new[] { new OrderAccountInfo { Key = "A1" }, new OrderAccountInfo { Key = "A2" } },
            OrderSymbolInfos = new[]
            {
                new OrderSymbolInfo { SymbolName = "TXF", BS = BuySell.Buy, MultiplePrice = 1, Qty = 2 },
                new OrderSymbolInfo { SymbolName = "MXF", BS = BuySell.Sell, MultiplePrice = 4, Qty = 1 },
            },
        };

        [Fact]
        public void OrderParamGivesItsTextForm()
        {
            // The expected text leaves out Price, TriggerPrice, MultiplePrice and Quantity, joins
            // account keys with '|', and prints each leg as name(BS, MultiplePrice, Qty), with
            // legs also joined by '|'.
            Assert.Equal("OrderGroupName=G1, TradeID=7, OrderID=3, Account=ACC, AcctInfos=A1|A2, Exch=TAIFEX, MC_Symbol=TXF, SymbolInfos=TXF(Buy, 1, 2)|MXF(Sell, 4, 1)",
                Parent().ToString());
        }

        [Fact]
        public void SplitOrderKeepsParentKeyAndTakesSymbolSetting()
        {
            var p = Parent();
            var symb = new SymbolSetting { SymbolMod = new SymbolMod { Symbol = "MXF.2706" }, Market = MarketType.TwFut, OrderQuantity = 4 };
            var split = new OrderParam(p, symb, BuySell.Sell, OrderEType.Exit);
            // A new OrderParam gets an AppOrdKey different from Parent's, so the equality on the
            // next line shows the split copies the parent's key rather than making its own.
            Assert.NotEqual(p.AppOrdKey, new OrderParam().AppOrdKey);
            Assert.Equal(p.AppOrdKey, split.AppOrdKey);
            // The three prices come from the parent, but Quantity is 4 from symb.OrderQuantity,
            // not the parent's 9.
            Assert.Equal((18000d, 17990d, 2d, 4), (split.Price, split.TriggerPrice, split.MultiplePrice, split.Quantity));
            Assert.Same(p.AccountInfos, split.AccountInfos);
            Assert.Equal((BuySell.Sell, OrderEType.Exit), (split.Action, split.Etype));
            Assert.Same(symb.SymbolMod, split.OrderSetting.SymbolMod);
            Assert.Equal(MarketType.TwFut, split.OrderSetting.Market);
            // The split keeps the parent's header fields, but its SymbolInfos part is empty, so
            // the parent's two legs do not show in its text.
            Assert.EndsWith("AcctInfos=A1|A2, Exch=TAIFEX, MC_Symbol=TXF, SymbolInfos=", split.ToString());
        }

        [Fact]
        public void RecordLogAppendsLines()
        {
            var p = new OrderParam();
            p.RecordLog("first");
            p.RecordLog("second");
            // Each entry ends with a newline, so trimming the last one before splitting gives one
            // element per RecordLog call. lines[1] ending in " second" shows that entries are
            // appended in call order after a prefix.
            var lines = p.Log.TrimEnd('\n').Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" second", lines[1]);
        }
    }
}
