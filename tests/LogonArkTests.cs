/*
 * Tests LogonArk's logon to a host over TCP. Only the first state callback registers, and
 * connecting to a loaded host:port reports 5. Closing a broker's session closes its socket. A
 * failed connect reports -1 and is tried again, and a logon with no host loaded returns -2.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using libOrderVerifyApi;
using Xunit;

namespace Tests
{
    public class LogonArkTests
    {
        static (LogonArk, ConcurrentQueue<int>) Ark()
        {
            var ark = new LogonArk();
            var states = new ConcurrentQueue<int>();
            // A second registration is refused, so only the first handler receives states.
            Assert.True(ark.FunRegistLogonState((a, p, b, s, m) => states.Enqueue(s)));
            Assert.False(ark.FunRegistLogonState((a, p, b, s, m) => { }));
            return (ark, states);
        }

        [Fact]
        public void LogsOnToALoadedHostAndCloses()
        {
            // Port 0 lets the system pick a free port, whose number is read back for the host
            // string.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var (ark, states) = Ark();
                Assert.True(ark.FunLoadDomainName("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
                Assert.Equal(0, ark.FunLoginArkServer("acc", "pwd", "B1"));
                using (var server = listener.AcceptTcpClient())
                {
                    Assert.True(Wait.Until(() => states.Contains(5)));
                    Assert.Equal(0, ark.FunCloseArkServer("B1"));
                    server.ReceiveTimeout = 5000;
                    // Read returning 0 means the peer closed the connection after
                    // FunCloseArkServer.
                    Assert.Equal(0, server.GetStream().Read(new byte[1], 0, 1));
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void FailedLogonIsReportedAndRetried()
        {
            // Starting and stopping a listener yields a port no one listens on, so the connect
            // fails.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            var (ark, states) = Ark();
            Assert.True(ark.FunLoadDomainName("127.0.0.1:" + port));
            ark.FunLoginArkServer("acc", "pwd", "B2");
            Assert.True(Wait.Until(() => states.Count == 1));
            Assert.Equal(-1, states.ToArray()[0]);
            // A second state within 15 seconds shows the logon was retried.
            Assert.True(Wait.Until(() => states.Count == 2, 15000));
        }

        [Fact]
        public void LoginWithoutHostAndVerify()
        {
            var (ark, states) = Ark();
            Assert.Equal(-2, ark.FunLoginArkServer("acc", "pwd", "B3"));
            Assert.False(ark.FunLoadDomainName(""));
            // The given state, 33, reaches the registered callback. The call with -99 and an empty
            // account is refused.
            Assert.True(ark.FunGetLogonVerify(33, "acc", "pwd", "B3", "msg"));
            Assert.Equal(new[] { 33 }, states);
            Assert.False(ark.FunGetLogonVerify(-99, "", "pwd", "B3", "msg"));
        }
    }
}
