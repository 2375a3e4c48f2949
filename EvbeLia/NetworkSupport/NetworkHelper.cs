/*
 * Finds a local address of a chosen family by a DNS lookup of the local host, and splits
 * "host:port" text into its parts.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace EvbeLia.NetworkSupport
{
    public static class NetworkHelper
    {
        public static string GetLocalIP(AddressFamily addressFamily = AddressFamily.InterNetwork)
        {
            var addrList = Dns.GetHostEntry(string.Empty).AddressList;
            var addr = addrList.FirstOrDefault(a => a.AddressFamily == addressFamily);
            return addr?.ToString();
        }

        public static bool TryParseNetAddress(string address, out string host, out int port)
        {
            host = "";
            port = 0;
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }
            // Exactly one colon is required, so text with more colons returns false; "db:5432"
            // gives host "db" and port 5432.
            var pars = address.Split(':');
            if (pars.Length != 2)
            {
                return false;
            }
            host = pars[0];
            return int.TryParse(pars[1], out port);
        }
    }
}
