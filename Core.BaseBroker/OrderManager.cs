/*
 * Tracks broker orders through a three-key life cycle. OnOrderSend registers an order under its
 * sending key, OnOrderAck moves it to the acknowledged orders under the ack key, and OnOrderReply
 * moves it to the replied orders under the reply key. OnOrderMatch drops it on a final fill or
 * failure, and OnOrderCancel drops it from the acknowledged or replied orders. Reports that arrive
 * before their order reaches the needed stage can be parked as actions, keyed by ack key or reply
 * key, and run later once the key maps to an order. CheckOrderFinished removes a finished order
 * from whichever stage still holds it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;


namespace Core.BaseBroker
{
    /// <summary>
    /// Fixes the order type to Order so callers need no type argument.
    /// </summary>
    public class OrderManager : OrderManager<Order>
    {

    }

    /// <summary>
    /// Moves each order through three stages keyed by different ids: sending (sendingKey),
    /// acknowledged (ackKey), replied (replyKey). A background thread flags sending orders that
    /// stay unacknowledged; it and the callers that change the sending or timed-out orders lock
    /// _sendingOrders.
    /// </summary>
    public class OrderManager<TOrder> where TOrder : Order
    {
        private Dictionary<string, TOrder> _sendingOrders = new Dictionary<string, TOrder>();
        private Dictionary<string, TOrder> _ackOrders = new Dictionary<string, TOrder>();
        private Dictionary<string, TOrder> _replyOrders = new Dictionary<string, TOrder>();
        /// <summary>
        /// Holds at most one parked action per ack key.
        /// </summary>
        private Dictionary<string, Action> _unmappedReplyReports = new Dictionary<string, Action>();
        /// <summary>
        /// Holds a list per reply key, because several match reports can arrive for one order.
        /// </summary>
        private Dictionary<string, List<Action>> _unmappedMatchReports = new Dictionary<string, List<Action>>();

        private Thread _timeoutThread;
        public delegate void SendingOrderTimeout(Order order);
        public event SendingOrderTimeout OnSendingOrderTimeout;
        public OrderManager()
        {
            // The loop has no exit; being a background thread, it stops only when the process
            // ends.
            _timeoutThread = new Thread( Thread_CheckTimeoutOrder );
            _timeoutThread.IsBackground = true;
            _timeoutThread.Start();
        }
        
        /// <summary>
        /// Keyed by sending key and guarded by the lock on _sendingOrders. OnOrderAck removes
        /// entries, so an order re-sent under the same key can time out again.
        /// </summary>
        Dictionary<string, TOrder> _timeoutOrders = new Dictionary<string, TOrder>( );
        void Thread_CheckTimeoutOrder()
        {
            while (true)
            {
                // An order counts as timed out when it is still Sending 5 seconds after sending; with
                // the 3 second sleep it is reported between 5 and about 8 seconds after sending.
                var existsOrder = from o in _sendingOrders.Values where o.State == OrderState.Sending && (DateTime.Now - o.SendingTime) > TimeSpan.FromSeconds(5) select o;
                TOrder[] timeoutOrders;
                // The LINQ query is deferred, so _sendingOrders is enumerated only here, inside
                // the lock.
                lock (_sendingOrders) timeoutOrders = existsOrder.ToArray( );
                foreach (var ord in timeoutOrders)
                {
                    lock (_sendingOrders)
                    {
                        // Each sending key is reported once, until an ack clears its entry.
                        if (_timeoutOrders.ContainsKey( ord.SendingKey )) continue;
                        _timeoutOrders.Add( ord.SendingKey, ord );
                    }
                    // Raised outside the lock on the timeout thread, so a handler can call back
                    // into this class without blocking the loop.
                    if (OnSendingOrderTimeout != null) OnSendingOrderTimeout( ord );
                }
                Thread.Sleep( 3000 );
            }
        }

        #region #01 -- 屬性 --
        /// <summary>There are uncompleted order, keys: sendingKey, ackKey, replyKey.</summary>
        public bool HasIncompleteOrder
        {
            get { return HasSendingOrder || HasAckOrder || HasReplyOrder; }
        }
        /// <summary>There are orders waiting acknowledgements.</summary>
        public bool HasSendingOrder
        {
            get { return _sendingOrders.Count != 0; }
        }
        /// <summary>There are orders waiting replies.</summary>
        public bool HasAckOrder
        {
            get { return _ackOrders.Count != 0; }
        }
        /// <summary>There are orders waiting deals.</summary>
        public bool HasReplyOrder
        {
            get { return _replyOrders.Count != 0; }
        }
        /// <summary>Orders waiting acknowledgements.</summary>
        public ReadOnlyCollection<TOrder> SendingOrders
        {
            // ToList copies the values, so the returned collection does not show later stage
            // changes.
            get { return new ReadOnlyCollection<TOrder>( _sendingOrders.Values.ToList( ) ); }
        }
        /// <summary>Orders waiting replies.</summary>
        public ReadOnlyCollection<TOrder> AckOrders
        {
            get { return new ReadOnlyCollection<TOrder>( _ackOrders.Values.ToList( ) ); }
        }
        /// <summary>Orders waiting deals.</summary>
        public ReadOnlyCollection<TOrder> ReplyOrders
        {
            get { return new ReadOnlyCollection<TOrder>( _replyOrders.Values.ToList( ) ); }
        }
        /// <summary>Orders that timed out waiting acknowledgements.</summary>
        public ReadOnlyCollection<TOrder> TimeoutOrders
        {
            // Locked because the timeout thread adds to _timeoutOrders.
            get { lock (_sendingOrders) return new ReadOnlyCollection<TOrder>( _timeoutOrders.Values.ToList( ) ); }
        }
        #endregion

        #region #02 -- 等待成交回報的委託和成交回報的對應關係 --
        /// <summary>Try get unmapped reply report action.</summary>
        public bool TryGetUnmappedReplyReport( string ackKey, out Action action )
        {
            action = null;
            // A null or empty key returns false with action left null.
            if (string.IsNullOrEmpty( ackKey )) return false;
            return _unmappedReplyReports.TryGetValue( ackKey, out action );
        }

        /// <summary>Try get and remove unmapped reply report action.</summary>
        public bool TryGetAndRemoveUnmappedReplyReport( string ackKey, out Action action )
        {
            bool ret = TryGetUnmappedReplyReport( ackKey, out action );
            if (ret) _unmappedReplyReports.Remove( ackKey );
            return ret;
        }

        /// <summary>Add unmapped reply report action.</summary>
        public bool AddUnmappedReplyReport( string ackKey, Action action )
        {
            if (string.IsNullOrEmpty( ackKey ) || null == action) return false;
            // A duplicate ack key is rejected and the first action is kept.
            if (_unmappedReplyReports.ContainsKey( ackKey )) return false;
            _unmappedReplyReports.Add( ackKey, action );
            return true;
        }
        #endregion

        #region #03 -- 等待成交回報的委託和成交回報的對應關係 --
        /// <summary>Try get unmapped match report actions.</summary>
        public bool TryGetUnmappedMatchReport( string replyKey, out Action[] action )
        {
            // Starts as an empty array, not null, so callers can loop over it even when the lookup
            // fails.
            action = new Action[] { };
            if (string.IsNullOrEmpty( replyKey )) return false;
            var list = default(List<Action>);
            var ok = _unmappedMatchReports.TryGetValue( replyKey, out list );
            if (ok)
                action = list.ToArray( );
            return ok;
        }

        /// <summary>Try get and remove unmapped match report actions.</summary>
        public bool TryGetAndRemoveUnmappedMatchReport( string replyKey, out Action[] action )
        {
            bool ret = TryGetUnmappedMatchReport( replyKey, out action );
            if (ret) _unmappedMatchReports.Remove( replyKey );
            return ret;
        }

        /// <summary>Add unmapped match report action.</summary>
        public bool AddUnmapportMatchReport( string replyKey, Action action )
        {
            // Returns false only for an empty key or a null action. Otherwise the action is
            // appended, creating the list on the first action for a key; duplicates are allowed.
            if (string.IsNullOrEmpty( replyKey ) || null == action) return false;
            var list = default( List<Action> );
            if (!_unmappedMatchReports.TryGetValue( replyKey, out list ))
            {
                list = new List<Action>( );
                _unmappedMatchReports.Add( replyKey, list );
            }
            list.Add( action );
            return true;
        }
        #endregion

        #region #03 -- 獲取或修改委託記錄 --
        /// <summary>Try get the order.</summary>
        public bool TryGetSendingOrder( string sendingKey, out TOrder order )
        {
            order = default( TOrder );
            if (string.IsNullOrEmpty( sendingKey )) return false;
            return _sendingOrders.TryGetValue( sendingKey, out order );
        }

        /// <summary>Try get the order.</summary>
        public bool TryGetAckOrder( string ackKey, out TOrder order )
        {
            order = default( TOrder );
            if (string.IsNullOrEmpty( ackKey )) return false;
            return _ackOrders.TryGetValue( ackKey, out order );
        }

        /// <summary>Try get the order.</summary>
        public bool TryGetReplyOrder( string replyKey, out TOrder order )
        {
            order = default( TOrder );
            if (string.IsNullOrEmpty( replyKey )) return false;
            return _replyOrders.TryGetValue( replyKey, out order );
        }

        public bool OnOrderSend( string sendingKey, OrderState state, TOrder order )
        {
            lock (_sendingOrders)
            {
                // An empty or already used sending key is rejected before the order is changed.
                if (string.IsNullOrEmpty( sendingKey ) || _sendingOrders.ContainsKey( sendingKey ))
                    return false;
                order.SendingKey = sendingKey;
                order.State = state;
                // The timeout thread measures from SendingTime and only looks at the Sending
                // state. An order registered with any other state is never reported as timed out.
                order.SendingTime = DateTime.Now;
                _sendingOrders.Add( sendingKey, order );
                return true;
            }
        }

        public bool OnOrderAck( string sendingKey, string ackKey, OrderState state, out TOrder order )
        {
            order = default( TOrder );
            lock (_sendingOrders)
            {
                if (string.IsNullOrEmpty( sendingKey ) || !_sendingOrders.TryGetValue( sendingKey, out order ))
                    return false;
                order.AckKey = ackKey;
                order.State = state;
                order.LastTime = DateTime.Now;
                // The order leaves the sending stage and loses any timeout record, whatever the
                // new state is.
                _sendingOrders.Remove( sendingKey );
                if (_timeoutOrders.ContainsKey( sendingKey ))
                    _timeoutOrders.Remove( sendingKey );
            }
            // Only SendOk or Canceling with an ack key moves on to the acknowledged stage; any
            // other state leaves the order in no stage. Dictionary.Add throws if the ack key is
            // already present.
            if ((state == OrderState.SendOk || state == OrderState.Canceling) && !string.IsNullOrEmpty( ackKey ))
                _ackOrders.Add( ackKey, order );
            return true;
        }
        public bool OnOrderAck( string sendingKey, string ackKey, OrderState state )
        {
            TOrder order;
            return OnOrderAck( sendingKey, ackKey, state, out order );
        }
        /// <summary>刪除</summary>
        public bool OnOrderCancel( string key, OrderState state, out TOrder order )
        {
            order = default( TOrder );
            if (string.IsNullOrEmpty( key )) return false;
            bool ret = false;
            // Acknowledged orders are searched first, then replied ones. A key found in neither
            // returns false, and order ends as the default value.
            if (_ackOrders.TryGetValue( key, out order ))
            {
                _ackOrders.Remove( key );
                order.State = state;
                order.LastTime = DateTime.Now;
                ret = true;
            }
            if (!ret && _replyOrders.TryGetValue( key, out order ))
            {
                _replyOrders.Remove( key );
                order.State = state;
                order.LastTime = DateTime.Now;
                ret = true;
            }
            return ret;
        }

        public bool OnOrderCancel( string key, OrderState state )
        {
            TOrder dummyOrder;
            return OnOrderCancel( key, state, out dummyOrder );
        }

        /// <summary>委託成功</summary>
        public bool OnOrderReply( string ackKey, string replyKey, OrderState state, out TOrder order )
        {
            order = default( TOrder );
            // Only acknowledged orders can receive a reply; otherwise nothing changes.
            if (string.IsNullOrEmpty( ackKey ) || !_ackOrders.TryGetValue( ackKey, out order ))
                return false;
            order.State = state;
            order.ReplyKey = replyKey;
            order.LastTime = DateTime.Now;
            _ackOrders.Remove( ackKey );
            // Only OrderOk with a reply key moves the order on; any other state drops it from
            // tracking. Dictionary.Add throws on a duplicate reply key.
            if (state == OrderState.OrderOk && !string.IsNullOrEmpty( replyKey ))
                _replyOrders.Add( replyKey, order );
            return true;
        }

        /// <summary>委託成功</summary>
        public bool OnOrderReply( string ackKey, string replyKey, OrderState state )
        {
            TOrder dummyOrder = default( TOrder );
            return OnOrderReply( ackKey, replyKey, state, out dummyOrder );
        }

        /// <summary>成交或刪單成功</summary>
        public bool OnOrderMatch( string replyKey, OrderState state, out TOrder order )
        {
            order = default( TOrder );
            if (string.IsNullOrEmpty( replyKey ) || !_replyOrders.TryGetValue( replyKey, out order ))
                return false;
            order.State = state;
            // DealAll and DealFail end tracking. Any other state keeps the order in the replied
            // stage, so later match reports for the same reply key still find it.
            if ((state == OrderState.DealAll || state == OrderState.DealFail) &&
                !string.IsNullOrEmpty( replyKey ))
                _replyOrders.Remove( replyKey );
            return true;
        }

        /// <summary>成交或刪單成功</summary>
        public bool OnOrderMatch( string replyKey, OrderState state )
        {
            TOrder dummyOrder = default( TOrder );
            return OnOrderMatch( replyKey, state, out dummyOrder );
        }
        #endregion
        /// <summary>Check order finished, erase it from all order queue.</summary>
        public void CheckOrderFinished( TOrder order )
        {
            if (null == order) return;
            // Still-working orders are left in place.
            if (order.IsWorkingOrder) return; // 仍在工作中的委託

            // Only the sending stage is locked, because the timeout thread reads it. Null keys are
            // checked first because Dictionary throws on a null key.
            lock (_sendingOrders)
                if (order.SendingKey != null && _sendingOrders.ContainsKey( order.SendingKey ))
                    _sendingOrders.Remove( order.SendingKey );
            if (order.AckKey != null && _ackOrders.ContainsKey( order.AckKey ))
                _ackOrders.Remove( order.AckKey );
            if (order.ReplyKey != null && _replyOrders.ContainsKey( order.ReplyKey ))
                _replyOrders.Remove( order.ReplyKey );
        }
    }
}
