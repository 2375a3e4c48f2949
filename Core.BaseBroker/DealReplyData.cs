/*
 * Describes one broker fill as a value whose properties only its own factories can set: time,
 * quantity, price and amount, with the average price derived from amount over quantity. One
 * factory takes a single fill directly. The other derives the quantity from the gap between the
 * broker's accumulated filled quantity and the recorder's.
 */
using System;

namespace Core.BaseBroker
{
    public struct DealReplyData
    {
        public string Time { get; private set; }    //自自動填值

        public double ThisAmount { get; private set; }  //自動填值   
        public int ThisQty { get; private set; }
        public double ThisDealPrice { get; private set; }
        /// <summary>
        /// Returns 0 for zero quantity instead of dividing by zero; otherwise, since both factories
        /// set amount to price times quantity, it equals ThisDealPrice.
        /// </summary>
        public double ThisAvgPrice { get { return 
            ThisQty == 0 ? 0 : ThisAmount / ThisQty;
        } }

        public override string ToString()
        {
            return String.Format("Time={0}, Price={1}, ThisQty={2}"
                , Time, ThisDealPrice, ThisQty);
        }

        /// <summary>
        /// 資料 = 成交: thisDealPrice:單次成交的成交價; thisQty: 單次成交口數
        /// </summary>
        public static DealReplyData BuildDealbySingle(string dealTime, double thisDealPrice, int thisQty)
        { 
            return new DealReplyData() 
            { 
                Time = dealTime, 
                ThisDealPrice = thisDealPrice, 
                ThisAmount = thisQty * thisDealPrice, 
                ThisQty = thisQty
            };
        }

        /// <summary>
        /// 資料 = 回補: thisDealPrice:新舊均價差所對應的反推之價格; 
        /// newFilledQty: 券商為accum FilledQty; 
        /// orderFilledQty:recorder 中之accum filledQty
        /// </summary>
        public static DealReplyData BuildDealbySummary(string dealTime, double thisDealPrice, int newFilledQty, int orderFilledQty)
        {
            // Example: broker accumulated 5, recorder holds 3, so this reply covers 2 lots. A
            // recorder ahead of the broker yields a negative quantity, kept unchanged.
            var thisQty = newFilledQty - orderFilledQty;
            return new DealReplyData()
                   {
                       Time = dealTime, 
                       ThisDealPrice = thisDealPrice, 
                       ThisAmount = thisDealPrice * thisQty, 
                       ThisQty = thisQty
                   };
        }   

    }

   


}
