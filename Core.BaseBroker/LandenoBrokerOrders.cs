/*
 * Keeps broker orders in string-keyed sorted lists: working, finished and unmapped. UnmappedOrders
 * reuses the working-order storage to hold BrokerOrderUnmapped entries. When a key is missing from
 * a separate WorkingOrders and new sending is flagged, TryGetWorkingOrder creates or reuses such
 * an entry under that key. AssignTo later takes that entry back out by the real order's
 * OrigOrderKey and merges it into the order through AssignFromUnmappedReport. It then files the
 * order as working if the order says it is.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;

namespace Core.BaseBroker
{
    /// <summary>
    /// Each key maps to one order. Adds refuse null, empty or already-used keys and return false,
    /// because SortedList.Add would throw on a duplicate.
    /// </summary>
    public class WorkingOrders
    {
        public System.Collections.Generic.SortedList<string, Order>  Orders { get { return Orders_; } }

        public void Clear() { Orders_.Clear(); }
        public bool IsEmpty { get { return Orders_.Count <= 0; } }
        /// <summary>
        /// Files the order under its own OrigOrderKey. A false result leaves any existing entry
        /// under that key untouched.
        /// </summary>
        public bool AddBrokerOrder(Order border)
        {
            string key = border.OrigOrderKey;
            if (String.IsNullOrEmpty(key))
                return false;

            if (Orders_.ContainsKey(key))
                return false;

            Orders_.Add(key, border);                
            return true;
        }
        public bool RemoveBrokerOrder(Order border)
        {
            string key = border.OrigOrderKey;
            if (String.IsNullOrEmpty(key))
                return false;
            return Orders_.Remove(key);
        }
        /// <summary>
        /// Same rules as AddBrokerOrder, but the caller chooses the key, so the order may be filed
        /// under something other than its OrigOrderKey.
        /// </summary>
        public bool AddSendOrder(string key, Order border)
        {
            if (String.IsNullOrEmpty(key))
                return false;

            if (Orders_.ContainsKey(key))
                return false;

            Orders_.Add(key, border);
            return true;
        }
        public bool RemoveOrder(string key)
        {
            if (String.IsNullOrEmpty(key))
                return false;
            return Orders_.Remove(key);
        }

        /// <summary>
        /// A miss yields null because TryGetValue sets the out value to its default.
        /// </summary>
        public Order TryGetBrokerOrder(string ordkey)
        {
            if (String.IsNullOrEmpty(ordkey))
                return null;
            Order ret;
            Orders_.TryGetValue(ordkey, out ret);
            return ret;
        }
        /// <summary>
        /// Values is a read-only view in key order that follows later adds and removes; it is not a
        /// snapshot.
        /// </summary>
        public IList<Order> BrokerOrders { get { return Orders_.Values; } }
        /// <summary>
        /// Protected so UnmappedOrders can look up and remove entries by index.
        /// </summary>
        protected System.Collections.Generic.SortedList<string, Order>  Orders_ = new System.Collections.Generic.SortedList<string, Order>();
    }

    /// <summary>
    /// Unlike WorkingOrders, adding an empty or duplicate key here is silently ignored, with no
    /// result reported.
    /// </summary>
    public class FinishedOrders
    {
        private System.Collections.Generic.SortedList <string, Order> Orders_ = new System.Collections.Generic.SortedList<string, Order>();
        public bool IsEmpty { get { return Orders_.Count <= 0; } }
        public void Clear() { Orders_.Clear(); }

        public IList<Order>     BrokerOrders { get { return Orders_.Values; } }

        public void AddBrokerOrder(string key, Order border)
        {
            if (!String.IsNullOrEmpty(key) && !Orders_.ContainsKey(key))
                Orders_.Add(key, border);
        }
        /// <summary>
        /// One IndexOfKey search serves both the read and the RemoveAt. A miss returns null and
        /// leaves the list as it was.
        /// </summary>
        public Order TryGetBrokerOrderAndRemove(string key)
        {
            int index = Orders_.IndexOfKey(key);
            if (index < 0)
                return null;
            Order ret = Orders_.Values[index];
            Orders_.RemoveAt(index);
            return ret;
        }
    }

    public class UnmappedOrders : WorkingOrders
    {
        #region PreventMemoryLeak_GC

        public static object MessageBox
        {
            get;
            private set;
        }

        #endregion
        //------------------------------------------

        public void AddBrokerOrder(BrokerOrderUnmapped border)
        {
            // The base result is dropped, so an entry whose OrigOrderKey is empty or already filed
            // is skipped without notice.
            base.AddBrokerOrder(border);
        }

        /// <summary>
        /// The entry is removed even if it is some other Order type; the as-cast then returns null
        /// for an order that is already gone.
        /// </summary>
        public BrokerOrderUnmapped TryGetBrokerOrderAndRemove(string ordkey)
        {
            if (String.IsNullOrEmpty(ordkey))
                return null;
            int index = Orders_.IndexOfKey(ordkey);
            if (index < 0)
                return null;

            BrokerOrderUnmapped ret = Orders_.Values[index] as BrokerOrderUnmapped;
            Orders_.RemoveAt(index);
            return ret;
        }
        /// <summary>
        /// Hides the base lookup to return the derived type. An entry of another Order type comes
        /// back as null.
        /// </summary>
        public new BrokerOrderUnmapped TryGetBrokerOrder(string ordkey)
        {
            return base.TryGetBrokerOrder(ordkey) as BrokerOrderUnmapped;
        }

        /// <summary>
        /// The unmapped entry is pulled out before the working check, so it leaves this collection
        /// even when the order is not working.
        /// </summary>
        public void AssignTo(WorkingOrders workingOrders, Order border)
        {
            string key = border.OrigOrderKey;
            if(String.IsNullOrEmpty(key))
                return;

            BrokerOrderUnmapped uorder = TryGetBrokerOrderAndRemove(key);
            if (uorder != null)
            {
                border.AssignFromUnmappedReport(uorder);
            }
            if (border.IsWorkingOrder)
                workingOrders.AddBrokerOrder(border);
        }
        /// <summary>
        /// Returns true when the key is in workingOrders, with that order's TDayYYYYMMDD restamped
        /// and uorder null. Otherwise it returns true only if hasNewSending is set. In that case an
        /// unmapped entry under the key is reused, or a new one is created and filed, and border
        /// and uorder then refer to the same object.
        /// </summary>
        public bool TryGetWorkingOrder(WorkingOrders workingOrders, int tdayYYYYMMDD, string ordkey, out Order border, out BrokerOrderUnmapped uorder, bool hasNewSending)
        {
            border = workingOrders.TryGetBrokerOrder(ordkey);
            if (border != null)
            {
                border.TDayYYYYMMDD = tdayYYYYMMDD;
                uorder = null;
                return true;
            }
            if (!hasNewSending)
            {
                border = null;
                uorder = null;
                return false;
            }
            uorder = TryGetBrokerOrder(ordkey);
            if (uorder == null)
                AddBrokerOrder(uorder = new BrokerOrderUnmapped(tdayYYYYMMDD, ordkey));
            border = uorder;
            return true;
        }
    }



}
