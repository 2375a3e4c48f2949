/*
 * Supplies a BaseBroker subclass for tests, a connection parameter and a polling helper.
 * TestBroker handles connect, send, cancel and queries at once, within the call. It records calls
 * in Calls and passes sends to the order manager or the pool. When BaseBroker hands it a reply, it
 * applies OrderPool's matching step and then queues the order's new state in States. Tests read
 * Calls, States and the counters, and use Wait.Until to poll for a condition with a time limit.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using Core.BaseBroker;

namespace Tests
{
    /// <summary>
    /// A broker plug-in of the tests' own: it records what BaseBroker asks of it and applies
    /// pooled replies with OrderPool's default steps, as a real plug-in would.
    /// </summary>
    [Description("Test Broker")]
    public class TestBroker : BaseBroker
    {
        /// <summary>
        /// Id is what BrokerID returns; a test can change it.
        /// </summary>
        public string Id = "TB";
        public int ConnectCount, DisconnectCount;
        public IBrokerConnectParam LastParam;
        /// <summary>
        /// TrackSends picks the send path: true goes through _orderManager.OnOrderSend with the
        /// Sending state, false goes straight to _orderPool.OnOrderSend.
        /// </summary>
        public bool TrackSends;
        /// <summary>
        /// Calls gets one text entry per send, cancel or order query, in call order. States gets
        /// each order's state right after a reply has been applied to it.
        /// </summary>
        public ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
        public ConcurrentQueue<OrderState> States = new ConcurrentQueue<OrderState>();

        public override string BrokerID => Id;
        public override string ArkOrdID => "ARK";
        /// <summary>
        /// Pool and Converter expose protected base members so tests can inspect them.
        /// </summary>
        public OrderPool Pool => _orderPool;
        public ASymbolConverter Converter => SymbolConverter;

        public override Order CreateOrder(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log = "")
            => new Order(acc, symb, pri, qty, ptype, etype, tif, log);

        protected override bool doConnect(IBrokerConnectParam cParam)
        {
            LastParam = cParam;
            ConnectCount++;
            // The ConnectOK state is reported through doConnectionState before true is returned,
            // so state handlers run inside doConnect.
            doConnectionState(StateFlag.ConnectOK, "ok");
            return true;
        }

        protected override void doDisconnect()
        {
            DisconnectCount++;
            doConnectionState(StateFlag.Disconnect, "bye");
        }

        protected override bool doSendOrder(Order order)
        {
            Calls.Enqueue("send " + order.RegID);
            if (TrackSends) _orderManager.OnOrderSend(order.RegID, OrderState.Sending, order);
            else _orderPool.OnOrderSend(order.RegID, order);
            return true;
        }

        protected override bool doCancelOrder(Order order)
        {
            Calls.Enqueue("cancel " + order.RegID);
            return true;
        }

        protected override void doQueryInventory(AccRec acc)
        {
            // Inventory queries reply at once, if a handler is attached, with one record holding
            // quantity 2 for the queried account.
            OnQueryInventoryReply?.Invoke(new[] { new RpInventory { Account = acc, Quantity = 2 } });
        }

        protected override void doQueryOrder(AccRec acc)
        {
            Calls.Enqueue("query " + acc?.AccKey);
            // When acc is null, AccKey gives null and the entry is just "query ". The reply is one
            // blank Order bound to acc.
            onQueryOrderReply(new[] { new Order { AccRec = acc } });
        }

        protected override void ProcessSendReply(ReplyWork reply, Order order)
        {
            if (reply.RequestSuccess) _orderPool.OnSendOk(reply, order); else _orderPool.OnSendFailed(reply, order);
            States.Enqueue(order.State);
        }

        protected override void ProcessOrderReply(ReplyWork reply, Order order)
        {
            if (reply.RequestSuccess) _orderPool.OnOrderOk(reply, order); else _orderPool.OnOrderFailed(reply, order);
            States.Enqueue(order.State);
        }

        protected override void ProcessDealReply(ReplyWork reply, Order order)
        {
            var deal = new DealOrder { Price = reply.DealPrice, ThisQty = reply.DealQty };
            // FilledQty adds up: the first deal's filled amount is its own quantity, and each
            // later deal adds to the last DealList entry. With O_Quantity 5 and deals of 2 then 3,
            // the fills are 2 then 5, and only the second is passed as complete.
            deal.FilledQty = order.DealList.Count == 0 ? deal.ThisQty : order.DealList[order.DealList.Count - 1].FilledQty + deal.ThisQty;
            _orderPool.OnDeal(deal, deal.FilledQty >= order.O_Quantity, reply, order);
            States.Enqueue(order.State);
        }

        protected override void ProcessCancelReply(ReplyWork reply, Order order)
        {
            if (reply.RequestSuccess) _orderPool.OnCancelOk(reply, order); else _orderPool.OnCancelFailed(reply, order);
            States.Enqueue(order.State);
        }

        public void Log(string msg) => InfoLog(msg);

        /// <summary>
        /// Exposes the protected signing helper to tests.
        /// </summary>
        public string SignNewOrder(DefaultDigSgnCreater creater, string text) => GetSignNewOrder(creater, text);
    }

    public class ConnectParam : IBrokerConnectParam
    {
        public string BrokerName => "TB";
        public string ConnectHost { get; set; } = "host";
        public string ConnectID => "id";
        public string ConnectPwd => "pwd";
        public string ConnectParam_1 => "";
        public string ConnectParam_2 => "";
        /// <summary>
        /// Cloning wraps this object in a BrokerConnectParam.
        /// </summary>
        public IBrokerConnectParam CloneConnectParam() => new BrokerConnectParam(this);
    }

    public static class Wait
    {
        /// <summary>
        /// Polls cond every 20 ms. It returns true as soon as cond holds, or false once ms
        /// milliseconds have passed. cond is checked before the deadline on each pass, so a
        /// condition that is already true returns at once.
        /// </summary>
        public static bool Until(System.Func<bool> cond, int ms = 5000)
        {
            var end = System.DateTime.Now.AddMilliseconds(ms);
            while (!cond())
            {
                if (System.DateTime.Now > end) return false;
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }
    }
}
