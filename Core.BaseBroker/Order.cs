/*
 * Models one order and folds broker replies into its state. The order keeps the ordered, canceled
 * and filled quantities. SetResult, SetOrderMatch, SetTotalCanceledQuantity and
 * AssignFromUnmappedReport update those quantities and move OrderStatus. The code compares
 * OrderStatus values with < and >, so their enum order matters, and most paths never move an order
 * back below Submitted. ReplyKeys holds one key per reply type, exposed through SendingKey,
 * AckKey, ReplyKey and CancelKey. BrokerOrderUnmapped is a bare order built from a broker report,
 * which AssignFromUnmappedReport merges into a tracked order.
 */
using System;
using System.Collections.Generic;

namespace Core.BaseBroker
{
    /// <summary>
    /// 委託單
    /// </summary>
    public class Order
    {
        /// <summary>
        /// 策略單群組
        /// </summary>
        public string OrderGroupName;
        /// <summary>
        /// 交易帳號
        /// </summary>
        public AccRec AccRec;

        /// <summary>
        /// 商品代碼定義
        /// </summary>
        public Symbol Symbol;
        /// <summary>
        /// 委託日期/成交日期
        /// </summary>
        public int TDayYYYYMMDD;
        /// <summary>
        /// 委託時間/成交時間
        /// sample :
        ///   09064087 --> 09:06:40.87
        /// </summary>
        public int TTime;

        /// <summary>
        /// 買賣方向
        /// </summary>
        public OrderSide O_Side1;
        /// <summary>
        /// second leg
        /// </summary>
        public OrderSide O_Side2;
        /// <summary>
        /// 委託價格
        /// </summary>
        public double O_Price;
        /// <summary>
        /// 委託停損觸發價
        /// </summary>
        public double O_TriggerPrice;
        /// <summary>
        /// 委託口數
        /// </summary>
        public int O_Quantity;
        /// <summary>
        /// 價格型態
        /// </summary>
        public OrderPType O_PType;
        /// <summary>
        /// 委託類型
        /// </summary>
        public TimeInForce O_TIF;

        /// <summary>
        /// 內部序號 (每一次產生新物件後，此序號都會 +1)
        /// </summary>
        private static uint BrokerOrderCount = 0;
        /// <summary>
        /// Set only in SetQty. Orders from the parameterless or internal constructor keep 0 here
        /// and a default TimeCreated.
        /// </summary>
        private uint BrokerOrderSeq_ = 0;

        /// <summary>
        /// 委託桌的顯示訊息
        /// </summary>
        public BrokerOrderStatus OrderStatus;
        /// <summary>
        /// 目前下單類別的狀態
        /// 送單成功 (才會)　將討手中的某一張送單回報，轉交回來
        /// </summary>
        public BrokerResultCode ResultCode;

        /// <summary>
        /// 委託處理記錄
        /// </summary>
        private string _log = "";
        /// <summary>
        /// 最後的更新時間
        /// </summary>
        public DateTime LastTime;

        /// <summary>
        /// SetOrderMatch turns this number into text for DealOrder.DealNo.
        /// </summary>
        public int TradeID = -1;
        /// <summary>
        /// 該筆委託的ID (逐筆高速比對認可號碼)
        /// </summary>
        public int OrderID = -1;
        /// <summary>
        /// 循序往後+1
        /// 交易所委託號碼(目前這張委託單，關鍵號碼) -- 區別酬單非常重要的！
        /// </summary>
        public string RegID = "";
        /// <summary>
        /// 券商自編的原始委託單號
        /// 原始委託號碼(本委託單與券商申報的第一張委託單碑對映，且自成一體)
        ///   --> 是目前唯一辨識的單號(有itnernal sequence 而非使用 datetime)
        ///   --> OrigOrderNo(唯一)，後來 Order.OrderNo 改成 OrigOrderNo，OrigOrderNo 解釋成 券商原始自編(唯一)單號
        /// </summary>
        public string OrigOrderKey = "";
        /// <summary>
        /// 交易所的 guid.
        /// 可能會有相同的OrderNo(改價、改量)
        /// </summary>
        public string OrderNo = "";
        /// <summary>
        /// 改價程式專用，第一次申報的 OrigOrderNo
        /// 改價前的原始單號(所有修改價格的委時單號-非原始券商自編的委託單號)，查原始委託單號用
        /// </summary>
        public string AmendOrderKey = "";

