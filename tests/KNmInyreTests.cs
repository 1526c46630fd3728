using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmInyreBD;
using Xunit;

namespace KNmInyreBD.Tests
{
    public class KNmInyreTests : IDisposable
    {
        readonly int port = FreePort();
        ServiceHost host;
        readonly KNmInyre client = new KNmInyre();

        public KNmInyreTests()
        {
            host = AppServer.KNmInyreWCF.Host(port);
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            try { client.Dispose(); } catch (Exception) { }
            host.Abort();
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ProgramLogin_SignsInOrReportsTheMissingPassword()
        {
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);

            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Falta la clave", error);
        }
    }
}
