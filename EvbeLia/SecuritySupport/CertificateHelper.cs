/*
 * Finds certificates in the current user's personal store, filters them by subject name and
 * validity date, and makes PKCS#7 signatures. LoadValidCertificates narrows LoadCertificates with
 * CheckValidCertificate and orders the rest newest first by NotBefore; the public PKCS7_Sign
 * encodes the text, signs the bytes with the private overload and returns Base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace EvbeLia.SecuritySupport
{
    /// <summary>
    /// 证书辅助类
    /// </summary>
    public static class CertificateHelper
    {
        /// <summary>
        /// 载入证书文件
        /// </summary>
        /// <param name="options">选项参数</param>
        /// <returns></returns>
        public static IList<X509Certificate2> LoadCertificates(params string[] options)
        {
            options = options ?? new string[] { };
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                var certs = store.Certificates;
                // Each option narrows the previous result, so every given subject-name fragment
                // must match; with no options all certificates in the store come back, and false
                // keeps certificates that fail chain validation.
                foreach (var opt in options)
                {
                    certs = certs.Find(X509FindType.FindBySubjectName, opt.Trim(), false);
                }
                return certs.Cast<X509Certificate2>().ToList();
            }
            finally
            {
                // The store is closed even when a search throws; the returned list still holds its
                // certificates.
                store?.Close();
            }
        }

        /// <summary>
        /// 载入有效的证书文件
        /// </summary>
        /// <param name="validDate">验证有效性的日期</param>
        /// <param name="options">选项参数</param>
        /// <returns></returns>
        public static IList<X509Certificate2> LoadValidCertificates(DateTime validDate, params string[] options)
            => LoadCertificates(options)
                .Where(c => CheckValidCertificate(validDate, c))
                .OrderByDescending(c => c.NotBefore)
                .ToList();

        /// <summary>
        /// PKCS7 签名
        /// </summary>
        /// <param name="cert">证书</param>
        /// <param name="plaintext">明文</param>
        /// <param name="encoding">明文字符串编码(默认=Unicode)</param>
        /// <returns>Base64编码的签名数据</returns>
        public static string PKCS7_Sign(X509Certificate2 cert, string plaintext, Encoding encoding = null)
        {
            encoding = encoding ?? Encoding.Unicode;
            var plainBytes = encoding.GetBytes(plaintext);
            var signedBytes = PKCS7_Sign(cert, plainBytes);
            return Convert.ToBase64String(signedBytes);
        }
        private static byte[] PKCS7_Sign(X509Certificate2 cert, byte[] plain)
        {
            // False makes the signature attached, so the encoded message carries the plaintext
            // inside it.
            var signedCms = new SignedCms(new ContentInfo(plain), false);
            // The signer is identified by issuer and serial number, only the signing certificate
            // and not its chain is embedded, and the certificate must have a private key for
            // ComputeSignature to work.
            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, cert) { IncludeOption = X509IncludeOption.EndCertOnly };
            signedCms.ComputeSignature(signer);
            return signedCms.Encode();
        }

        /// <summary>
        /// 证书有效性检查
        /// </summary>
        /// <param name="cert">证书</param>
        /// <returns>检测结果</returns>
        public static bool CheckValidCertificate(DateTime time, X509Certificate2 cert)
            => cert.NotBefore <= time && time <= cert.NotAfter;
    }
}
