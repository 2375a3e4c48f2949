/*
 * Provides the base for broker connections. It reads a broker type's attribute-declared connection
 * parameters and snapshots connection settings. BaseBroker runs a background loop that drains two
 * queues of send, cancel, query and cancel-all jobs into abstract do* methods supplied by
 * subclasses. Public calls such as SendOrder only enqueue and return. Before most jobs the loop
 * checks CanSendOrder, which follows IsConnected as set by doConnectionState. Connecting happens
 * either at once or through a one-minute timer limited to a daily time window, and an optional
 * timeout timer periodically disconnects and reconnects.
 */
namespace Core.BaseBroker
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;

    using ExtLib.TypeExt;

    using Logger;
    using Core.BaseBroker.Attributes;

    /// <summary>
    /// Pairs a broker name and type with the BrokerParam list declared by attributes on that type.
    /// The list is filled once in the constructor, and Params returns a new array copy on each
    /// read.
    /// </summary>
    public struct BrokerTypeInfo
    {
        #region private var.
        private List<BrokerParam> _params;
        #endregion

        #region public prop.
        public string Name { get; }
        public Type Type { get; }
        public BrokerParam[] Params { get { return _params.ToArray(); } }
        #endregion

        internal BrokerTypeInfo(string name, Type type)
        {
            _params = new List<BrokerParam>();

            this.Name = name;
            this.Type = type;
            this.ReadParams();
        }

        /// <summary>
        /// Parameters from the file-level attribute come first, followed by one per
        /// DefaultBrokerConnectAttribute; Params keeps that order.
        /// </summary>
        private void ReadParams()
        {
            var definedDefFileAttr = Type.GetAttribute<DefaultBrokerConnectFileAttribute>(false);
            if (definedDefFileAttr != null)
            {
                foreach (var item in definedDefFileAttr.Params)
                {
                    _params.Add(item);
                }
            }
            var definedAttrs = Type.GetAttributes<DefaultBrokerConnectAttribute>(false);
            foreach (var item in definedAttrs)
            {
                _params.Add(item.Param);
            }
        }
    }

    #region 公開類別
    /// <summary>
    /// Snapshot of another IBrokerConnectParam. The constructor copies each string, and
    /// CloneConnectParam copies again, so later changes to the source object are not seen.
    /// </summary>
    public struct BrokerConnectParam : IBrokerConnectParam
    {
        public BrokerConnectParam(IBrokerConnectParam param)
        {
            BrokerName = param.BrokerName;
            ConnectHost = param.ConnectHost;
            ConnectID = param.ConnectID;
            ConnectPwd = param.ConnectPwd;
            ConnectParam_1 = param.ConnectParam_1;
            ConnectParam_2 = param.ConnectParam_2;
        }

        public string BrokerName { get; private set; }
        public string ConnectHost { get; private set; }
        public string ConnectID { get; private set; }
        public string ConnectPwd{ get; private set; }
        public string ConnectParam_1 { get; private set; }
        public string ConnectParam_2 { get; private set; }

        public IBrokerConnectParam CloneConnectParam()
        {
            return new BrokerConnectParam(this);
        }
    }
    public abstract class BaseBroker : IDisposable
    {
        #region event define.
        public delegate void eventConnectionState(StateFlag flag, string message);
        public delegate void eventCanTradeAccList(AccRecs accs, string errmsg);
        public delegate void eventOrderReply(OrderReplyFlag flag, Order order, string message);
        public delegate void eventQueryOrderReply(Order[] orders);
        public delegate void eventDealReply(DealReplyFlag flag, Order order, DealOrder deal, string message);
        public delegate void eventQueryInventoryReply(RpInventory[] deals);

        #region event vars.

        //上下線、收郵件回報事件
        public eventConnectionState OnConnectionState;
        // 可交易帳號回報事件
        public eventCanTradeAccList OnCanTradeAccList;

        #endregion
        #endregion

        #region public prop

        /// <summary>
        /// 窗商ID
        /// </summary>
        public abstract string BrokerID { get; }
        /// <summary>
        /// 執行identify碼
        /// </summary>
        public abstract string ArkOrdID { get; }
        /// <summary>
        /// 可內部進行委託產生
        /// </summary>
        public abstract Order CreateOrder(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log = "");

        #endregion

        #region abstract methods.

        /// <summary>
        /// 進行斷線作業
        /// </summary>
        protected abstract void doDisconnect();
        /// <summary>
        /// 進行連線作業( 接收登入等… 完成前需要阻塞 )
        /// </summary>
        protected abstract bool doConnect(IBrokerConnectParam cParam);
        /// <summary>
        /// 進行委託作業
        /// </summary>
        protected abstract bool doSendOrder(Order order);
        /// <summary>
        /// 進行刪單作業
        /// </summary>
        protected abstract bool doCancelOrder(Order order);

        /// <summary>
        /// 查詢庫存
        /// </summary>
        protected abstract void doQueryInventory(AccRec acc);
        /// <summary>
        /// 查詢委託
        /// </summary>
        protected abstract void doQueryOrder(AccRec acc);

        #endregion

        #region orderKey( 委託KEY 固定長旦需要不會重複 )
        /// <summary>
        /// 用來產生堅守不會重複的類型
        /// </summary>
        private string orderKey = (BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) % short.MaxValue).ToString();
        #endregion

        #region worker thread

        /// <summary>
        /// The constructor wires the manager and the pool to timeout and reply callbacks.
        /// Disconnect clears the pool, and doCancelAllOrder and OrderCount read both.
        /// </summary>
        protected OrderManager _orderManager = new OrderManager();
        protected OrderPool _orderPool = new OrderPool(1000);
        /// <summary>
        /// Keeps onThread looping until Dispose clears it.
        /// </summary>
        protected bool _doWorkThread = true;
        /// <summary>
        /// conQueue carries SendOrder, CancelOrder and CancelAllOrder jobs; wpQueue carries the
        /// Washingprice variants and both queries. Each pass of the loop takes at most one job from
        /// each queue, so neither queue waits behind a burst in the other.
        /// </summary>
        private CycleQueue conQueue = new CycleQueue(100);
        private CycleQueue wpQueue = new CycleQueue(100);

        protected virtual ASymbolConverter SymbolConverter { get; set; }
        /// <summary>
        /// For example, BrokerID 'ABC' gives 'ABC_ConvertSheet.xml' inside the application's base
        /// directory.
        /// </summary>
        protected virtual string SymbolConverterXMLPath { get { return AppDomain.CurrentDomain.BaseDirectory+$"{this.BrokerID}_ConvertSheet.xml"; } }
        protected virtual bool HasSymbolConverter { get; } = true;

        #endregion

        #region constructor callback

        /// <summary>
        /// 建構子
        /// </summary>
        public BaseBroker()
        {
            // The loop starts here, before the reply callbacks below are attached. It runs as a
            // background thread, so it does not keep the process alive.
            workThread = new Thread(new ThreadStart(onThread));
            workThread.IsBackground = true;

            workThread.Start();

            _orderManager.OnSendingOrderTimeout += OrderList_OnSendingOrderTimeout;
            _orderPool.OnProcessSendReply += this.ProcessSendReply;
            _orderPool.OnProcessOrderReply += this.ProcessOrderReply;
            _orderPool.OnProcessDealReply += this.ProcessDealReply;
            _orderPool.OnProcessCancelReply += this.ProcessCancelReply;
        }
        /// <summary>
        /// 委託發送逾時時，查詢區間委託( 1.2.2 新增 )
        /// </summary>
        private void OrderList_OnSendingOrderTimeout(Order order)
        {
            // A send that times out is followed by an order query for that order's account, queued
            // on wpQueue.
            this.QueryOrder(order.AccRec);
        }
        public MCLogger Logger { get; set; }
        #endregion

        #region init
        public virtual void Init(string title)
        {
            this.InitSymbolConverter();
        }

        /// <summary>
        /// 初始化商品轉換
        /// </summary>
        protected virtual void InitSymbolConverter()
        {
            // When a converter is wanted, SymbolConverter is non-null afterwards. If loading from
            // the XML path throws, a parameterless DefaultSymbolConverter is used instead and the
            // failure is logged as info.
            if (!this.HasSymbolConverter) return;
            try
            {
                this.SymbolConverter = new DefaultSymbolConverter(this.SymbolConverterXMLPath);
                this.InfoLog("嘗試載入商品轉換表-成功");
            }
            catch (Exception ex)
            {
                this.InfoLog($"嘗試載入商品轉換表-失敗:{ex.Message} 不載入轉換表");
                this.SymbolConverter = new DefaultSymbolConverter();
            }
        }
        #endregion

        #region onThread methods.

        /// <summary>
        /// workThread
        /// </summary>
        private void onThread()
        {
            // Each pass tries one job from conQueue and then one from wpQueue. The thread sleeps 1
            // ms only when both queues were empty, so queued jobs are drained without pauses.
            while (_doWorkThread)
            {
                bool go = false;
                if (conQueue.Count != 0)
                {
                    TWorkOrder worder = (TWorkOrder)conQueue.Dequeue();
                    doWork(worder);
                    go = true;
                }
                if (wpQueue.Count != 0)
                {
                    TWorkOrder worder = (TWorkOrder)wpQueue.Dequeue();
                    doWork(worder);
                    go = true;
                }
                if (!go) Thread.Sleep(1);
            }
        }
        /// <summary>
        /// 動作
        /// </summary>
        private void doWork(TWorkOrder worder)
        {
            // An exception from any job is logged as a warning and swallowed, so one failing job
            // does not end the loop.
            try
            {
                switch (worder.work)
                {
                    case EWork.Send:
                        // A send or cancel refused while sending is blocked is reported through
                        // OnOrderReply as SendFail, with the reason as its message.
                        if (CanSendOrder)
                        {
                            InfoLog("執行委託作業");
                            doSendOrder(worder.order);
                        }
                        else
                        {
                            InfoLog("Broker執行斷線中，不接受委託作業");
                            OnOrderReply(OrderReplyFlag.SendFail, worder.order, "Broker執行斷線中，不接受委託作業");
                        }
                        break;
                    #region 刪單作業
                    case EWork.Cancel:
                        if (CanSendOrder)
                        {
                            InfoLog("執行刪單作業");
                            doCancelOrder(worder.order);
                        }
                        else
                        {
                            InfoLog("Broker執行斷線中，不接受刪單作業");
                            OnOrderReply(OrderReplyFlag.SendFail, worder.order, "Broker執行斷線中，不接受刪單作業");
                        }
                        break;
                    #endregion
                    case EWork.QueryOrder:
                        // A query refused while sending is blocked is only logged; no reply event
                        // reaches the caller.
                        if (CanSendOrder)
                        {
                            InfoLog("執行委託查詢");
                            doQueryOrder(worder.acc);
                        }
                        else
                        {
                            InfoLog("Broker執行斷線中，不接受委託查詢");
                        }
                        break;
                    case EWork.QueryInventory:
                        if (CanSendOrder)
                        {
                            InfoLog("執行庫存查詢");
                            doQueryInventory(worder.acc);
                        }
                        else
                        {
                            InfoLog("Broker執行斷線中，不接受庫存查詢");
                        }
                        break;
                    // CancelAll is not gated by CanSendOrder; doCancelAllOrder calls doCancelOrder
                    // directly for each matching order.
                    case EWork.CancelAll:
                        InfoLog("執行清除委託");
                        doCancelAllOrder();
                        break;
                }
            }
            catch (Exception ex)
            {
                WarnLog($"執行{worder.work}發生例外，無法執行: {ex.Message}");
            }
        }
        #endregion

        #region connect/disconnect methods.

        /// <summary>
        /// Running suffix for generated RegIDs; it only increases over the broker's lifetime.
        /// </summary>
        private int regid;

        private Thread workThread;

        #endregion

        #region 連線作業

        //指定時間斷線
        // 0代表不作用
        private int _timeout = 0;
        /// <summary>
        /// Replaced on every connect. _timeout is its interval in milliseconds, and 0 disables it.
        /// </summary>
        private System.Timers.Timer _timeoutTimer = null;

        /// <summary>
        /// Daily window as HHmm numbers, for example 800 and 2200. While either value is negative,
        /// Connect connects at once instead of waiting for the window.
        /// </summary>
        private int _jobBgn = -1;
        private int _jobEnd = -1;
        private System.Timers.Timer _jobTimer = new System.Timers.Timer();


        /// <summary>
        /// 設定斷線Timer
        /// </summary>
        /// <param name="timeout">輸入0代表不失效</param>
        /// <param name="timejob">指定時間連線EX: 0800~2200 可指定跨24H</param>
        public void SetConnectJob(int timeout, string timejob)
        {
            // timeout is stored even when timejob is malformed. A timejob that does not split into
            // exactly two pieces on '~' keeps the previous window, and a piece that fails to parse
            // becomes 0, which is midnight.
            _timeout = timeout;

            string[] ss = timejob.Split('~');
            if (ss.Length == 2)
            {
                int.TryParse(ss[0], out _jobBgn);
                int.TryParse(ss[1], out _jobEnd);
            }
        }

        /// <summary>
        /// Starts as a default BrokerConnectParam, whose values are all null, until Connect
        /// receives a param; the Connect* properties read through it.
        /// </summary>
        private IBrokerConnectParam _connParam = default(BrokerConnectParam);

        public string ConnectHost { get { return _connParam.ConnectHost; } }
        public string ConnectID { get { return _connParam.ConnectID; } }
        public string ConnectPassword { get { return _connParam.ConnectPwd; } }
        public string ConnectParam1 { get { return _connParam.ConnectParam_1; } }
        public string ConnectParam2 { get { return _connParam.ConnectParam_2; } }
        /// <summary>
        /// 開始連線
        /// </summary>
        public virtual bool Connect(IBrokerConnectParam param = null)
        {
            #region param._connParam
            // A null param reuses the settings from the previous call, which is how the timeout
            // and job timers reconnect.
            if (param != null)
            {
                _connParam = param;
            }
            #endregion
            // The handler is removed before it is added, so this method leaves exactly one Elapsed
            // subscription however often Connect runs.
            _jobTimer.Stop();
            if (_jobBgn >= 0 && _jobEnd >= 0)
            {
                // With a window set, Connect only arms a 60-second check and returns true; the
                // connection itself is made later in _jobTimer_Elapsed.
                _jobTimer.Interval = 60 * 1000;
                _jobTimer.Elapsed -= _jobTimer_Elapsed;
                _jobTimer.Elapsed += _jobTimer_Elapsed;
                _jobTimer.Start();
            }
            else
            {
                return Connecting(_connParam);
            }
            return true;
        }

        private void _jobTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // now is the local time as HHmm, so 14:05 gives 1405. Both bounds are exclusive: with
            // 0900~1700, 1405 passes but 0900 fails; with 2200~0500, 0130 passes because 130 is
            // below 500. Equal bounds never pass.
            int now = DateTime.Now.Hour * 100 + DateTime.Now.Minute;

            // 0800 ~ 2200 (區間內有效)
            // 2300 ~ 0600 (區間外有效)
            // 0400 ~ 0300 (區間外有效)
            // 0300 ~ 0400 (區間內有效)
            bool jobOk =
                (_jobBgn < _jobEnd && _jobBgn < now && now < _jobEnd) ||
                (_jobBgn > _jobEnd && (now > _jobBgn || now < _jobEnd));
            //進行連線
            if (jobOk)
            {
                // Every tick inside the window calls Connecting again, and each call also restarts
                // the timeout timer.
                Connecting(_connParam);
            }
        }

        /// <summary>
        /// 斷線
        /// </summary>
        public void Disconnect()
        {
            // Both timers are stopped, so a broker with a window or a timeout stays down until
            // Connect is called again. The order pool is cleared as well.
            doDisconnect();
            this.CloseTimeoutTimer();
            this._orderPool.Clear();
        }

        /// <summary>
        /// 連線
        /// </summary>
        private bool Connecting(IBrokerConnectParam cParam)
        {
            // The timeout timer restarts before doConnect, which blocks until login completes, so
            // the timeout period counts from the start of the attempt.
            this.doTimeoutTimer();
            return doConnect(cParam);
        }

        private void CloseTimeoutTimer()
        {
            if (_jobTimer != null)
                _jobTimer.Stop();
            if (_timeoutTimer != null)
                _timeoutTimer.Stop();
        }

        /// <summary>
        /// 回報連線狀態，當連線狀態變化時呼叫由子類呼叫 OnConnectionState
        /// </summary>
        protected void doConnectionState(StateFlag flag, string message)
        {
            // Only ConnectOK marks the broker connected. Any other flag clears IsConnected and,
            // through its setter, CanSendOrder, so the loop refuses queued jobs.
            IsConnected = flag == StateFlag.ConnectOK;
            if (OnConnectionState != null) OnConnectionState(flag, message);
        }
        #endregion

        #region acc methods.
        /// <summary>
        /// 清除帳號資訊
        /// </summary>
        public void ClearAccRecs()
        {
            // Detaching each record's Broker lets AccRec.FetchAccRec update that record's market
            // and name again on later fetches; the records stay in the shared registry.
            foreach (var item in this._AccRecs)
            {
                item.Broker = null;
            }
            this._AccRecs.Clear();
        }

        public AccRecs AccRecs { get { return _AccRecs; } }

        #endregion

        #region timeout methods.

        /// <summary>
        /// 執行 Timeout Timer 程序
        /// </summary>
        private void doTimeoutTimer()
        {
            // A new timer is built and started on every connect, with the interval in milliseconds;
            // the one from the previous connect is stopped first.
            _timeoutTimer?.Stop();
            // With _timeout at 0 no new timer is made, so the previous one stays stopped.
            if (_timeout != 0)
            {
                _timeoutTimer = new System.Timers.Timer();
                _timeoutTimer.Interval = _timeout;
                _timeoutTimer.Elapsed += new System.Timers.ElapsedEventHandler(timeoutTimer_Elapsed);
                _timeoutTimer.Start();
            }
        }

        /// <summary>
        /// when timeoutTimer_Elapsed
        /// </summary>
        private void timeoutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer repeats by default, so this cycle recurs every interval:
            // disconnect, wait one second, then Connect with the stored settings. Disconnect stops
            // this timer, and a reconnect that goes through Connecting builds a new one.
            Disconnect();

            System.Threading.Thread.Sleep(1000);
            Connect();
        }

        #endregion

        #region senderOrder methods.

        public string SendOrder(Order order)
        {
            // Returns as soon as the job is queued; the loop does the sending, and the returned
            // RegID identifies the order.
            TWorkOrder worder = default(TWorkOrder);
            worder.work = EWork.Send;
            worder.order = order;
            if (string.IsNullOrEmpty(order.RegID))
                order.RegID = string.Format("{0}{1}", orderKey, ++regid);
            conQueue.Enqueue(worder);
            return order.RegID;
        }

        /// <summary>
        /// doSignRequest( 內部使用 )
        /// </summary>
        protected string SignRequest(DefaultDigSgnCreater sgnCreater, string reqString)
        {
            // Signing is delegated to the creator; the GetSign*String methods that supply request
            // strings return empty here unless a subclass overrides them.
            return sgnCreater.Sign(reqString);
        }

        /// <summary>
        /// sign new order
        /// </summary>
        protected virtual string GetSignNewOrderString(Order order)
        {
            return "";
        }
        protected virtual string GetSignNewOrder(DefaultDigSgnCreater sgnCreater, string reqString)
        {
            return this.SignRequest(sgnCreater, reqString);
        }

        /// <summary>
        /// Same as SendOrder except that the job goes to wpQueue.
        /// </summary>
        public string SendOrderfromWashingprice(Order order)
        {
            TWorkOrder worder = default(TWorkOrder);
            worder.work = EWork.Send;
            worder.order = order;
            if (string.IsNullOrEmpty(order.RegID))
                order.RegID = string.Format("{0}{1}", orderKey, ++regid);
            wpQueue.Enqueue(worder);
            return order.RegID;
        }

        /// <summary>
        /// true only means the cancel job was queued; a refusal while sending is blocked arrives
        /// later as a SendFail reply.
        /// </summary>
        public bool CancelOrder(Order order)
        {
            TWorkOrder workOrder = default(TWorkOrder);
            workOrder.work = EWork.Cancel;
            workOrder.order = order;

            conQueue.Enqueue(workOrder);
            return true;
        }

        /// <summary>
        /// sign cancel order
        /// </summary>
        protected virtual string GetSignCancelOrderString(Order order)
        {
            return "";
        }
        protected virtual string GetSignCancelOrder(DefaultDigSgnCreater sgnCreater, string reqString)
        {
            return this.SignRequest(sgnCreater, reqString);
        }

        public bool CancelOrderFromWashingprice(Order order)
        {
            TWorkOrder workOrder = default(TWorkOrder);
            workOrder.work = EWork.Cancel;
            workOrder.order = order;

            wpQueue.Enqueue(workOrder);
            return true;
        }

        /// <summary>
        /// Blocks new sends, cancels and queries without changing IsConnected; the next
        /// doConnectionState call sets CanSendOrder again.
        /// </summary>
        public void SetBrokerClosing()
        {
            this.CanSendOrder = false;
        }


        /// <summary>
        /// 刪單
        /// </summary>
        protected virtual bool doCancelAllOrder()
        {
            // Collects orders from three sources: orders still working in the pool, and the
            // acknowledged and replied orders held by _orderManager. In each source only orders in
            // OrderOk or PartDeal state are cancelled.
            var workings = _orderPool.WorkingOrders;
            foreach (var order in workings)
            {
                if (order.State == OrderState.OrderOk || order.State == OrderState.PartDeal)
                {
                    this.doCancelOrder(order);
                }
            }
            foreach (var order in _orderManager.AckOrders.Where(o => { return o.State == OrderState.OrderOk || o.State == OrderState.PartDeal; }))
            {
                this.doCancelOrder(order);
            }
            //在券商端執行
            foreach (var order in _orderManager.ReplyOrders.Where(o => { return o.State == OrderState.OrderOk || o.State == OrderState.PartDeal; }))
            {
                this.doCancelOrder(order);
            }
            return true;
        }

        public virtual bool CancelAllOrder()
        {
            TWorkOrder workOrder = default(TWorkOrder);
            workOrder.work = EWork.CancelAll;
            conQueue.Enqueue(workOrder);
            return true;
        }

        public int OrderCount
        {
            get
            {
                int count = 0;
                // Counts replied orders in OrderOk or PartDeal state, plus every working order in
                // the pool whatever its state.
                count += _orderManager.ReplyOrders.Count(o => { return o.State == OrderState.OrderOk || o.State == OrderState.PartDeal; });
                count += _orderPool.WorkingOrders.Length;
                return count;
            }
        }

        public Order RollOverOrder(AccRec acc)
        {
            return new Order();
        }

        #endregion

        #region reply trans method.

        #region eventOrderReply
        //委託回報事件
        public eventOrderReply OnOrderReply;

        /// <summary>
        /// 委託_0:入列 1.發送工作緒中 2.其他原因
        /// </summary>
        protected virtual void ProcessSendReply(ReplyWork reply, Order order)
        {
        }

        /// <summary>
        /// 委託_0:入列 1.發送工作緒中 2.其他原因
        /// </summary>
        protected virtual void ProcessOrderReply(ReplyWork reply, Order order)
        {
        }

        #endregion

        #region eventDealReply
        //成交回報事件
        public eventDealReply OnDealReply;

        /// <summary>
        /// 成交回報_0:入列 1.發送工作緒中 2.其他原因
        /// </summary>
        protected virtual void ProcessDealReply(ReplyWork reply, Order order)
        {
        }


        /// <summary>
        /// 刪單回報_0:入列 1.發送工作緒中 2.其他原因
        /// </summary>
        protected virtual void ProcessCancelReply(ReplyWork reply, Order order)
        {
        }
        #endregion

        #region eventQueryInventoryReply
        //庫存查詢結果回報事件
        public eventQueryInventoryReply OnQueryInventoryReply;

        #endregion

        #region eventQueryDealOrderReply
        //委託查詢結果回報事件
        public eventQueryOrderReply OnQueryOrderReply;

        #endregion
        #endregion

        #region 查詢庫存

        /// <summary>
        /// Queries go on wpQueue; if the broker cannot send when the loop reaches them, they are
        /// skipped with only a log line.
        /// </summary>
        public void QueryInventory(AccRec acc)
        {
            TWorkOrder worder = default(TWorkOrder);
            worder.work = EWork.QueryInventory;
            worder.acc = acc;
            wpQueue.Enqueue(worder);
        }

        #endregion

        #region 查詢委託

        public void QueryOrder(AccRec acc)
        {
            TWorkOrder worder = default(TWorkOrder);
            worder.work = EWork.QueryOrder;
            worder.acc = acc;

            wpQueue.Enqueue(worder);
        }

        /// <summary>
        /// 將目前訂閱的帳戶的Order資訊回報時呼叫
        /// </summary>
        protected void onQueryOrderReply(Order[] orders)
        {
            // Subclasses call this with query results; if nothing is subscribed, the results are
            // discarded.
            if (OnQueryOrderReply != null) OnQueryOrderReply(orders);
        }

        #endregion

        #region adj methods

        /// <summary>
        /// 查詢庫存車補
        /// </summary>
        protected void adjRequestInventory(int adj)
        {
            InfoLog($"查詢庫存Count:{adj}");
            // adj may be positive or negative, and it is added to inventoryCount_.
            inventoryCount_ += adj;
        }

        /// <summary>
        /// 清除目前追蹤的工作中委託(作業程序內部使用)
        /// </summary>
        protected void cleanWorkingOrders()
        {
            WorkingOrders workings = workingOrders_;

            // Each tracked order is marked TDayChanged before the list is emptied, so those orders
            // keep that status after they leave tracking.
            foreach (var item in workings.BrokerOrders)
            {
                item.OrderStatus = BrokerOrderStatus.TDayChanged;
            }
            workings.Clear();
        }

        #endregion


        protected AccRecs _AccRecs = new AccRecs();
        /// <summary>
        /// 追蹤工作中的委託
        /// </summary>
        protected WorkingOrders workingOrders_ = new WorkingOrders();

        /// <summary>
        /// 最後完成的委託資訊
        /// </summary>
        protected FinishedOrders finishOrders_ = new FinishedOrders();

        protected int inventoryCount_;

        protected object mutex = new object();

        #region vars.


        #region
        /// <summary>
        /// 系統宣告
        /// </summary>
        /// <param name="type">由type來判斷要記寫到哪個logger</param>
        /// <param name="msg">訊息內容</param>
        protected virtual void WriteLog(ELogType type, string msg)
        {
            // Every message is prefixed with BrokerDesc in brackets; with no Logger set, nothing
            // is written.
            this.Logger?.WriteLog(type, $"[{this.BrokerDesc}]: {msg}");
        }
        protected virtual void InfoLog(string msg)
        {
            this.WriteLog(ELogType.Info, msg);
        }
        protected virtual void WarnLog(string msg)
        {
            this.WriteLog(ELogType.Warn, msg);
        }
        protected virtual void ErrorLog(string msg)
        {
            this.WriteLog(ELogType.Error, msg);
        }
        #endregion

        public delegate void eventLog(LogFlag flag, DateTime time, string objName, string message);

        public eventLog OnLog;

        private bool disposedValue = false;

        #endregion
        public virtual string BrokerDesc {
            get
            {
                // Computed once and cached: the DescriptionAttribute text if the runtime type has
                // one, otherwise the runtime type name, so each subclass is described by its own
                // attribute.
                if (string.IsNullOrEmpty(_brokerDesc))
                {
                    Type t = this.GetType();
                    var attribute = t.GetAttribute<DescriptionAttribute>(false);
                    _brokerDesc = attribute != null ? attribute.Description : t.Name;
                }
                return _brokerDesc;
            }
        }

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                // CanSendOrder follows every change here, so a reconnect reopens sending after
                // SetBrokerClosing blocked it.
                _isConnected = value;
                this.CanSendOrder = _isConnected;
            }
        }
        public bool CanSendOrder { get; protected set; } = false;
        public virtual bool HasReconnect { get; }
        private string _brokerDesc;
        private bool _isConnected;

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only clears the loop flag, so onThread exits after its current pass;
                // disposedValue makes later calls do nothing.
                _doWorkThread = false;
                disposedValue = true;
            }
        }

        ~BaseBroker()
        {
            // 請勿變更此程式碼。請將清除程式碼放入上方的 Dispose(bool disposing) 中。
            Dispose(false);
        }

        // 加入此程式碼的目的在正確實作可處置的模式。
        public void Dispose()
        {
            // 請勿變更此程式碼。請將清除程式碼放入上方的 Dispose(bool disposing) 中。
            Dispose(true);
        }
        #endregion
    }
    #endregion
}
