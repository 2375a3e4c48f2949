/*
 * Tests account records and order signing. Account strings are parsed, cached and written back. A
 * Signer, or a signature creater loaded into an account, signs text with a certificate the test
 * adds to the current user's My store. StoreCert makes and removes those self-signed certificates.
 * It also checks a base64 CMS signature by decoding it, verifying it and comparing its Unicode
 * content with the expected text. Every certificate test removes what it added in a finally block.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Core.BaseBroker;
using Xunit;

namespace Tests
{
    /// <summary>A signature creator of the caller's own, as AccRec loads one.</summary>
    public class TestSgnCreater : DefaultDigSgnCreater
    {
        Signer _signer;
        public override Signer Signer => _signer;

        /// <summary>
        /// Builds the Signer from the parsed subject name and user id. Success means a certificate
        /// was found, and msg takes LastErr either way.
        /// </summary>
        public override bool CreateSigner(string subjectName, string userid, AccRec accRec, out string msg)
        {
            _signer = new Signer(ParseSubjectValue(subjectName, userid));
            msg = _signer.LastErr;
            return _signer.Certificate != null;
        }
    }

    public static class StoreCert
    {
        public static X509Certificate2 Add(string subject, DateTimeOffset from, DateTimeOffset to)
        {
            using (var rsa = RSA.Create(2048))
            {
                // Uses a 2048-bit RSA key with SHA-256 and PKCS#1 padding, self-signed for the
                // caller's window, so callers can make both valid and expired certificates.
                var cert = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(from, to);
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    // ReadWrite is needed because the store is changed.
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(cert);
                }
                return cert;
            }
        }

        public static void Remove(params X509Certificate2[] certs)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                foreach (var c in certs) store.Remove(c);
            }
        }

        public static void Check(string signature, string text, bool detached)
        {
            // A detached signature doesn't carry its content, so the expected text is supplied as
            // Unicode bytes with the detached flag. Otherwise the content comes from the decoded
            // message.
            var cms = detached ? new SignedCms(new ContentInfo(Encoding.Unicode.GetBytes(text)), true) : new SignedCms();
            cms.Decode(Convert.FromBase64String(signature));
            // True verifies the signature alone, without building a chain, which self-signed
            // certificates wouldn't pass.
            cms.CheckSignature(true);
            Assert.Equal(text, Encoding.Unicode.GetString(cms.ContentInfo.Content));
        }
    }

    public class AccountSignTests
    {
        [Fact]
        public void AccountsAreFetchedFoundAndPersistedAsText()
        {
            // The persisted form is a market code, the key parts and a name joined by dashes. Code
            // 4 maps to FrStk, and ToString shows a different prefix in the code's place.
            var acc = AccRec.FetchAccRec("4-123122-01-0-測試帳戶");
            Assert.Equal("123122-01-0", acc.AccKey);
            Assert.Equal(AccMarket.FrStk, acc.AccMarket);
            Assert.Equal("4-123122-01-0-測試帳戶", acc.PersistentString);
            Assert.Equal("複-123122-01-0-測試帳戶", acc.ToString());
            // Lookups by the three key parts or by the key alone give back the same cached
            // instance.
            Assert.Same(acc, AccRec.FindAccRec("123122", "01", "0"));
            Assert.Same(acc, AccRec.FetchAccRec("123122-01-0"));
            Assert.Null(AccRec.FindAccRec("no-such-key"));

            var recs = new AccRecs();
            // Records are separated by semicolons, and the trailing one is dropped when written
            // back. Adding an account already listed returns false.
            recs.PersistentString = "4-123122-01-0-測試帳戶;2-F9-77-1-Fut;";
            Assert.Equal(2, recs.Count);
            Assert.Same(acc, recs.GetAccRec("123122-01-0"));
            Assert.Equal("4-123122-01-0-測試帳戶;2-F9-77-1-Fut", recs.PersistentString);
            Assert.False(recs.Add(acc));
            Assert.Same(recs[1], recs.Fetch("F9-77-1"));
        }

        [Fact]
        public void SignerSignsWithAStoreCertificateThroughTheAccountsCreater()
        {
            // A random id keeps the subject apart from certificates left by earlier runs.
            var id = "A" + new Random().Next(100000000, 999999999);
            var cert = StoreCert.Add($"CN={id}, O=TestBroker", DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            try
            {
                // The id and broker name match the CN and O of the certificate just added.
                StoreCert.Check(new Signer(id, "TestBroker").SignAndEncrypt("order text"), "order text", true);

                var acc = AccRec.FetchAccRec("2-SG-1-0-Signer");
                // Loads the creater by assembly path and full type name, then makes its signer for
                // this broker and id.
                Assert.True(acc.LoadDigSgnCreater(typeof(TestSgnCreater).Assembly.Location, typeof(TestSgnCreater).FullName, "TestBroker", id));
                Assert.True(acc.HasCertificate);
                StoreCert.Check(new TestBroker().SignNewOrder(acc.DigSgnCreater, "new order"), "new order", true);

                // After preloading 2, Sign ignores its argument and returns signatures whose
                // contents are "1", then "2".
                acc.DigSgnCreater.PreloadDigSgn(2);
                StoreCert.Check(acc.DigSgnCreater.Sign("ignored"), "1", true);
                StoreCert.Check(acc.DigSgnCreater.Sign("ignored"), "2", true);
            }
            finally
            {
                StoreCert.Remove(cert);
            }
        }

        [Fact]
        public void SignerWithoutAMatchingCertificateGivesEmptyAndSaysWhy()
        {
            // No certificate has this subject, so signing gives an empty string and LastErr says
            // why.
            var signer = new Signer("Z000000001", "NoSuchBroker");
            Assert.Equal("", signer.SignAndEncrypt("text"));
            Assert.Equal("找不到有效憑證", signer.LastErr);

            var acc = AccRec.FetchAccRec("2-SG-2-0-NoCert");
            // Both load paths fail, one finding no certificate and one naming no real assembly,
            // and DigSgnCreater stays null.
            Assert.False(acc.LoadDigSgnCreater(new TestSgnCreater(), "NoSuchBroker", "Z000000001"));
            Assert.False(acc.LoadDigSgnCreater("NoSuchAssembly", "X", "s", "u"));
            Assert.Null(acc.DigSgnCreater);
        }
    }
}
