/*
 * Tests OrderManager, OrderList and the working and unmapped order maps. An order is tracked by a
 * send key, then an ack key, then a reply key, and each report moves it along and updates its
 * state. Sends with no ack within a few seconds are reported once by a timeout event. Reports that
 * arrive before their order is known wait under their key and are taken back later. An unmapped
 * broker report is merged into its order once that order is assigned.
 */
using System;
using System.Collections.Generic;
using Core.BaseBroker;
using Xunit;

namespace Tests
{
    public class OrderTrackingTests
    {
        [Fact]
        public void UnacknowledgedSendTimesOutOnceAndAnAcknowledgedOneNever()
        {
            var om = new OrderManager();
            var timedOut = new List<(Order, DateTime)>();
            om.OnSendingOrderTimeout += o => timedOut.Add((o, DateTime.Now));
            var late = new Order();
            var acked = new Order();
            var sent = DateTime.Now;
            // A send key is taken once, so a second order under S1 is refused.
            Assert.True(om.OnOrderSend("S1", OrderState.Sending, late));
            Assert.True(om.OnOrderSend("S2", OrderState.Sending, acked));
            Assert.False(om.OnOrderSend("S1", OrderState.Sending, new Order()));
            // Only S2 is acknowledged, so only the late order can time out.
            Assert.True(om.OnOrderAck("S2", "A2", OrderState.SendOk));

            Assert.True(Wait.Until(() => timedOut.Count > 0, 10000));
            // Waiting 3.5 s more shows the timeout fires once per order, not on every check.
            System.Threading.Thread.Sleep(3500);
            Assert.Single(timedOut);
            Assert.Same(late, timedOut[0].Item1);
            // The timeout lands between 5 and 9 seconds after sending.
            Assert.InRange((timedOut[0].Item2 - sent).TotalSeconds, 5, 9);
            Assert.Same(late, Assert.Single(om.TimeoutOrders));
        }

        [Fact]
        public void OrderIsFollowedBySendingAckAndReplyKeys()
        {
            var om = new OrderManager();
            var order = new Order();
            om.OnOrderSend("S", OrderState.Sending, order);
            // The ack moves the order from its send key to its ack key, leaving no sending order.
            Assert.True(om.OnOrderAck("S", "A", OrderState.SendOk, out Order acked));
            Assert.Same(order, acked);
            Assert.False(om.HasSendingOrder);
            Assert.True(om.OnOrderReply("A", "R", OrderState.OrderOk));
            Assert.True(om.TryGetReplyOrder("R", out _));
            Assert.True(om.OnOrderMatch("R", OrderState.PartDeal));
            Assert.True(om.HasReplyOrder);
            // A full deal ends tracking, so no incomplete order remains.
            Assert.True(om.OnOrderMatch("R", OrderState.DealAll, out Order dealt));
            Assert.Equal(OrderState.DealAll, dealt.State);
            Assert.False(om.HasIncompleteOrder);

            // An ack that is not SendOk drops the order from tracking.
            om.OnOrderSend("S2", OrderState.Sending, new Order());
            // The ack still returns true, but the order isn't kept under A2. An unknown send key
            // returns false.
            Assert.True(om.OnOrderAck("S2", "A2", OrderState.SendFail));
            Assert.False(om.TryGetAckOrder("A2", out _));
            Assert.False(om.OnOrderAck("unknown", "A3", OrderState.SendOk));
        }

        [Fact]
        public void CancelByAckKeyGivesBackTheOrder()
        {
            var om = new OrderManager();
            var order = new Order();
            om.OnOrderSend("CS", OrderState.Sending, order);
            om.OnOrderAck("CS", "CA", OrderState.SendOk);
            // Cancel finds the order by ack key, sets its state and drops it, so a second cancel
            // fails.
            Assert.True(om.OnOrderCancel("CA", OrderState.CancelOk, out Order cancelled));
            Assert.Same(order, cancelled);
            Assert.Equal(OrderState.CancelOk, cancelled.State);
            Assert.False(om.OnOrderCancel("CA", OrderState.CancelOk));
        }

