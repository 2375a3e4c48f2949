/*
 * Maps symbol ids between two naming schemes, FenviviaID and BrokerID, using a table loaded from
 * an XML file. The base constructor loads the document and passes it to
 * InitializeOrderSymbolConverter, which in DefaultSymbolConverter fills one dictionary per
 * direction. The two lookup methods then return the mapped id, or the input unchanged when it is
 * not in the table.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Core.BaseBroker
{
   class SymbolConvertInfo
   {
      public string FenviviaID { get; set; } = "";
      public string BrokerID { get; set; } = "";
   }

   /// <summary>
   /// 定義商品轉換基本型態
   /// </summary>
   public abstract class ASymbolConverter
   {
      protected abstract void InitializeOrderSymbolConverter(XmlDocument data);

      #region 商品id轉換抽象方法
      public abstract string GetConvertedSymbolID_KWToBK(string original);

      public abstract string GetConvertedSymbolID_BKToKW(string original);
      #endregion

      public ASymbolConverter() { }

      public ASymbolConverter(string xmlPath)
      {
         try
         {
            var xDoc = new XmlDocument();
            // With no resolver, external entities and DTDs that the file references are not
            // fetched.
            xDoc.XmlResolver = null;
            xDoc.Load(xmlPath);
            InitializeOrderSymbolConverter(xDoc);
         }
         catch (Exception ex)
         {
            // Any load or parse failure, duplicates included, comes out as a plain Exception that
            // carries only the inner message.
            throw new Exception($"讀取商品轉換表失敗:原因={ex.Message}");
         }
      }
   }

   /// <summary>
   /// 基本商品id轉換類別
   /// </summary>
   public class DefaultSymbolConverter : ASymbolConverter
   {
      /// <summary>
      /// Derived field initializers run before the base constructor, so these dictionaries exist
      /// when the base constructor calls InitializeOrderSymbolConverter.
      /// </summary>
      Dictionary<string, SymbolConvertInfo> KWToBKDictionary { get; set; } = new Dictionary<string, SymbolConvertInfo>();
      Dictionary<string, SymbolConvertInfo> BKToKWDictionary { get; set; } = new Dictionary<string, SymbolConvertInfo>();

      public DefaultSymbolConverter() { }

      public DefaultSymbolConverter(string xmlPath) : base(xmlPath) { }

      protected override void InitializeOrderSymbolConverter(XmlDocument data)
      {
         // Each child element of the root is one entry, comments are skipped; a missing FenviviaID
         // or BrokerID stays empty.
         foreach (XmlNode node in data.DocumentElement.ChildNodes)
         {
            if (node.NodeType != XmlNodeType.Element) continue;
            var item = new SymbolConvertInfo();
            foreach (XmlNode child in node.ChildNodes)
            {
               switch (child.Name)
               {
                  case "FenviviaID":
                     // An element with no text has no FirstChild, so reading it throws and the
                     // load fails.
                     item.FenviviaID = child.FirstChild.Value;
                     break;
                  case "BrokerID":
                     item.BrokerID = child.FirstChild.Value;
                     break;
               }
            }
            // A repeated FenviviaID or BrokerID makes Add throw; this includes two entries that
            // both lack the same field and so share the empty key.
            KWToBKDictionary.Add(item.FenviviaID, item);
            BKToKWDictionary.Add(item.BrokerID, item);
         }
      }

      public override string GetConvertedSymbolID_KWToBK(string original)
      {
         if (KWToBKDictionary.TryGetValue(original, out SymbolConvertInfo data))
         {
            return data.BrokerID;
         }
         // Example: an id missing from the table, such as "XYZ", comes back as "XYZ"; a null id
         // makes TryGetValue throw.
         return original;
      }

      public override string GetConvertedSymbolID_BKToKW(string original)
      {
         if (BKToKWDictionary.TryGetValue(original, out SymbolConvertInfo data))
         {
            return data.FenviviaID;
         }
         return original;
      }
   }
}
