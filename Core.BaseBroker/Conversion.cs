/*
 * Holds an immutable pair of strings: a value before and after a conversion.
 */
namespace Core.BaseBroker

{
   public struct Conversion
   {
      public Conversion(string before, string after)
      {
         Before = before;
         After = after;
      }

      public string Before { get; }
      public string After { get; }
   }
}