        [Fact]
        public void EarlyReportsWaitUnderTheirKeys()
        {
            var om = new OrderManager();
            int ran = 0;
            // A reply key holds one early report, so a second under A is refused. A match key
            // collects several, and they all come back as an Action[].
            Assert.True(om.AddUnmappedReplyReport("A", () => ran++));
            Assert.False(om.AddUnmappedReplyReport("A", () => ran++));
            Assert.True(om.AddUnmapportMatchReport("R", () => ran++));
            Assert.True(om.AddUnmapportMatchReport("R", () => ran++));
            Assert.True(om.TryGetAndRemoveUnmappedReplyReport("A", out Action reply));
            Assert.True(om.TryGetAndRemoveUnmappedMatchReport("R", out Action[] matches));
            reply();
            foreach (var m in matches) m();
            Assert.Equal(3, ran);
            // TryGetAndRemove already took it out.
            Assert.False(om.TryGetUnmappedReplyReport("A", out _));
        }

        [Fact]
        public void OrderListMovesSendingOrdersToWorking()
        {
            var list = new OrderList();
            var order = new Order();
            // SendOrderWork sets Sending and refuses a repeated key. ReportOrderWork moves the
            // order from the send key to the work key and returns null for an unknown send key.
            Assert.True(list.SendOrderWork("K1", ref order));
            Assert.Equal(OrderState.Sending, order.State);
            Assert.False(list.SendOrderWork("K1", ref order));
            Assert.Same(order, list.ReportOrderWork("W1", "K1"));
            Assert.Null(list.TryGetSendOrder("K1"));
            Assert.True(list.TryGetWorkOrder("W1", out Order working));
            Assert.Same(order, working);
            Assert.Null(list.ReportOrderWork("W2", "missing"));
        }

        [Fact]
        public void OrderListReportsAnUnansweredSendOnce()
        {
            var list = new OrderList();
            var timedOut = new List<Order>();
            list.OnSendingOrderTimeout += o => timedOut.Add(o);
            var late = new Order();
            var answered = new Order();
            list.SendOrderWork("L1", ref late);
            list.SendOrderWork("L2", ref answered);
            // Reporting L2 takes it off the sending list, so only L1 times out.
            list.ReportOrderWork("W2", "L2");
            Assert.True(Wait.Until(() => timedOut.Count > 0, 10000));
            System.Threading.Thread.Sleep(3500);
            Assert.Same(late, Assert.Single(timedOut));
        }

        [Fact]
        public void UnmappedReportIsMergedIntoItsOrderWhenItArrives()
        {
            var working = new WorkingOrders();
            var unmapped = new UnmappedOrders();
            // With false, a missing key is only looked up. With true, a BrokerOrderUnmapped report
            // is made and returned both as the order and as the report.
            Assert.False(unmapped.TryGetWorkingOrder(working, 20270101, "K", out _, out _, false));
            Assert.True(unmapped.TryGetWorkingOrder(working, 20270101, "K", out Order border, out BrokerOrderUnmapped report, true));
            Assert.Same(report, border);
            report.OrderNo = "N7";
            report.FilledQuantity = 2;
            report.FilledAmount = 200;

            // Assigning the order with key K copies the early report's number and filled quantity,
            // and 2 of 5 gives PartFilled. The order moves into the working map, and the unmapped
            // entry is removed.
            var order = new Order { OrigOrderKey = "K", O_Quantity = 5 };
            unmapped.AssignTo(working, order);
            Assert.Equal(("N7", 2, BrokerOrderStatus.PartFilled), (order.OrderNo, order.FilledQuantity, order.OrderStatus));
            Assert.Same(order, working.TryGetBrokerOrder("K"));
            Assert.Null(unmapped.TryGetBrokerOrder("K"));

            // A finished order isn't put into the working map.
            var finished = new Order { OrigOrderKey = "F", O_Quantity = 1, OrderStatus = BrokerOrderStatus.FullFilled };
            unmapped.AssignTo(working, finished);
            Assert.Null(working.TryGetBrokerOrder("F"));
        }
    }
}
