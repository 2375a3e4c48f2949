/*
 * Carries one reported order of an account, from its placement details through its cancelled and
 * dealt quantities and trade date.
 */
using System;
using Core.BaseBroker;

namespace Core.BaseBroker
{
   public class RpOrder
   {
      public AccRec Account;
      public string Symbol = "";
      public DateTime OrderTime;
      public string OrderNumber = "";
      public ulong OseqNumber;
      public BuySell BuySell;
      public double OrderPrice;
      public int OrderQty;
      public int CancelQty;
      public DateTime TradDate;//成交日
      public double DealPrice;
      public int DealQty;
   }
}
