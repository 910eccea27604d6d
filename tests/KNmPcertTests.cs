using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPcertBD;
using Xunit;

namespace KNmPcertBD.Tests
{
    /// <summary>Drives KNmPcert as the legacy caller does, against the stand-in server opened in-process.</summary>
    public class KNmPcertTests : IDisposable
    {
        readonly int port;
        ServiceHost host;

        public KNmPcertTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.AppServer.Open(port);
        }

        public void Dispose()
        {
            host.Close();
        }

        KNmPcert Connect()
        {
            var server = new KNmPcert();
            server.Set_Appserver("localhost", port.ToString());
            return server;
        }

        KNmPcert LoggedIn()
        {
            var server = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return server;
        }

        [Fact]
        public void ProgramLoginReturnsTheUserOrTheServersError()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Connect().ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);

            Assert.Equal(1, Connect().ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("User and password are required", error);
        }
    }
}
