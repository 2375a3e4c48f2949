
/*
 * Carries one reported inventory position of an account, with its symbol, side and amounts, and
 * ToString prints it on one line.
 */
namespace Core.BaseBroker
{
   public class RpInventory
   {
      public AccRec Account;
      public string Exchange = "";
      public MarketType Market;
      public CommodityCategory Cate;
      public Symbol Symbol;
      public BuySell BuySell;
      public double Price;
      public int Quantity;
      public double Amount;
      public string Currency;
      public InventoryKind Kind;

      public override string ToString()
      {
         // Account must be set, since its AccKey is read here.
         return $"{Account.AccKey} {Exchange} {Symbol} {Kind} {BuySell} {Quantity} {Amount} {Price} {Currency}";
      }
   }
}
