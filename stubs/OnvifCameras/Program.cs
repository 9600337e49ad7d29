// Stand-in for ONVIF cameras (devices) on the network: listens for WS-Discovery (April 2005)
// Probes on WSD_PROBE_ENDPOINT (host:port, by default 127.0.0.1:3702) and answers each Probe
// for NetworkVideoTransmitter with a ProbeMatches for each camera on the command line:
//   OnvifCameras.exe name xaddr [name xaddr ...]
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace OnvifCameras {

    class Program {
        const string Addressing = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        const string Discovery = "http://schemas.xmlsoap.org/ws/2005/04/discovery";

        static void Main(string[] args) {
            string[] hostPort = (Environment.GetEnvironmentVariable("WSD_PROBE_ENDPOINT") ?? "127.0.0.1:3702").Split(':');
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(hostPort[0]), int.Parse(hostPort[1])));
            string[] addresses = new string[args.Length / 2];
            for (int i = 0; i < addresses.Length; i++)
                addresses[i] = "urn:uuid:" + Guid.NewGuid();
            Console.WriteLine("Listening on " + udp.Client.LocalEndPoint);

            while (true) {
                IPEndPoint sender = null;
                XmlDocument probe = new XmlDocument();
                probe.LoadXml(Encoding.UTF8.GetString(udp.Receive(ref sender)));
                XmlNamespaceManager ns = new XmlNamespaceManager(probe.NameTable);
                ns.AddNamespace("a", Addressing);
                ns.AddNamespace("d", Discovery);
                XmlNode types = probe.SelectSingleNode("//d:Probe/d:Types", ns);
                if (types == null || !types.InnerText.Contains("NetworkVideoTransmitter"))
                    continue;
                Console.WriteLine("Probe from " + sender);
                for (int i = 0; i < addresses.Length; i++) {
                    string match = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"" + Addressing + "\" xmlns:d=\"" + Discovery + "\" xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">"
                        + "<s:Header><a:Action>" + Discovery + "/ProbeMatches</a:Action><a:MessageID>urn:uuid:" + Guid.NewGuid() + "</a:MessageID>"
                        + "<a:RelatesTo>" + probe.SelectSingleNode("//a:MessageID", ns).InnerText + "</a:RelatesTo><a:To>" + Addressing + "/role/anonymous</a:To></s:Header>"
                        + "<s:Body><d:ProbeMatches><d:ProbeMatch><a:EndpointReference><a:Address>" + addresses[i] + "</a:Address></a:EndpointReference>"
                        + "<d:Types>dn:NetworkVideoTransmitter</d:Types><d:Scopes>onvif://www.onvif.org/type/video_encoder onvif://www.onvif.org/name/" + args[2 * i] + "</d:Scopes>"
                        + "<d:XAddrs>" + args[2 * i + 1] + "</d:XAddrs><d:MetadataVersion>1</d:MetadataVersion></d:ProbeMatch></d:ProbeMatches></s:Body></s:Envelope>";
                    byte[] datagram = Encoding.UTF8.GetBytes(match);
                    udp.Send(datagram, datagram.Length, sender);
                }
            }
        }
    }
}
