/*
 * Builds order signatures on top of a Signer that a subclass supplies and knows how to create.
 * Sign either returns a presigned value from a cycling cache that PreloadDigSgn fills, or signs
 * the given text. ParseSubjectValue turns a subject setting into an id followed by subject names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.BaseBroker
{
   /// <summary>
   /// 定義電子簽章建置的基本實作
   /// </summary>
   public abstract class DefaultDigSgnCreater : IOrderDigSgnCreater
   {
      public abstract Signer Signer { get; }

      public abstract bool CreateSigner(string subjectName, string userid, AccRec accRec, out string msg);
      public virtual string Sign(string original)
      {
         // A non-empty cached signature is returned in place of signing original, so once the
         // cache is loaded the text itself is not signed.
         var pre = GetPreDigsgn();
         if (!string.IsNullOrEmpty(pre))
         {
            return pre;
         }
         return Signer.SignAndEncrypt(original);
      }
      public virtual string LastErr => Signer.LastErr;
      public virtual string SignerSubject => Signer?.Certificate.Subject ?? string.Empty;
      public virtual string SignerSerialNumber => Signer?.Certificate.SerialNumber ?? string.Empty;

      /// <summary>
      /// Presigned values; stays null until PreloadDigSgn runs with a positive count, and while
      /// null Sign signs the real text.
      /// </summary>
      List<string> PreDigsgn_;

      int PreDigsgnIdx_;

      public string GetPreDigsgn()
      {
         if (PreDigsgn_ == null)
         {
            return null;
         }
         // The index is -1 after loading, so with three entries successive calls return entries 0,
         // 1, 2, 0 and so on.
         return PreDigsgn_[PreDigsgnIdx_ = (PreDigsgnIdx_ + 1) % PreDigsgn_.Count];
      }

      public virtual void PreloadDigSgn(int count)
      {
         if (count <= 0) { return; }

         PreDigsgn_ = new List<string>(count);
         for (int i = 0; i < count; i++)
         {
            // Entries sign the texts "1" up to count; an entry left empty by a failed signing
            // makes Sign fall back to signing the real text.
            PreDigsgn_.Add(Signer.SignAndEncrypt((i + 1).ToString()));
         }
         PreDigsgnIdx_ = -1;
      }

      /// <summary>
      /// s1/s2|s3|s4|s5|...
      /// </summary>
      /// <param name="subjectName"></param>
      /// <returns></returns>
      protected string[] ParseSubjectValue(string subjectName, string userid)
      {
         var results = new HashSet<string>();
         if (!string.IsNullOrEmpty(subjectName))
         {
            var id = string.Empty;
            // Example: "A1/Bob|Ann" gives A1, Bob, Ann; "Bob|Ann" with userid "u9" gives u9, Bob,
            // Ann. With no slash, idx is -1 and the whole string is split. Duplicates collapse in
            // the set, and an empty subjectName gives an empty array.
            var idx = subjectName.IndexOf('/');
            if (idx > 0) { id = subjectName.Substring(0, idx); }//有指定 ID/ 名稱
            else if (!string.IsNullOrEmpty(userid)) { id = userid; }//沒有指定 ID/ 名稱 & 有指定帳號
            if (string.IsNullOrEmpty(id)) { return new string[0]; }
            results.Add(id);
            subjectName = subjectName.Substring(idx + 1);
            foreach (var item in subjectName.Split('|'))
            {
               results.Add(item);
            }
         }
         return results.ToArray();
      }
   }
}
