/*
 * Record of one fill: the order and deal numbers, the time and price of the fill, the quantity and
 * amount of this fill, and the order's cumulative filled quantity and amount after it.
 * Order.SetOrderMatch fills one in per match. Clone copies every field into a new instance.
 */
namespace Core.BaseBroker
{
    /// <summary>
    /// 成交回報
    /// </summary>
    public class DealOrder
    {
        /// <summary>
        /// 委託號碼
        /// </summary>
        public string OrderNo = "";
        /// <summary>
        /// 成交編號
        /// </summary>
        public string DealNo = "";
        /// <summary>
        /// 成交時間
        /// </summary>
        public int Time;
        /// <summary>
        /// 成交價格
        /// </summary>
        public double Price;

        public double FilledAmount;
        public int FilledQty;
        public double ThisAmount;
        public int ThisQty;

        public DealOrder Clone()
        {
            return new DealOrder()
            {
                OrderNo = this.OrderNo,
                DealNo = this.DealNo,
                Time = this.Time,
                Price = this.Price,
                FilledAmount = this.FilledAmount,
                FilledQty = this.FilledQty,
                ThisAmount = this.ThisAmount,
                ThisQty = this.ThisQty
            };
        }

        public override string ToString()
        {
            return string.Format("DealNo={0}, Time={1}, Price={2}, FilledQty={3}", DealNo, Time, Price, FilledQty);
        }
    }
}
