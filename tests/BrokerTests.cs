/*
 * Tests the broker base through TestBroker. It covers registration and creation by BrokerManager,
 * the symbol convert sheet, logging, connect and disconnect events, the timed connect job and
 * reconnects, and the order flow through the reply pool. Replies are fed with Pool.SendWork in the
 * order a feed might deliver them, out of order included. The tests poll with Wait.Until because
 * the pool handles work on other threads. Calls records what the broker was asked to send, cancel
 * or query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Core.BaseBroker;
using Core.BaseBroker.Attributes;
using Logger;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Connect parameters come from IniBroker.ini, which the first test writes, and from the
    /// attribute line. The Description is the display name.
    /// </summary>
    [Description("Ini Broker")]
    [DefaultBrokerConnectFile("IniBroker")]
    [DefaultBrokerConnect("Attr", "attr.host", "p1")]
    public class IniBroker : TestBroker { }

    public class BrokerTests
    {
        /// <summary>
        /// Each read fetches the same cached record for this key.
        /// </summary>
        static AccRec Acc => AccRec.FetchAccRec("2-BR-100-0-Broker");

        static TestBroker Connected()
        {
            var b = new TestBroker();
            b.Connect(new ConnectParam());
            return b;
        }

        [Fact]
        public void RegisteredTypesListParametersFromIniAndAttributes()
        {
            // Each ini section becomes one parameter set named after the section. Sim leaves out
            // ReadOnly and Debug, and the test expects true and false for them.
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "IniBroker.ini",
                "[Real]\nHost=real.host\nParam1=a\nParam2=b\nReadOnly=false\nDebug=true\n[Sim]\nHost=sim.host\n");
            BrokerManager.Manager.RegisterFutureBroker(typeof(IniBroker));

            var info = BrokerManager.Manager.FutureTypeInfos.Single(i => i.Name == "Ini Broker");
            // Ini sections come first in file order, then the attribute entries.
            Assert.Equal(new[] { "Real", "Sim", "Attr" }, info.Params.Select(p => p.Name));
            var real = info.Params[0];
            Assert.Equal(("real.host", "a", "b", false, true), (real.Domain, real.Param1, real.Param2, real.ReadOnly, real.Debug));
            Assert.Equal(("sim.host", true, false), (info.Params[1].Domain, info.Params[1].ReadOnly, info.Params[1].Debug));
            Assert.Equal("attr.host", info.Params[2].Domain);
        }

        [Fact]
        public void CreatesRegisteredBrokerByTypeOrNameAndGivesItsDisplayName()
        {
            BrokerManager.Manager.RegisterStockBroker(typeof(TestBroker));
            Assert.IsType<TestBroker>(BrokerManager.Manager.CreateBrokerInstance(typeof(TestBroker)));
            Assert.IsType<TestBroker>(BrokerManager.Manager.CreateBrokerInstance("TestBroker"));
            Assert.Equal("Test Broker", BrokerManager.Manager.GetBrokerNameByTypeName("TestBroker"));
            // An unknown type name and a type that isn't a broker both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => BrokerManager.Manager.CreateBrokerInstance("NoSuchBroker"));
            Assert.Throws<ArgumentException>(() => BrokerManager.Manager.RegisterFutureBroker("Bad", typeof(string)));
        }

        [Fact]
        public void InitLoadsConvertSheetAndConvertsBothWays()
        {
            var b = new TestBroker { Id = "CONV" };
            // Init reads <Id>_ConvertSheet.xml from the base directory. Comments in the sheet are
            // skipped, and each Item maps a FenviviaID to a BrokerID.
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "CONV_ConvertSheet.xml",
                "<Sheet><!-- futures --><Item><FenviviaID>TXF.2706</FenviviaID><BrokerID>FITX07</BrokerID></Item><!-- end --></Sheet>");
            b.Init("title");
            Assert.Equal("FITX07", b.Converter.GetConvertedSymbolID_KWToBK("TXF.2706"));
            Assert.Equal("TXF.2706", b.Converter.GetConvertedSymbolID_BKToKW("FITX07"));
            // A symbol not in the sheet passes through unchanged, and a broker with no sheet file
            // leaves every symbol as it is.
            Assert.Equal("OTHER", b.Converter.GetConvertedSymbolID_KWToBK("OTHER"));

            var none = new TestBroker { Id = "NOSHEET" };
            none.Init("title");
            Assert.Equal("TXF.2706", none.Converter.GetConvertedSymbolID_KWToBK("TXF.2706"));
        }

        [Fact]
        public void LogLinesGoToTheLoggerPrefixedWithBrokerDesc()
        {
            var path = Path.GetTempFileName();
            var b = new TestBroker { Logger = new MCLogger(path) };
            b.Log("hello");
            // Each line carries the broker's Description in brackets before the message.
            Assert.Contains("[Test Broker]: hello", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void ConnectAndDisconnectRaiseStateEvents()
        {
            var b = new TestBroker();
            var flags = new List<StateFlag>();
            b.OnConnectionState += (f, m) => flags.Add(f);
            Assert.True(b.Connect(new ConnectParam { ConnectHost = "h1" }));
            Assert.True(b.IsConnected && b.CanSendOrder);
            Assert.Equal("h1", b.ConnectHost);
            b.Disconnect();
            Assert.False(b.IsConnected);
            // Exactly two state events arrive in order: ConnectOK, then Disconnect.
            Assert.Equal(new[] { StateFlag.ConnectOK, StateFlag.Disconnect }, flags);
        }

        /// <summary>
        /// Clock time a number of minutes from now as an HHMM integer. For example, 14:37 plus 120
        /// gives 1637, and 23:30 plus 120 wraps to 130.
        /// </summary>
        static int Hhmm(int minutes) { var t = DateTime.Now.AddMinutes(minutes); return t.Hour * 100 + t.Minute; }

        [Fact]
        public void ConnectsOnlyInsideTheTimeWindowOnTheJobTimersTick()
        {
            var inside = new TestBroker();
            var outside = new TestBroker();
            var wrapped = new TestBroker();
            // Windows are HHMM~HHMM, padded to four digits. A first argument of 0 is used wherever
            // no timed reconnect is wanted.
            inside.SetConnectJob(0, $"{Hhmm(-120):D4}~{Hhmm(120):D4}");
            outside.SetConnectJob(0, $"{Hhmm(120):D4}~{Hhmm(240):D4}");
            // Begin after end wraps past midnight, and this one leaves out the hours around now.
            wrapped.SetConnectJob(0, $"{Hhmm(120):D4}~{Hhmm(-120):D4}");
            // With a job set, Connect returns true at once without connecting. The job timer
            // connects later and only inside the window, so ConnectCount is still 0.
            Assert.True(inside.Connect(new ConnectParam()));
            Assert.True(outside.Connect(new ConnectParam()));
            Assert.True(wrapped.Connect(new ConnectParam()));
            Assert.Equal(0, inside.ConnectCount);
            // The wait allows more than a minute for the job timer's tick.
            Assert.True(Wait.Until(() => inside.ConnectCount > 0, 70000));
            System.Threading.Thread.Sleep(500); // the other timers started a moment later
            Assert.Equal(0, outside.ConnectCount);
            Assert.Equal(0, wrapped.ConnectCount);
            inside.Disconnect();
            outside.Disconnect();
            wrapped.Disconnect();
        }

        [Fact]
        public void ReconnectsWithTheSameParametersAfterTheTimeout()
        {
            var b = new TestBroker();
            var param = new ConnectParam { ConnectHost = "again" };
            // With a 300 timeout and no window, the broker disconnects and connects again, passing
            // the same ConnectParam object.
            b.SetConnectJob(300, "");
            b.Connect(param);
            Assert.True(Wait.Until(() => b.ConnectCount >= 2, 5000));
            Assert.True(b.DisconnectCount >= 1);
            Assert.Same(param, b.LastParam);
            // Clears the timeout before disconnecting so that no further reconnect is wanted.
            b.SetConnectJob(0, "");
            b.Disconnect();
        }

        [Fact]
        public void SentOrderIsTakenThroughItsRepliesEvenWhenARepliesComesFirst()
        {
            var b = Connected();
            var order = b.CreateOrder(Acc, new Symbol("TXF.2706"), 18000, 2, OrderPType.Limit, OrderEType.Auto, TimeInForce.ROD);
            // The send reply may come before the order is registered in the pool.
            b.Pool.SendWork(ReplyWork.BuildSendOKReply("R-early", "ACK1", "ok", null));
            order.RegID = "R-early";
            // When a RegID is set, SendOrder returns it as the order's key.
            Assert.Equal("R-early", b.SendOrder(order));
            Assert.True(Wait.Until(() => order.State == OrderState.SendOk));
            // The keys chain together. The send reply maps R-early to ACK1, the order reply maps
            // ACK1 to RPL1 and number N1, and the deals refer to RPL1. Two deals of 1 fill
            // quantity 2, giving PartDeal, then DealAll.
            b.Pool.SendWork(ReplyWork.BuildOrderOKReply("ACK1", "RPL1", "N1", "ok", null));
            b.Pool.SendWork(ReplyWork.BuildDealReply("RPL1", 1, 18000, DateTime.Now, "deal", null));
            b.Pool.SendWork(ReplyWork.BuildDealReply("RPL1", 1, 18001, DateTime.Now, "deal", null));
            Assert.True(Wait.Until(() => order.State == OrderState.DealAll));
            Assert.Equal(new[] { OrderState.SendOk, OrderState.OrderOk, OrderState.PartDeal, OrderState.DealAll }, b.States);
            Assert.Equal("N1", order.OrderNo);
            Assert.Equal(2, order.DealList.Count);

            // A full deal that comes before its order reply still finishes the order in the pool.
            var early = new Order { AccRec = Acc, O_Quantity = 1 };
            var earlyId = b.SendOrder(early);
            b.Pool.SendWork(ReplyWork.BuildSendOKReply(earlyId, "ACK2", "ok", null));
            // The deal on RPL2 arrives before the order reply that introduces RPL2. It is held and
            // applied afterwards, and the fully dealt order then leaves WorkingOrders.
            b.Pool.SendWork(ReplyWork.BuildDealReply("RPL2", 1, 18000, DateTime.Now, "deal", null));
            b.Pool.SendWork(ReplyWork.BuildOrderOKReply("ACK2", "RPL2", "N2", "ok", null));
            Assert.True(Wait.Until(() => early.State == OrderState.DealAll));
            // Gives the pool time to remove the order after its state changes.
            System.Threading.Thread.Sleep(200);
            Assert.Empty(b.Pool.WorkingOrders);

            // A send reply without an ack key leaves the pool working for the next order.
            var noAck = new Order { AccRec = Acc };
            // A null ack key still marks the order SendOk.
            b.Pool.SendWork(ReplyWork.BuildSendOKReply(b.SendOrder(noAck), null, "ok", null));
            Assert.True(Wait.Until(() => noAck.State == OrderState.SendOk));

            var washed = new Order { AccRec = Acc };
            // A washing-price send gets a fresh key, not the earlier RegID, and still reaches the
            // broker's send call.
            var id = b.SendOrderfromWashingprice(washed);
            Assert.NotEqual("R-early", id);
            Assert.True(Wait.Until(() => b.Calls.Contains("send " + id)));
        }

        [Fact]
        public void SendWhileDisconnectedIsRefusedAsSendFail()
        {
            var b = new TestBroker();
            OrderReplyFlag? flag = null;
            b.OnOrderReply += (f, o, m) => flag = f;
            // The broker never connected, so the order is answered with SendFail and nothing
            // reaches Calls.
            b.SendOrder(new Order { AccRec = Acc });
            Assert.True(Wait.Until(() => flag != null));
            Assert.Equal(OrderReplyFlag.SendFail, flag);
            Assert.Empty(b.Calls);
        }

        [Fact]
        public void CancelOrderAndCancelAllWorkingOrders()
        {
            var b = Connected();
            var order = new Order { AccRec = Acc, O_Quantity = 1 };
            var id = b.SendOrder(order);
            b.Pool.SendWork(ReplyWork.BuildSendOKReply(id, "CA1", "ok", null));
            b.Pool.SendWork(ReplyWork.BuildOrderOKReply("CA1", "CR1", "N2", "ok", null));
            Assert.True(Wait.Until(() => order.State == OrderState.OrderOk));

            // A cancel goes out for the working order under its send key. The CancelOK reply with
            // 0 left sets its quantity to 0.
            Assert.True(b.CancelAllOrder());
            Assert.True(Wait.Until(() => b.Calls.Contains("cancel " + id)));
            b.Pool.SendWork(ReplyWork.BuildCancelOKReply("CR1", 0, "ok", null));
            Assert.True(Wait.Until(() => order.State == OrderState.CancelOk));
            Assert.Equal(0, order.O_Quantity);

            // CancelOrder also works for an order the pool never saw, using its RegID.
            var other = new Order { AccRec = Acc, RegID = "X9" };
            Assert.True(b.CancelOrder(other));
            Assert.True(Wait.Until(() => b.Calls.Contains("cancel X9")));
        }

        [Fact]
        public void QueriesReplyThroughTheirEvents()
        {
            var b = Connected();
            Order[] orders = null;
            RpInventory[] inventory = null;
            b.OnQueryOrderReply += o => orders = o;
            b.OnQueryInventoryReply += i => inventory = i;
            b.QueryOrder(Acc);
            b.QueryInventory(Acc);
            Assert.True(Wait.Until(() => orders != null && inventory != null));
            // Each query answers through its own event. The test expects the queried account on
            // the orders and a quantity of 2 in the inventory.
            Assert.Same(Acc, orders[0].AccRec);
            Assert.Equal(2, inventory[0].Quantity);
        }

        [Fact]
        public void UnansweredSendQueriesOrdersAgain()
        {
            var b = Connected();
            // With TrackSends on and no reply to the send, the send times out within 12 seconds,
            // and the broker queries the account's orders again under its key.
            b.TrackSends = true;
            var acc = AccRec.FetchAccRec("2-BR-200-0-Timeout");
            b.SendOrder(new Order { AccRec = acc });
            Assert.True(Wait.Until(() => b.Calls.Contains("query BR-200-0"), 12000));
        }
    }
}
