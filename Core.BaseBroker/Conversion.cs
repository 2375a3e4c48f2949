namespace Core.BaseBroker

{
   /// <summary>
   /// Immutable pair of strings, set only through the constructor.
   /// </summary>
   public struct Conversion
   {
      public Conversion(string bef, string aft)
      {
         Before = bef;
         After = aft;
      }

      public string Before { get; }
      public string After { get; }
   }
}
