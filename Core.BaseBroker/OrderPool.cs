/*
 * Matches broker replies to their orders on one background thread, which the constructor starts
 * and which drains a queue fed by SendWork. Registrations index an order under a key in _orders,
 * and replies look up their order through their search keys. A reply that finds no order is pooled
 * by type in _replies until a registration claims it or ReplyGC drops it after its ObsoleteTime. A
 * handled reply fires its type's event and leaves its pool, and pooled replies of its next types
 * under its ReportKey are then handled in turn. _orderLock guards the dictionaries, which callers
 * also reach.
 */
using Core.BaseBroker;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.BaseBroker
{
   public class OrderPool
   {
      /// <summary>
      /// Handlers receive the reply and the order it was matched to, and they run on the worker
      /// thread.
      /// </summary>
      public delegate void EventProcessReply(ReplyWork reply, Order order);
      public event EventProcessReply OnProcessSendReply;
      public event EventProcessReply OnProcessOrderReply;
      public event EventProcessReply OnProcessDealReply;
      public event EventProcessReply OnProcessCancelReply;

      public Order[] WorkingOrders
      {
         get
         {
            Order[] orders;
            lock (_orderLock)
            {
               // One order sits under several keys, so Distinct keeps a single copy of each.
               orders = _orders.Values.Distinct().ToArray();
            }
            return orders;
         }
      }

      object _orderLock = new object();
      protected System.Threading.Thread _workThread;
      protected CycleQueue<AOrderWork> _workQueue;
      private const int LOWLOAD_SLEEPTIME = 250;//閒置超過250(ms)時清理回報
      /// <summary>
      /// Time the worker last handled work or ran ReplyGC; idle time is measured from it.
      /// </summary>
      protected DateTime LastWorkTime;
      /// <summary>
      /// Maps each known key (a registration key or a reply's ReportKey) to its order; one order
      /// can appear under several keys.
      /// </summary>
      protected Dictionary<string, Order> _orders = new Dictionary<string, Order>();
      /// <summary>
      /// One pool per ReplyType, holding replies that arrived before their order, each filed under
      /// every one of its search keys.
      /// </summary>
      protected Dictionary<ReplyType, Dictionary<string, ReplyWork>> _replies
         = new Dictionary<ReplyType, Dictionary<string, ReplyWork>>();


      #region 公用方法
      public OrderPool(int maxWorkLimit)
      {
         _workQueue = new CycleQueue<AOrderWork>(maxWorkLimit);
         // Each index from 0 to the name count minus one is cast to ReplyType, so every value gets
         // a pool only when the enum's values run consecutively from zero; the _replies[type]
         // lookups elsewhere rely on this.
         int enumCount = typeof(ReplyType).GetEnumNames().Count();
         for (int i = 0; i < enumCount; i++)
         {
            _replies.Add((ReplyType)i, new Dictionary<string, ReplyWork>());
         }
         LastWorkTime = DateTime.Now;
         // Because the worker is a background thread, it does not keep the process alive, and it
         // loops for as long as the process runs.
         _workThread = new System.Threading.Thread(ThreadWork);
         _workThread.IsBackground = true;
         _workThread.Start();
      }

      /// <summary>
      /// 嘗試取得對應的訂單
      /// </summary>
      /// <param name="reply"></param>
      /// <returns></returns>
      private Order TryGetOrder(ReplyWork reply)
      {
         Order order = null;
         lock (_orderLock)
         {
            // The first search key present in the index wins; the result is null when none is
            // present.
            foreach (var searchkey in reply.SearchKeys)
            {
               if (_orders.TryGetValue(searchkey, out order))
               {
                  break;
               }
            }
         }
         return order;
      }

      /// <summary>
      /// 嘗試取得對應的回報工作
      /// </summary>
      /// <param name="type"></param>
      /// <param name="key"></param>
      /// <returns></returns>
      private ReplyWork TryGetReply(ReplyType type, string key)
      {
         ReplyWork reply = null;
         // A reply without a report key has nothing pooled under it.
         lock (_orderLock) if (key != null) _replies[type].TryGetValue(key, out reply);
         return reply;
      }

      private bool InvokeReply(ReplyWork reply, Order order)
      {
         #region 以ReplyType分類 回報工作
         // Each of the four known types returns true even when nobody has subscribed; any other
         // value returns false, so ProcessReply reports the reply as unhandled.
         switch (reply.ReplyType)
         {
            case ReplyType.Send:
               OnProcessSendReply?.Invoke(reply, order);
               return true;

            case ReplyType.Order:
               OnProcessOrderReply?.Invoke(reply, order);
               return true;

            case ReplyType.Deal:
               OnProcessDealReply?.Invoke(reply, order);
               return true;

            case ReplyType.Cancel:
               OnProcessCancelReply?.Invoke(reply, order);
               return true;
         }
         #endregion
         return false;
      }

      /// <summary>
      /// 處理回報工作
      /// </summary>
      /// <param name="reply"></param>
      private bool ProcessReply(ReplyWork reply)
      {
         // A null reply, which is what TryGetReply gives when nothing is pooled, ends a follow-up
         // chain quietly.
         if (reply == null)
         {
            return false;
         }

         #region 取得對應訂單
         Order order = TryGetOrder(reply);
         if (order == null)
         {
            return false;
         }
         #endregion 

         #region 處理回報工作
         if (InvokeReply(reply, order))
         {
            #region 依來源類型 嘗試處理掛起的後續回報工作
            // Removing the reply from its pool before following the chain keeps it from being
            // matched a second time.
            CompleteReply(reply);//回報消耗完畢
            foreach (var nextType in reply.NextPoolTypes)
            {
               lock (_orderLock)
               {
                  // Indexing the order under ReportKey lets later reply types that carry only that
                  // key find the order; an order a follow-up reply has already finished is not
                  // indexed again.
                  if (!string.IsNullOrEmpty(reply.ReportKey))
                  {
                     if (!_orders.ContainsKey(reply.ReportKey) && _orders.ContainsValue(order))
                     {
                        _orders.Add(reply.ReportKey, order);//新增專用索引Key:實時回報
                     }
                  }
               }
               // A reply with no ReportKey finds nothing here, so the chain stops.
               var nextReply = TryGetReply(nextType, reply.ReportKey);
               // The result is not checked. A follow-up whose order was just completed finds no
               // order, stays pooled and waits for ReplyGC; deeper follow-ups are handled depth
               // first.
               ProcessReply(nextReply);
            }
            #endregion
            return true;
         }
         #endregion
         return false;
      }

      /// <summary>
      /// 處理註冊名單
      /// </summary>
      /// <param name="work"></param>
      private void ProcessRegisterWork(OrderRegisterWork work)
      {
         lock (_orderLock)
         {
            // A key that is already registered keeps its first order, and the new order is ignored
            // for that key.
            if (!_orders.ContainsKey(work.Key))
            {
               _orders.Add(work.Key, work.LinkedOrder);
            }
         }
      }

      /// <summary>
      /// 清空整張訂單中的註冊名單
      /// </summary>
      /// <param name="order"></param>
      private void CompleteOrder(Order order)
      {
         // Keys recorded in ReplyKeys are removed, and so is any ReportKey index added during
         // processing.
         lock (_orderLock)
         {
            foreach (var reply in order.ReplyKeys)
            {
               _orders.Remove(reply.Value);
            }
            // The keys are copied out first, so the dictionary is not changed while it is being
            // enumerated.
            foreach (var key in _orders.Where(o => o.Value == order).Select(o => o.Key).ToArray())
               _orders.Remove(key);
         }
      }

      /// <summary>
      /// 消化掉已處理的回報
      /// </summary>
      /// <param name="reply"></param>
      private void CompleteReply(ReplyWork reply)
      {
         // The reply pools are touched from the worker thread and by Clear, so both take
         // _orderLock.
         var dicReply = _replies[reply.ReplyType];
         lock (_orderLock)
         {
            foreach (var searchkey in reply.SearchKeys)
            {
               dicReply.Remove(searchkey);
            }
         }
      }

      /// <summary>
      /// 放入字典中
      /// </summary>
      /// <param name="reply"></param>
      private void InsertReply(ReplyWork reply)
      {
         lock (_orderLock)
         {
            // A key that already holds a pooled reply keeps the earlier one, so a later reply is
            // stored only under those of its keys that were free.
            foreach (var key in reply.SearchKeys)
            {
               if (!_replies[reply.ReplyType].ContainsKey(key))
               {
                  _replies[reply.ReplyType].Add(key, reply);
               }
            }
         }
      }

      /// <summary>
      /// 由執行續驅動工作
      /// </summary>
      private void ThreadWork()
      {
         while (true)
         {
            //取得工作
            AOrderWork work = _workQueue.Dequeue();
            if (work == null)
            {
               // Example: after 300 ms idle, ReplyGC runs and resets LastWorkTime; the loop then
               // sleeps 5 ms per pass until another 250 ms have passed, so an idle pool is swept
               // about four times a second.
               if ((DateTime.Now - LastWorkTime).TotalMilliseconds > LOWLOAD_SLEEPTIME)//工作負載量不大.定時清垃圾
               {
                  ReplyGC();
               }
               else
               {
                  System.Threading.Thread.Sleep(5);
               }
            }
            else
            {
               #region 依工作型態處理
               // Work of any other type is dropped, but it still resets LastWorkTime as activity.
               if (work is OrderRegisterWork)
               {
                  var orderRegister = work as OrderRegisterWork;
                  ProcessRegisterWork(orderRegister);
                  // Only the pool named by TargetPoolType is checked; a reply waiting there under
                  // this key is now run against the order that was just registered.
                  var reply = TryGetReply(orderRegister.TargetPoolType, orderRegister.Key);//需求池發生於後,因此補查一次
                  ProcessReply(reply);
               }
               else if (work is ReplyWork)
               {
                  var reply = work as ReplyWork;
                  // ProcessReply returns false when no registered order matches, so the reply
                  // waits in its type's pool for the registration.
                  if (!ProcessReply(reply))//需求池發生於先
                  {
                     InsertReply(reply);//不存在時 需求投遞,否則處理
                  }
               }
               #endregion
               //休息時間重置
               LastWorkTime = DateTime.Now;
            }
         }
      }

      /// <summary>
      /// 依逾時設定清除垃圾回報
      /// </summary>
      private void ReplyGC()
      {
         lock (_orderLock)
         {
            foreach (var container in _replies)
            {
               var pool = container.Value;
               var removeKeys = new List<string>();
               foreach (var re in pool)
               {
                  // Each pooled reply is compared with the current time; a reply past its
                  // ObsoleteTime is dropped, while its order, if any, stays in _orders.
                  if (re.Value.ObsoleteTime < DateTime.Now)
                  {
                     removeKeys.Add(re.Key);
                  }
               }
               foreach (var key in removeKeys)
               {
                  pool.Remove(key);
               }
            }
         }
         LastWorkTime = DateTime.Now;
      }
      #endregion

      #region 外部介接用功能

      /// <summary>
      /// 清空所有訂單
      /// </summary>
      public void Clear()
      {
         lock (_orderLock)
         {
            _orders.Clear();
            foreach (var pool in _replies)
            {
               pool.Value.Clear();
            }
            // The queue is emptied too, so work that was sent but not yet taken is discarded.
            _workQueue.Clear();
         }
      }

      public void SendWork(AOrderWork reply)
      {
         _workQueue.ThreadSafeEnqueue(reply);//寫入帶號資料
      }
      #endregion

      #region 規則制定
      public void OnOrderSend(string key, Order order)
      {
         var reply = new OrderRegisterWork(key, order, ReplyType.Send);
         // Recording the key in ReplyKeys under the target pool type lets CompleteOrder remove it
         // later, and a second send replaces the recorded key. The registration itself happens
         // later, on the worker thread.
         order.ReplyKeys[reply.TargetPoolType] = key;
         SendWork(reply);
      }
      public void OnOrderCancel(string key, Order order)
      {
         var reply = new OrderRegisterWork(key, order, ReplyType.Cancel);
         order.ReplyKeys[reply.TargetPoolType] = key;
         SendWork(reply);
      }

      #region 級連回報預設動作
      public void OnSendOk(ReplyWork reply, Order order)
      {
         // AckKey takes the send reply's ReportKey; when the reply has follow-up types,
         // ProcessReply also indexes the order under that key.
         order.AckKey = reply.ReportKey;
         order.State = OrderState.SendOk;
         order.LastTime = DateTime.Now;
      }

      public void OnSendFailed(ReplyWork reply, Order order)
      {
         order.State = OrderState.SendFail;
         order.LastTime = DateTime.Now;
         // A failed send finishes the order and drops every key for it, so later replies for it
         // stay unmatched until ReplyGC removes them.
         CompleteOrder(order);
      }

      public void OnOrderOk(ReplyWork reply, Order order)
      {
         order.OrderNo = reply.OrderNo;
         order.State = OrderState.OrderOk;
         order.ReplyKey = reply.ReportKey;
         order.LastTime = DateTime.Now;
      }

      public void OnOrderFailed(ReplyWork reply, Order order)
      {
         order.OrderNo = reply.OrderNo;
         order.ReplyKey = reply.ReportKey;
         order.State = OrderState.OrderFail;
         order.LastTime = DateTime.Now;
         CompleteOrder(order);
      }

      public void OnCancelOk(ReplyWork reply, Order order)
      {
         order.State = OrderState.CancelOk;
         // Example: ChgQty 3 sets the remaining quantity to 3 and keeps the order open; ChgQty 0
         // means nothing remains, so the order is completed.
         if (reply.ChgQty != 0)
         {
            order.O_Quantity = reply.ChgQty;
         }
         else
         {
            order.O_Quantity = 0;
            CompleteOrder(order);
         }
      }

      public void OnCancelFailed(ReplyWork reply, Order order)
      {
      }

      /// <summary>
      /// 成交後續作業
      /// </summary>
      /// <param name="deal"></param>
      /// <param name="isFullFilled"></param>
      public void OnDeal(DealOrder deal, bool isFullFilled, ReplyWork reply, Order order)
      {
         // The deal is recorded first; isFullFilled then chooses between finishing the order and
         // marking it as partly dealt.
         order.DealList.Add(deal);
         if (isFullFilled)
         {
            OnDealAll(reply, order);
         }
         else
         {
            OnPartDeal(reply, order);
         }
      }
      private void OnDealAll(ReplyWork reply, Order order)
      {
         order.State = OrderState.DealAll;
         // Example: a DealTime of 13:05:07.123 gives "130507123" and a TTime of 130507123. A null
         // DealTime gives a null string, TryParse fails and TTime becomes 0.
         int.TryParse(reply.DealTime?.ToString("HHmmssfff"), out order.TTime);
         CompleteOrder(order);
      }

      private void OnPartDeal(ReplyWork reply, Order order)
      {
         order.State = OrderState.PartDeal;
         int.TryParse(reply.DealTime?.ToString("HHmmssfff"), out order.TTime);
      }
      #endregion

      #endregion

   }
}