        /// <summary>
        /// 委託進場方式
        /// </summary>
        public OrderEType O_EType = OrderEType.Auto;

        /// <summary>
        /// 委託單狀態
        /// </summary>
        public OrderState State = OrderState.None;

        /// <summary>
        /// 送單結果代碼字串
        /// </summary>
        public string StrResultCode = "";
        /// <summary>
        /// 送單結果狀態描述
        /// </summary>
        public string LastMessage = "";
        /// <summary>
        /// 刪單狀態
        /// </summary>
        public BrokerCancelState CancelState = BrokerCancelState.NoCancel;

        /// <summary>
        /// 歷次成交記錄
        /// </summary>
        public List<DealOrder> DealList = new List<DealOrder>();

        /// <summary>
        /// 商品委託替代價格
        /// </summary>
        public double MultiplePrice = 1;

        /// <summary>
        /// 傳送的代碼 key (用以辨識此筆送單所回覆的資訊)
        /// </summary>
        public Dictionary<ReplyType, string> ReplyKeys = new Dictionary<ReplyType, string>()
        {
            { ReplyType.Send,   "" },
            { ReplyType.Order,  "" },
            { ReplyType.Deal,   "" },
            { ReplyType.Cancel, "" },
        };
        /// <summary>
        /// 成交變更後的委託價格型態(用以解譯成交回報的訊息)
        /// </summary>
        public OrderPType ChgNewPtype;
        /// <summary>
        /// 成交變更後的委託價格(用以解譯成交回傳的訊息)
        /// </summary>
        public double ChgNewPri;
        /// <summary>
        /// 送單時間
        /// </summary>
        public DateTime SendingTime;

        /// <summary>
        /// 預約單記號
        /// </summary>
        public bool PreDeal;

        /// <summary>
        /// 買賣別代稱 ({B}uy 或 {S}sell)
        /// </summary>
        public string O_BSCode1
        {
            get
            {
                // Any value other than Buy or Sell maps to an empty string.
                switch (O_Side1)
                {
                    case OrderSide.Buy: return "B";
                    case OrderSide.Sell: return "S";
                    default: return "";
                }
            }
        }

        public string O_BSCode2
        {
            get
            {
                switch (O_Side2)
                {
                    case OrderSide.Buy: return "B";
                    case OrderSide.Sell: return "S";
                    default: return "";
                }
            }
        }

        /// <summary>
        /// 未成交數量
        /// </summary>
        public int RemainingQuantity;
        /// <summary>
        /// 原始委託價格
        /// </summary>
        public double OrigPrice;
        /// <summary>
        /// 成交價格
        /// </summary>
        public double MatchPrice;
        /// <summary>
        /// 委託時口數
        /// </summary>
        public int OrigQuantity;

        public InventoryKind InvKind;
        public int FDayYYYYMMDD;
        public int FTime;

        public double FilledPri;
        public int CanceledQuantity;
        public int FilledQuantity;
        public double FilledAmount;

        /// <summary>
        /// 送單鍵值
        /// </summary>
        public string SendingKey
        {
            // The four key properties read and write ReplyKeys. They rely on the four entries
            // seeded above, since the getters index the dictionary directly and throw
            // KeyNotFoundException for a missing entry.
            get { return ReplyKeys[ReplyType.Send]; }
            set { ReplyKeys[ReplyType.Send] = value; }
        }
        /// <summary>
        /// 委託鍵值
        /// </summary>
        public string AckKey
        {
            get { return ReplyKeys[ReplyType.Order]; }
            set { ReplyKeys[ReplyType.Order] = value; }
        }
        /// <summary>
        /// 成交鍵值
        /// </summary>
        public string ReplyKey
        {
            get { return ReplyKeys[ReplyType.Deal]; }
            set { ReplyKeys[ReplyType.Deal] = value; }
        }
        /// <summary>
        /// 刪單鍵值
        /// </summary>
        public string CancelKey
        {
            get { return ReplyKeys[ReplyType.Cancel]; }
            set { ReplyKeys[ReplyType.Cancel] = value; }
        }

