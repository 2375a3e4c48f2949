/*
 * Keeps orders in two WorkingOrders collections: one for orders sent and waiting for a broker
 * report, and one for orders the broker has acknowledged. SendOrderWork registers an order under
 * its send key. ReportOrderWork moves it to the working collection once the broker's key is known,
 * and CancelOrderWork puts an order back among the sending ones while it is being cancelled. A
 * background loop started by the constructor raises OnSendingOrderTimeout for orders stuck in the
 * Sending state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Core.BaseBroker
{
    /// <summary>
    /// Tracks orders waiting for acknowledgement and orders already working; the polling thread
    /// starts with the list, in the background, and it and the sends lock _sendingOrders.
    /// </summary>
    public class OrderList
    {
        Thread checkSendingOrders;
        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive at exit.
        /// </summary>
        public OrderList() { checkSendingOrders = new Thread(checkSendingOrders_Onthread) { IsBackground = true }; checkSendingOrders.Start(); }
        /// <summary>
        /// The polling loop checks exist once per pass, so it ends within one sleep interval after
        /// this flag is cleared.
        /// </summary>
        ~OrderList() { exist = false; }
        WorkingOrders _sendingOrders = new WorkingOrders();
        WorkingOrders _workingOrders = new WorkingOrders();
        public delegate void SendingOrderTimeout(Order order);
        public event SendingOrderTimeout OnSendingOrderTimeout;
        /// <summary>
        /// Nothing in this class removes entries, so an order that has timed out once is never
        /// reported again.
        /// </summary>
        public List<Order> TimeoutOrders = new List<Order>();
        bool exist = true;
        public WorkingOrders SendOrders
        {
            get { return _sendingOrders; }
        }
        public WorkingOrders WorkOrders
        {
            get { return _workingOrders; }
        }
        public bool SendOrderWork(string key, ref Order order)
        {
            bool added;
            // State and SendingTime are set only after a successful add, and outside the lock.
            lock (_sendingOrders) added = _sendingOrders.AddSendOrder(key, order);
            if (added)
            {
                order.State = OrderState.Sending;
                order.SendingTime = DateTime.Now;
                return true;
            }
            return false;
        }
        public Order TryGetSendOrder(string key)
        {
            return _sendingOrders.TryGetBrokerOrder(key);
        }

        /// <summary>
        /// Looks the order up by its send key, records the broker's key as OrigOrderKey, and moves
        /// the order from sending to working. An unknown sendkey returns null and changes nothing.
        /// </summary>
        public Order ReportOrderWork(string key, string sendkey)
        {
            Order ord = TryGetSendOrder(sendkey);
            if (ord != null)
            {
                ord.OrigOrderKey = key;
                _workingOrders.AddBrokerOrder(ord);
                lock (_sendingOrders) _sendingOrders.RemoveOrder(sendkey);
            }
            return ord;
        }

        public Order TryGetWorkOrder(string key)
        {
            return _workingOrders.TryGetBrokerOrder(key);
        }

        /// <summary>
        /// The AddSendOrder result is ignored, so the state becomes Canceling even when the key is
        /// already present. Because the state is not Sending, the timeout loop skips these entries.
        /// </summary>
        public void CancelOrderWork(string key, ref Order order)
        {
            order.State = OrderState.Canceling;
            lock (_sendingOrders) _sendingOrders.AddSendOrder(key, order);
        }

        public bool TryGetWorkOrder(string workkey, out Order order)
        {
            order = null;
            // An empty or null key returns false without a lookup.
            if (!string.IsNullOrEmpty(workkey))
            {
               
               order = _workingOrders.TryGetBrokerOrder(workkey);
                if(order!=null) return true;
            }

            return false;
        }


        /// <summary>
        /// Replaces only the working collection; orders still waiting in the sending collection are
        /// kept.
        /// </summary>
        public void ResetWork(List<Order> orders)
        {
            _workingOrders.Clear();
            foreach (Order ord in orders)
            {
                _workingOrders.AddBrokerOrder(ord);
            }
        }

        /// <summary>
        /// Every 3 seconds, reports each Sending order older than 5 seconds once;
        /// TimeoutOrders keeps it from being reported again.
        /// </summary>
        private void checkSendingOrders_Onthread()
        {
            while (exist)
            {
                KeyValuePair<string, Order>[] orders;
                // Copies the entries under the lock, so the check and the event handlers run
                // without holding it.
                lock (_sendingOrders) orders = _sendingOrders.Orders.ToArray();
                foreach (var ord in orders)
                {
                    if (ord.Value.State == OrderState.Sending &&
                        DateTime.Now - ord.Value.SendingTime > TimeSpan.FromSeconds(5) &&
                        !TimeoutOrders.Contains(ord.Value))
                    {
                        TimeoutOrders.Add(ord.Value);
                        // Handlers run on the polling thread, not the caller's.
                        if (OnSendingOrderTimeout != null) OnSendingOrderTimeout(ord.Value);
                    }
                }
                System.Threading.Thread.Sleep(3000);
            }
        }
    }
}
