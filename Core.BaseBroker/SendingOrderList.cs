/*
 * Holds orders in a SortedList keyed by TKey, so BrokerOrders lists them in key order. Adding
 * under an existing key is ignored and the first order stays. TryGetBrokerOrderAndRemove takes an
 * order out in one step. The class does no locking of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.BaseBroker
{
    public class SendingOrderList<TKey, TBrokerOrder>
    {
        SortedList<TKey, TBrokerOrder> Orders_ = new SortedList<TKey, TBrokerOrder>();
        public bool IsEmpty { get { return Orders_.Count <= 0; } }
        public void Clear( )
        {
            Orders_.Clear( );
        }

        public IList<TBrokerOrder> BrokerOrders
        {
            // SortedList.Values is a read-only live view, so it reflects later adds and removals.
            get { return Orders_.Values; }
        }

        public void AddBrokerOrder( TKey key, TBrokerOrder border )
        {
            if (!Orders_.ContainsKey( key ))
            {
                Orders_.Add( key, border );
            }
        }

        public TBrokerOrder TryGetBrokerOrderAndRemove( TKey key )
        {
            int index = Orders_.IndexOfKey( key );
            // A missing key returns default (null for reference types), which looks the same as a
            // stored default value.
            if (index < 0) return default( TBrokerOrder );
            TBrokerOrder ret = Orders_.Values[ index ];
            Orders_.RemoveAt( index );
            return ret;
        }
    }
}
