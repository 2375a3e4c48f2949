// Stand-in for the vendor's logon server API libKMDCApi, which can't be had here: it opens a
// plain TCP connection to the given host and reports the outcome through EvOnConnect. It checks
// no key and speaks no logon protocol.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace libKMDCApi
{
    public class KMDCApi
    {
        public delegate void OnConnect(int iState, string sMsg, string sAccount, string sPass, string sBrokerNo);

        public event OnConnect EvOnConnect;

        private readonly Dictionary<string, TcpClient> _clients = new Dictionary<string, TcpClient>();

        public KMDCApi(string key)
        {
        }

        /// <summary>Starts connecting; the outcome arrives later through EvOnConnect (5 = connected, -1 = failed).</summary>
        public int FunOpenStart(byte[] ip, byte[] port, byte[] account, byte[] password, byte[] brokerNo)
        {
            string sAccount = Encoding.ASCII.GetString(account);
            string sPass = Encoding.ASCII.GetString(password);
            string sBrokerNo = Encoding.ASCII.GetString(brokerNo);
            var client = new TcpClient();
            Task.Run(() =>
            {
                try
                {
                    client.Connect(Encoding.ASCII.GetString(ip), int.Parse(Encoding.ASCII.GetString(port)));
                    lock (_clients)
                    {
                        if (_clients.TryGetValue(sBrokerNo, out TcpClient old)) old.Close();
                        _clients[sBrokerNo] = client;
                    }
                    EvOnConnect?.Invoke(5, "connected", sAccount, sPass, sBrokerNo);
                }
                catch (Exception ex)
                {
                    client.Close();
                    EvOnConnect?.Invoke(-1, ex.Message, sAccount, sPass, sBrokerNo);
                }
            });
            return 0;
        }

        public int FunCloseEnd(byte[] brokerNo)
        {
            lock (_clients)
            {
                string sBrokerNo = Encoding.ASCII.GetString(brokerNo);
                if (_clients.TryGetValue(sBrokerNo, out TcpClient client))
                {
                    client.Close();
                    _clients.Remove(sBrokerNo);
                }
            }
            return 0;
        }
    }
}