        /// <summary>
        /// Static counter with an atomic increment, so concurrent construction never hands out the
        /// same number; uint wraps to 0 after 4294967295.
        /// </summary>
        private static UInt32 FetchBrokerOrderSeq()
        {
            return System.Threading.Interlocked.Increment(ref BrokerOrderCount);
        }

        /// <summary>
        /// 取得內部流水號
        /// </summary>
        public UInt32 BrokerOrderSeq { get { return BrokerOrderSeq_; } }

        /// <summary>
        /// 取得建立時間
        /// </summary>
        public DateTime TimeCreated { get { return TimeCreated_; } }
        private DateTime TimeCreated_;

        public Order()
        {
        }

        /// <summary>
        /// 從戶號、商品、價格、口數、價格類型來產生新的委託單
        /// <para>BS和Key會在櫃台送單的時候設定</para>
        /// </summary>
        /// <remarks>
        /// 不使用這個建構子產生委託單，會無法自動紀錄內部流水號和TimeCreated
        /// </remarks>
        /// <param name="acc"></param>
        /// <param name="symb"></param>
        /// <param name="pri"></param>
        /// <param name="qty">(+)買進 ; (-)賣出</param>
        /// <param name="ptype"></param>
        /// <param name="etype"></param>
        /// <param name="tif"></param>
        /// <param name="logtxt"></param>
        public Order(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif = TimeInForce.None,
            string logtxt = "")
        {
            AccRec = acc;
            // The new Symbol(symb) call gives the order its own Symbol instance instead of sharing
            // the caller's reference.
            Symbol = new Symbol(symb);
            O_Price = pri;
            // SetQty must run before the Side2 switch, because the switch reads the O_Side1 that
            // SetQty sets.
            SetQty(qty);
            O_PType = ptype;
            O_EType = etype;
            O_TIF = tif;

            // Example with qty -3, so O_Side1 is Sell. SameSide gives Side2 Sell. SideIsLeg1 gives
            // Side2 Buy. SideIsLeg2 gives Side2 Sell and flips Side1 to Buy. Any other Side2 value
            // leaves O_Side2 at its default.
            switch (symb.Side2)
            {
                case BrokerSymbolSide2.SameSide: O_Side2 = O_Side1; break;
                case BrokerSymbolSide2.SideIsLeg1: O_Side2 = O_Side1 == OrderSide.Buy ? OrderSide.Sell : OrderSide.Buy; break;
                case BrokerSymbolSide2.SideIsLeg2: O_Side2 = O_Side1; O_Side1 = O_Side1 == OrderSide.Buy ? OrderSide.Sell : OrderSide.Buy; break;
            }
            _log = logtxt;
        }

        /// <summary>
        /// Builds an order only from a trade date and key. It does not take a sequence number or a
        /// creation time.
        /// </summary>
        internal Order(int tdayYYYYMMDD, string orderKey)
        {
            TDayYYYYMMDD = tdayYYYYMMDD;
            OrigOrderKey = orderKey;
        }

        internal void SetQty(int qty)
        {
            // A quantity of zero falls to the else branch, giving a Sell of quantity 0.
            if (qty > 0)
            {
                O_Side1 = OrderSide.Buy;
                O_Quantity = qty;
            }
            else
            {
                O_Side1 = OrderSide.Sell;
                O_Quantity = -qty;
            }

            // Each SetQty call takes a fresh sequence number and resets TimeCreated, so calling it
            // again renumbers the order.
            BrokerOrderSeq_ = FetchBrokerOrderSeq();
            TimeCreated_ = DateTime.Now;
        }

