// Stand-in for MeaMod.DNS (MeaMod.DNS.Multicast): hands on to Makaretu.Dns.Multicast, answering
// mDNS over IPv4 on the loopback interface only, so that no packet leaves this machine.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace MeaMod.DNS.Multicast
{
    public class ServiceProfile : Makaretu.Dns.ServiceProfile
    {
        public ServiceProfile(string instanceName, string serviceName, ushort port, IEnumerable<IPAddress> addresses = null)
            : base(instanceName, serviceName, port, addresses) { }
    }

    public class ServiceDiscovery : Makaretu.Dns.ServiceDiscovery
    {
        public ServiceDiscovery() : base(Loopback()) { }

        /// <summary>A started mDNS service that only uses the loopback interface, over IPv4.</summary>
        public static Makaretu.Dns.MulticastService Loopback()
        {
            var mdns = new Makaretu.Dns.MulticastService(_ => NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback)) { UseIpv6 = false };
            mdns.Start();
            return mdns;
        }
    }
}
