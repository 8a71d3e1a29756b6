using System.Net;
using System.Net.Sockets;

namespace Launcher.Tests
{
    static class Loopback
    {
        /// A port on 127.0.0.1 that nothing listens on now, for the mirror stand-in.
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