        /// <summary>
        /// Maps a non-success result onto OrderStatus according to which request the result
        /// answers. An unknown result before Submitted marks only new-order results as UnknowNew.
        /// Other failures go through SetReject, which itself refuses once the status is past
        /// Submitted.
        /// </summary>
        private void CheckResultCode(BrokerResultType resultType)
        {
            if (ResultCode == BrokerResultCode.Success)
                return;
            else if (ResultCode == BrokerResultCode.UnknowResult)
            {
                //略過未知結果
                if (OrderStatus >= BrokerOrderStatus.Submitted)
                    return;
                // An unknown result for an amend leaves the status as it is.
                switch (resultType)
                {
                    case BrokerResultType.NewOrder:
                    case BrokerResultType.NewOrderResult:
                    case BrokerResultType.NewOrderReport:
                        OrderStatus = BrokerOrderStatus.UnknowNew;
                        break;
                    default:
                        return;
                }
            }
            else
            {
                switch (resultType)
                {
                    // A failed send rejects only an order still below Submitted, so a fill that
                    // already came in is not overwritten.
                    case BrokerResultType.NewOrder:
                        {
                            //送單時，判斷:
                            //  (1) 不要把已經成交的單改成失敗
                            if (OrderStatus < BrokerOrderStatus.Submitted)
                                SetReject();
                        }
                        break;
                    // New-order results and reports reject up to and including Submitted.
                    case BrokerResultType.NewOrderResult:
                    case BrokerResultType.NewOrderReport:
                        {
                            if (this.ResultCode == BrokerResultCode.UnknowResult)
                            {
                                if (OrderStatus < BrokerOrderStatus.Submitted)
                                    OrderStatus = BrokerOrderStatus.UnknowNew;
                            }
                            else if (OrderStatus <= BrokerOrderStatus.Submitted)
                                SetReject();
                        }
                        break;
                    case BrokerResultType.AmendResult:
                        {
                            // For amend results, every CancelState from CancelFail upward
                            // collapses to CancelFail. A fully filled order then stays as it is,
                            // and only AmendOrderError rejects.
                            if (CancelState >= BrokerCancelState.CancelFail) CancelState = BrokerCancelState.CancelFail;
                            if (OrderStatus == BrokerOrderStatus.FullFilled)
                                return;
                            else
                            {
                                if (ResultCode == BrokerResultCode.AmendOrderError)
                                    SetReject();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Success clears StrResultCode and advances the status through SetSubmitted, leaving
        /// LastMessage unchanged. Any other code stores its enum name and the trimmed message, then
        /// applies CheckResultCode.
        /// </summary>
        public void SetResult(BrokerResultCode resultCode, string lastMessage, BrokerResultType resultType)
        {
            this.ResultCode = resultCode;
            if (resultCode == BrokerResultCode.Success)
            {
                this.StrResultCode = string.Empty;
                SetSubmitted(resultType);
            }
            else
            {
                this.StrResultCode = resultCode.ToString();
                this.LastMessage = lastMessage.Trim();
                CheckResultCode(resultType);
            }
        }

        public void SetResult(string strResultCode, string lastMessage, BrokerResultType resultType)
        {
            // An empty or whitespace-only code means success.
            strResultCode = strResultCode.Trim();
            if (string.IsNullOrEmpty(strResultCode))
            {
                this.ResultCode = BrokerResultCode.Success;
                SetSubmitted(resultType);
                return;
            }
            this.LastMessage = lastMessage.Trim();
            long intResultCode;
            // A numeric code is cast straight to BrokerResultCode, even if it is not a defined
            // member; " 12 " becomes (BrokerResultCode)12. A non-numeric code becomes
            // UnknowStrResultCode. This overload does not write StrResultCode.
            if (long.TryParse(strResultCode, out intResultCode))
            {
                this.ResultCode = (BrokerResultCode)intResultCode;
                if (this.ResultCode == BrokerResultCode.Success)
                {
                    SetSubmitted(resultType);
                    return;
                }
            }
            else
                this.ResultCode = BrokerResultCode.UnknowStrResultCode;
            CheckResultCode(resultType);
        }

        /// <summary>
        /// Only raises the status: NewOrderResult lifts it to PreSubmitted and NewOrderReport to
        /// Submitted. A higher status and every other result type leave it unchanged.
        /// </summary>
        private void SetSubmitted(BrokerResultType resultType)
        {
            switch (resultType)
            {
                case BrokerResultType.NewOrderResult:
                    if(this.OrderStatus < BrokerOrderStatus.PreSubmitted)
                        this.OrderStatus = BrokerOrderStatus.PreSubmitted;
                    break;
                case BrokerResultType.NewOrderReport:
                    if (this.OrderStatus < BrokerOrderStatus.Submitted)
                        this.OrderStatus = BrokerOrderStatus.Submitted;
                    break;
                default:
                    break;
            }
        }

        private bool SetReject()
        {
            // Returns false and changes nothing once the status is past Submitted, so a filled or
            // canceled order cannot become Rejected.
            if (OrderStatus > BrokerOrderStatus.Submitted) return false;
            OrderStatus = BrokerOrderStatus.Rejected;
            return true;
        }

        /// <summary>
        /// 設定成交口數
        /// </summary>
        /// <param name="thisFilled"></param>
        /// <param name="thisAmount"></param>
        private void SetFilledQty(int thisFilled, double thisAmount)
        {
            // Reads the quantities already stored; the arguments only decide whether anything
            // happens. Example: O_Quantity 5, FilledQuantity 3, CanceledQuantity 2 gives 5 <= 5,
            // so FullFilled. With 1 canceled the status is PartFilled.
            if (thisFilled <= 0) 
                return;
            SetSubmitted(BrokerResultType.NewOrderReport);
            if(this.O_Quantity <= this.CanceledQuantity + this.FilledQuantity)
                this.OrderStatus = BrokerOrderStatus.FullFilled;
            else
                this.OrderStatus = BrokerOrderStatus.PartFilled;
        }

        public bool IsWorkingOrder
        {
            get
            {
                // Canceled, Rejected, FullFilled and TDayChanged are the ended states; every other
                // status counts as working.
                switch (this.OrderStatus)
                {
                    case BrokerOrderStatus.Canceled:
                    case BrokerOrderStatus.Rejected:
                    case BrokerOrderStatus.FullFilled:
                    case BrokerOrderStatus.TDayChanged:
                        return false;
                }
                return true;
            }
        }

        public int LeavesQty
        {
            get
            {
                // A rejected order has nothing left. Otherwise, ordered 10, canceled 3 and filled
                // 4 leave 3, and a negative result is clamped to 0.
                if (this.OrderStatus == BrokerOrderStatus.Rejected)
                    return 0;
                int qty = this.O_Quantity - this.CanceledQuantity - this.FilledQuantity;
                return (qty <= 0) ? 0 : qty;
            }
        }

        public BrokerResultType GuessCurrentResultType(string currentOrderNo)
        {
            // Once the order is Submitted, any further result is treated as an amend result.
            // Before that, an empty exchange order number means the immediate send result, and a
            // present number means the exchange report.
            if (this.OrderStatus >= BrokerOrderStatus.Submitted)
                return BrokerResultType.AmendResult;
            else if (string.IsNullOrEmpty(currentOrderNo))
                return BrokerResultType.NewOrderResult;
            else
                return BrokerResultType.NewOrderReport;
        }

        /// <summary>
        /// Merges a broker-reported order into this one. Cancel and fill totals only ever grow, and
        /// the result fields are copied over. The status is then derived again: it is rejected only
        /// if the report rejects an unsubmitted order with no fills; otherwise it is advanced and
        /// checked for cancel and fill completion.
        /// </summary>
        public virtual void AssignFromUnmappedReport(BrokerOrderUnmapped uorder)
        {
            this.OrderNo = uorder.OrderNo;

            // Only larger totals are taken, so an older report cannot undo cancels or fills. The
            // filled amount moves only together with the filled quantity.
            if (this.CanceledQuantity < uorder.CanceledQuantity)
                this.CanceledQuantity = uorder.CanceledQuantity;
            if (this.FilledQuantity < uorder.FilledQuantity)
            {
                this.FilledQuantity = uorder.FilledQuantity;
                this.FilledAmount = uorder.FilledAmount;
            }
            this.ResultCode = uorder.ResultCode;
            this.StrResultCode = uorder.StrResultCode;
            this.LastMessage = uorder.LastMessage;
            this.LastTime = uorder.LastTime;

            // The reject path returns early, so TDayYYYYMMDD, OrigOrderKey and AmendOrderKey are
            // not copied in that case.
            if (this.OrderStatus < BrokerOrderStatus.Submitted && uorder.OrderStatus == BrokerOrderStatus.Rejected
                    && uorder.FilledQuantity == 0 && uorder.FilledAmount == 0.0)
            {
                SetReject();
                return;
            }
            SetSubmitted(uorder.OrderStatus < BrokerOrderStatus.Submitted ? BrokerResultType.NewOrderResult : BrokerResultType.NewOrderReport);
            // Marks the order Canceled only when cancels plus fills cover the ordered quantity.
            if (this.CanceledQuantity > 0)
                SetCanceledQty(this.CanceledQuantity, this.FilledQuantity == 0);
            if (this.FilledQuantity > 0)
                SetFilledQty(this.FilledQuantity, this.FilledAmount);
            this.TDayYYYYMMDD = uorder.TDayYYYYMMDD;
            this.OrigOrderKey = uorder.OrigOrderKey;
            this.AmendOrderKey = uorder.AmendOrderKey;
        }

        /// <summary>
        /// 設定刪除數
        /// </summary>
        /// <param name="thisCanceled"></param>
        /// <param name="chkFullCanceled"></param>
        private void SetCanceledQty(int thisCanceled, bool chkFullCanceled)
        {
            // Example: O_Quantity 5, FilledQuantity 2, CanceledQuantity 3 with chkFullCanceled
            // true gives 5 <= 5, so the status becomes Canceled even though 2 were filled. The
            // thisCanceled argument does not affect the result.
            if (chkFullCanceled || this.FilledQuantity == 0)
            {
                if (this.O_Quantity <= this.CanceledQuantity + this.FilledQuantity)
                {
                    this.OrderStatus = BrokerOrderStatus.Canceled;
                    this.CancelState = BrokerCancelState.Canceled;
                }
            }
        }

        /// <summary>
        /// 設定刪單數
        /// </summary>
        /// <param name="totalCanceledQuantity"></param>
        /// <returns></returns>
        public void SetTotalCanceledQuantity(int totalCanceledQuantity)
        {
            // Takes a running total. Example: total 3 while 1 is stored applies 2 new cancels and
            // stores 3. A total equal to or below the stored value is ignored.
            int thisCanceled = totalCanceledQuantity - this.CanceledQuantity;
            if (thisCanceled <= 0) return;

            this.CanceledQuantity = totalCanceledQuantity;
            SetCanceledQty(thisCanceled, true);
        }

        /// <summary>
        /// Applies a match report and builds the matching DealOrder. In Single mode the arguments
        /// are this fill alone; in any other mode they are cumulative totals, and the new part is
        /// the difference from what is stored. The average filled price is then recomputed.
        /// </summary>
        public void SetOrderMatch(int matchQuantity, double matchMoney, MatchRptType matchType, out DealOrder dealOrder)
        {
            dealOrder = new DealOrder();

            int thisQuantity; // 本次成交量
            double thisMoney;
            if (matchType == MatchRptType.Single)
            {
                // Single example: stored 2 and 200, a report of 3 and 330 gives totals 5 and 530.
                this.FilledQuantity += (thisQuantity = matchQuantity);
                this.FilledAmount += (thisMoney = matchMoney);
            }
            else
            {
                // Cumulative example: stored 2 and 200, a report of 5 and 520 gives a new fill of
                // 3 and 320.
                thisQuantity = matchQuantity - this.FilledQuantity; //(易盛只提供整數的平均價格，這是造成帳務誤差的主要原因)
                // A repeated or older cumulative report returns here and leaves dealOrder with its
                // default fields.
                if (thisQuantity <= 0) return;
                thisMoney = matchMoney - this.FilledAmount;
                this.FilledQuantity = matchQuantity;
                this.FilledAmount = matchMoney;
            }

            this.SetFilledQty(thisQuantity, thisMoney);
            if (this.FilledQuantity != 0)
                this.FilledPri = this.FilledAmount / this.FilledQuantity;
            else
                this.FilledPri = 0;

            // Price of this fill alone; in the cumulative example 320 / 3, about 106.67.
            var dealPri = thisQuantity == 0 ? 0 : thisMoney / thisQuantity;

            dealOrder.DealNo = this.TradeID.ToString();
            dealOrder.OrderNo = this.OrderNo;
            dealOrder.FilledQty = this.FilledQuantity;
            dealOrder.FilledAmount = this.FilledAmount;
            dealOrder.ThisQty = thisQuantity;
            dealOrder.ThisAmount = thisMoney;
            dealOrder.Price = dealPri;
            dealOrder.Time = this.TTime;
        }

        /// <summary>
        /// Same update, with the DealOrder thrown away.
        /// </summary>
        public void SetOrderMatch(int matchQuantity, double matchMoney, MatchRptType matchType)
        {
            DealOrder dealOrder;
            SetOrderMatch(matchQuantity, matchMoney, matchType, out dealOrder);
        }

        /// <summary>
        /// A text that does not parse becomes 0 through TryParse, so a bad quantity or price gives
        /// amount 0. Example: "3" and "101.5" give 3 and 304.5.
        /// </summary>
        public static void CalcMatchAmount(string strMatchQty, string strAvgPrice, out int matchQuantity, out double matchAmount)
        {
            int.TryParse(strMatchQty, out matchQuantity);
            double avgPrice;
            double.TryParse(strAvgPrice, out avgPrice);
            matchAmount = avgPrice * matchQuantity;
        }

        public override string ToString()
        {
            // Reads AccRec.AccKey and Symbol.M_Code, so it needs both set, as the full constructor
            // does.
            string str = string.Format("ID[{0}-{1}-{2}] State[{3}] Account[{4}] Symbol[{5}] Order[{6}, {7}-{8}, {9}-{10}]",
                      RegID, OrigOrderKey, OrderNo, State, this.AccRec.AccKey, this.Symbol.M_Code,
                      O_Side1, O_Price, MatchPrice, O_Quantity, RemainingQuantity);
            foreach (var log in DealList)
                str += string.Format("\r\n        {0}", log.ToString());
            return str;
        }


        public void RecordLog(string txt)
        {
            // Adds a local timestamp to microseconds in front of each line, one line per call.
            _log += string.Format("{0:yyyy/MM/dd HH:mm:ss:ffffff} {1}\n", DateTime.Now, txt);
        }

        public string Log { get { return _log; } }
    }
    /// <summary>
    /// 券商公告的委託回報轉出的委託單 (內容最少，在雙邊撮合時可以用來處理)
    /// </summary>
    public class BrokerOrderUnmapped : Order   //BrokerReports from Broker
    {
        /// <summary>
        /// Year*10000 + Month*100 + Day packs today's local date into an eight-digit YYYYMMDD
        /// integer.
        /// </summary>
        public BrokerOrderUnmapped(string orderKey)
            : this(DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day, orderKey)
        {
        }
        public BrokerOrderUnmapped(int tdayYYYYMMDD, string orderKey)
            : base(tdayYYYYMMDD, orderKey)
        {
        }

        /// <summary>
        /// 內部保留的結果
        /// </summary>
        public new int CanceledQuantity
        {
            get { return base.CanceledQuantity; }
            // The setter goes through SetTotalCanceledQuantity, so the count only grows and the
            // Canceled status is checked. This applies only when the object is used through the
            // BrokerOrderUnmapped type; through an Order reference the plain field is written.
            set { this.SetTotalCanceledQuantity(value); }
        }

        /// <summary>
        /// Writes the cumulative fill totals directly without touching OrderStatus.
        /// AssignFromUnmappedReport later reads them and derives the status.
        /// </summary>
        public void SetMatchSummary(string strTotalMatchQty, string strAvgPrice)
        {
            int totalMatchQty;
            double totalMatchAmt;

            CalcMatchAmount(strTotalMatchQty, strAvgPrice, out totalMatchQty, out totalMatchAmt);

            this.FilledQuantity = totalMatchQty;
            this.FilledAmount = totalMatchAmt;
        }
    }
}
