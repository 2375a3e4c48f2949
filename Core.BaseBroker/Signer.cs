/*
 * Picks a currently valid certificate whose subject matches one of several names, and uses it to
 * sign text as a CMS message. LoadCert, called from the constructor or later, sets the CmsSigner.
 * SignAndEncrypt then turns the text into bytes, signs them, Base64-encodes the result and checks
 * it by decoding it again. Loading and signing failures are not thrown to the caller: they leave a
 * message in LastErr, and LoadCert returns false or SignAndEncrypt returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using EvbeLia.SecuritySupport;

namespace Core.BaseBroker
{
   /// <summary>
   /// 定義如何從憑證管理系統中取出憑證，並完成簽章工作
   /// </summary>
   public class Signer
   {
      CmsSigner Signer_;

      string LastErr_;
      bool IsDetachContent_ = true;

      System.Text.Encoding ClearTextEncoding_ = System.Text.Encoding.Unicode;

      public Signer(params string[] subjectNames)
      {
         // With no names, nothing is loaded, and SignAndEncrypt returns empty strings until
         // LoadCert succeeds.
         if (subjectNames.Length != 0) { LoadCert(subjectNames); }
      }
      /// <summary>
      /// 多subject預留ID欄位.但我們只需要user.
      /// </summary>
      /// <param name="subjectNames"></param>
      /// <returns></returns>
      public virtual bool LoadCert(params string[] subjectNames)
      {
         var names = new List<string>(subjectNames);
         // The first name is the id and the rest are subjects; fewer than two names return false
         // without setting LastErr.
         if (names.Count > 1)
         {
            return LoadCert(names[0], names.Skip(1).ToArray());
         }
         return false;
      }

      /// <summary>
      /// 組態設定時已決定使用中的 MemberID
      /// </summary>
      /// <param name="id"></param>
      /// <param name="subjectNames"></param>
      /// <returns></returns>
      public virtual bool LoadCert(string id, params string[] subjectNames)
      {
         try
         {
            IList<X509Certificate2> certs = CertificateHelper.LoadCertificates(new string[] { id });
            var certTarget = Enumerable.Empty<X509Certificate2>();
            // Subjects are tried in order, and the first one found inside any certificate's
            // Subject wins. Example: for "Bob" then "Ann", if a certificate mentions Bob, Ann is
            // never checked.
            foreach (var subject in subjectNames)
            {
               certTarget = from c in certs
                            where c.Subject.Contains($"{subject.Trim()}")
                            select c;

               if (certTarget.Any())
               {
                  break;
               }
            }
            if (certTarget.Any())
            {
               var dtNow = DateTime.Now;
               // Among the matches, only certificates valid right now count, and the one with the
               // latest NotBefore is used, so a renewed certificate beats an older one that is
               // still valid.
               var cert = (from c in certTarget
                           where c.NotBefore <= dtNow && dtNow <= c.NotAfter
                           orderby c.NotBefore descending
                           select c).FirstOrDefault();
               if (cert != null)
               {
                  Signer_ = new CmsSigner(cert);
                  // Only the signing certificate goes into the signature, and the signer is
                  // identified by issuer and serial number.
                  Signer_.IncludeOption = X509IncludeOption.EndCertOnly;
                  Signer_.SignerIdentifierType = SubjectIdentifierType.IssuerAndSerialNumber;
                  return true;
               }
               else
               {
                  // Reached when certificates match but none is valid now, including ones that are
                  // not yet valid.
                  LastErr_ = "憑證已過期";
               }
            }
            else
            {
               LastErr_ = "找不到有效憑證";
            }
         }
         catch (Exception ex)
         {
            LastErr_ = ex.Message;
         }
         return false;
      }


      /// <summary>
      /// 最後的錯誤訊息
      /// </summary>
      public string LastErr => LastErr_;


      /// <summary>
      /// 簽章或避免資料被輕易修改
      /// </summary>
      public bool IsDetachContent { get => IsDetachContent_; set => IsDetachContent_ = value; }

      /// <summary>
      /// 簽章中包含的憑證範圍
      /// </summary>
      public X509IncludeOption IncludeOption { get => Signer_.IncludeOption; set => Signer_.IncludeOption = value; }

      public System.Text.Encoding ClearTextEncoding { get => ClearTextEncoding_; set => ClearTextEncoding_ = value; }
      /// <summary>
      /// 將文字轉換成位元流,再使用憑證完成簽章並以Base64輸出
      /// </summary>
      /// <param name="clearText"></param>
      /// <returns></returns>
      public string SignAndEncrypt(string clearText)
      {
         // With no certificate loaded, the result is an empty string and LastErr is left
         // unchanged.
         if (Signer_ == null) { return string.Empty; }
         string result = null;
         try
         {
            // The bytes come from ClearTextEncoding, UTF-16 by default, so a verifier must use the
            // same encoding to rebuild the signed bytes.
            var messageBytes = ClearTextEncoding_.GetBytes(clearText);
            var encoded = Sign(messageBytes);
            result = Base64Encode(encoded);

            // A failed round-trip check throws, so a signature that does not verify is returned as
            // an empty string, with its message in LastErr.
            TestVerify(result, messageBytes);


         }
         catch (Exception ex)
         {
            LastErr_ = ex.Message;
            return string.Empty;
         }
         return result;
      }

      /// <summary>
      /// 有時會需要取得憑證內容以便確認用
      /// </summary>
      public X509Certificate2 Certificate => Signer_?.Certificate;

      protected virtual byte[] Sign(byte[] messageBytes)
      {
         var content = new ContentInfo(messageBytes);
         // With IsDetachContent true, as by default, the encoded message leaves the text out, and
         // a verifier needs the original bytes.
         var signedCms = new SignedCms(content, IsDetachContent_);

         signedCms.ComputeSignature(Signer_);

         return signedCms.Encode();
      }
      //驗證簽章
      private void TestVerify(string signedBase64, byte[] messageBytes)
      {
         // Decoded with the signed text and the same detached setting that Sign used.
         var newSignedCms = new SignedCms(new ContentInfo(messageBytes), IsDetachContent_);
         var decoded = Convert.FromBase64String(signedBase64);
         newSignedCms.Decode(decoded);
         // Passing true checks the signature only, not the certificate chain.
         newSignedCms.CheckSignature(true);
      }

      private string Base64Encode(byte[] encoded)
      {
         return Convert.ToBase64String(encoded);
      }

   }
}
