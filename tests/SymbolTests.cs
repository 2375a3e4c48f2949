/*
 * Checks how Symbol parses code strings into ID, contract month, category, market and option
 * fields, and how it writes them back as M_Code, O_Code and SymbolCode. Codes are either dotted
 * (ID.YYMM, an optional second month or leg, an optional exchange suffix) or compact (ID, then a
 * month letter and a one-digit year; options put the strike before the letter). The market that is
 * passed in or deduced from the code decides which month each letter stands for.
 */
using System;
using Core.BaseBroker;
using Xunit;

namespace Tests
{
    public class SymbolTests
    {
        [Fact]
        public void DottedFutureAndCompactOptionParseAndFormatBack()
        {
            var fut = new Symbol("TXF.2706");
            Assert.Equal(("TXF", 202706, CommodityCategory.Future, MarketType.TwFut), (fut.SymbolID, fut.YYYYMM, fut.Cate, fut.Market));
            Assert.Equal("TXF.2706", fut.M_Code);
            Assert.Equal("TXF.2706", fut.SymbolCode);
            Assert.Equal("TXFF7", fut.O_Code);
            // A well-formed dotted code can still be rejected: the constructor throws
            // ArgumentException for TXF.2401.
            Assert.Throws<ArgumentException>(() => new Symbol("TXF.2401"));

            // In the compact option form the strike 18000 sits between the ID and the month
            // letter. F with year digit 4 gives 202406 and a call, and M_Code writes it in dotted
            // form with C and the strike.
            var opt = new Symbol("TXO18000F4");
            Assert.Equal(("TXO", 202406, OptionType.Call, 18000d), (opt.SymbolID, opt.YYYYMM, opt.OptType, opt.OptStrikPrice));
            Assert.Equal("TXO.2406 C 18000", opt.M_Code);
            Assert.Equal("TXO18000F4", opt.O_Code);
        }

        [Fact]
        public void CompactSpreadsSetBothLegs()
        {
            // A second leg after '/' that is only a month letter and a year reuses the first leg's
            // ID. Side2 marks it SideIsLeg2, and O_SymbolCode keeps the compact form.
            var spread = new Symbol("TXFF4/G4");
            Assert.Equal((202406, 202407, BrokerSymbolSide2.SideIsLeg2), (spread.YYYYMM, spread.YYYYMM2, spread.Side2));
            Assert.Equal("TXF.2406/2407", spread.SymbolCode);
            Assert.Equal("TXFF4/G4", spread.O_SymbolCode);

            // A second leg that has its own ID and a digit before the month letter takes that ID,
            // here MXF.
            var cross = new Symbol("TXFF4/MXF1G4");
            Assert.Equal(("MXF", 202407), (cross.SymbolID2, cross.YYYYMM2));
            Assert.Equal("TXF.2406/MXF.2407", cross.SymbolCode);

            // With two strikes and one month letter, both legs share 202406 and the call type;
            // only the strike differs.
            var strikes = new Symbol("TXO18000/18100F4");
            Assert.Equal((202406, OptionType.Call, 18100d), (strikes.YYYYMM2, strikes.OptType2, strikes.OptStrikPrice2));
            Assert.Equal("TXO.2406 C 18000/2406 C 18100", strikes.SymbolCode);

            // The second leg's ID is TX1 with G7, which gives 202707, and it takes the first leg's
            // call type.
            var optCross = new Symbol("TXO18000F4/TX1G7");
            Assert.Equal(("TX1", 202707, OptionType.Call), (optCross.SymbolID2, optCross.YYYYMM2, optCross.OptType2));

            // A dash in the dotted form sets Side2 to SideIsLeg1 instead, and SymbolCode keeps the
            // dash.
            var dotted = new Symbol("TXF.2706-2707");
            Assert.Equal((BrokerSymbolSide2.SideIsLeg1, "TXF", 202707), (dotted.Side2, dotted.SymbolID2, dotted.YYYYMM2));
            Assert.Equal("TXF.2706-2707", dotted.SymbolCode);
        }

        [Fact]
        public void MonthLettersFollowTheMarket()
        {
            // Under FrFut, H with year 7 decodes to 202703. Under TwFut the same letter in TXFH7
            // decodes to 202708, so the month each letter stands for depends on Market.
            var es = new Symbol(MarketType.FrFut, "CME", CommodityCategory.Future, "ESH7");
            Assert.Equal(("ES", 202703), (es.SymbolID, es.YYYYMM));
            Assert.Equal("ESH7", es.O_Code);
            // CodeToYM with MonthFormat.mYY reads a two-digit year, 27, and gives the same month
            // as the one-digit code.
            Assert.Equal(202703, es.CodeToYM("ESH27", MonthFormat.mYY, out _));

            var tw = new Symbol(MarketType.TwFut, "TAIFEX", CommodityCategory.Future, "TXFH7");
            Assert.Equal(202708, tw.YYYYMM);
            Assert.Equal("TXFH7", tw.O_Code);
            Assert.Equal(202708, tw.CodeToYM("TXFH27", MonthFormat.mYY, out _));

            // An exchange name after the dotted code sets the market to FrFut and fills
            // M_Exchange. For a spread the suffix follows both months.
            var foreign = new Symbol("ES.2703.CME");
            Assert.Equal((MarketType.FrFut, "CME", "ES.2703.CME"), (foreign.Market, foreign.M_Exchange, foreign.SymbolCode));
            var foreignSpread = new Symbol("ES.2703/2706.CME");
            Assert.Equal(("ES", 202706, MarketType.FrFut), (foreignSpread.SymbolID2, foreignSpread.YYYYMM2, foreignSpread.Market));
            Assert.Equal("ES.2703/2706.CME", foreignSpread.SymbolCode);
            // A plain four-digit code parses as a TwStk stock.
            Assert.Equal((MarketType.TwStk, CommodityCategory.Stock), (new Symbol("2330").Market, new Symbol("2330").Cate));
        }
    }
}
