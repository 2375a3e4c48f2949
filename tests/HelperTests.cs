/*
 * Tests the EvbeLia helpers: enum parsing with and without case, DataContract JSON as text and
 * bytes, splitting host:port strings and finding a local IP, certificate lookup, validity and
 * PKCS#7 signing, and the single GlobalData instance.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Core;
using Core.BaseBroker;
using EvbeLia.EnumSupport;
using EvbeLia.JsonSupport;
using EvbeLia.NetworkSupport;
using EvbeLia.SecuritySupport;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The expected JSON lists the data members Code, then Price, with no spaces.
    /// </summary>
    [DataContract]
    public class Quote
    {
        [DataMember] public string Code;
        [DataMember] public double Price;
    }

    public class HelperTests
    {
        [Fact]
        public void EnumIsParsedFromItsName()
        {
            Assert.Equal(OrderSide.Sell, EnumHelper.Parse<OrderSide>("sell", true));
            // With the case flag false, the lowercase name doesn't match and ArgumentException is
            // thrown.
            Assert.Throws<ArgumentException>(() => EnumHelper.Parse<OrderSide>("sell", false));
        }

        [Fact]
        public void JsonRoundTripsAsTextAndBytes()
        {
            var q = new Quote { Code = "台指", Price = 18000.5 };
            var text = JsonHelper.Serialize(q, Encoding.UTF8);
            Assert.Equal("{\"Code\":\"台指\",\"Price\":18000.5}", text);
            var back = JsonHelper.Deserialize<Quote>(JsonHelper.Serialize(q));
            Assert.Equal((q.Code, q.Price), (back.Code, back.Price));
            Assert.Equal(text, Encoding.UTF8.GetString(JsonHelper.SerializeToBytes(q)));
            // A null object serializes to an empty byte array.
            Assert.Empty(JsonHelper.SerializeToBytes<Quote>(null));
        }

        [Fact]
        public void NetworkAddressesAreSplitAndLocalIpFound()
        {
            Assert.True(NetworkHelper.TryParseNetAddress("host:8080", out string host, out int port));
            Assert.Equal(("host", 8080), (host, port));
            // More than one colon, or a port that isn't a number, makes parsing fail.
            Assert.False(NetworkHelper.TryParseNetAddress("a:1:2", out _, out _));
            Assert.False(NetworkHelper.TryParseNetAddress("host:port", out _, out _));
            Assert.True(System.Net.IPAddress.TryParse(NetworkHelper.GetLocalIP(), out _));
        }

        [Fact]
        public void CertificatesAreFoundCheckedAndSign()
        {
            var cn = "CH" + Guid.NewGuid().ToString("N");
            var now = DateTimeOffset.Now;
            // Three certificates share one CN. Two are valid now with different start dates, and
            // one has expired.
            var older = StoreCert.Add($"CN={cn}", now.AddDays(-10), now.AddDays(10));
            var newer = StoreCert.Add($"CN={cn}", now.AddDays(-1), now.AddDays(10));
            var expired = StoreCert.Add($"CN={cn}", now.AddDays(-20), now.AddDays(-5));
            try
            {
                Assert.Equal(3, CertificateHelper.LoadCertificates(cn).Count);
                var valid = CertificateHelper.LoadValidCertificates(DateTime.Now, cn);
                // The expired one is left out, and the one issued a day ago comes before the one
                // issued ten days ago.
                Assert.Equal(new[] { newer.Thumbprint, older.Thumbprint }, valid.Select(c => c.Thumbprint));
                Assert.False(CertificateHelper.CheckValidCertificate(DateTime.Now, expired));
                // Not detached, so the check reads the text from the signature itself.
                StoreCert.Check(CertificateHelper.PKCS7_Sign(valid[0], "plain"), "plain", false);
            }
            finally
            {
                StoreCert.Remove(older, newer, expired);
            }
        }

        [Fact]
        public void GlobalDataIsOneObject()
        {
            Assert.Same(GlobalData.GetInstance(), GlobalData.GetInstance());
        }
    }
}
