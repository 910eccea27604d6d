using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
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
        /// <summary>
        /// The host is not readonly because the restart test replaces it with one on the same port.
        /// </summary>
        ServiceHost host;

        public KNmPcertTests()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped so the host can
            // bind that port.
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
        public void Set_AppserverClosesTheChannelItReplaces()
        {
            var server = LoggedIn();
            // The second Set_Appserver replaces the channel that is already logged in.
            server.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            // A call on the new channel opens its connection, so exactly one established
            // connection to the port remains only if the replaced channel was closed.
            Assert.Single(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(),
                c => c.State == TcpState.Established && c.RemoteEndPoint.Port == port);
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

        [Fact]
        public void GenericSendsItsItemsAndDBNullAsOneEmptyItem()
        {
            var server = LoggedIn();
            object dataOut;
            Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, (object[])dataOut);
            // DBNull reaches the server as a one-item array holding an empty string, so the echoed
            // length is 1.
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersClock()
        {
            // The server reads the same machine's clock, so one minute either way is enough
            // margin.
            Assert.InRange(LoggedIn().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramCallsReachTheServerWithTheirArguments()
        {
            var server = LoggedIn();
            // The company is kept per session and appears in every later log line of this session,
            // quoted because it is a string.
            server.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
            server.ActualizarSalidas("NM001");
            object paths;
            server.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "prog", "A", "ana", out paths);
            // Path.Combine keeps the expected paths right on either directory separator.
            Assert.Equal(new object[] { Path.Combine("prog", "NM001"), Path.Combine("prog", "NM002") }, (object[])paths);
            lock (AppServer.AppServer.Calls)
                Assert.Contains("ActualizarSalidas user=ana company=\"EMP01\" \"NM001\"", AppServer.AppServer.Calls);
        }

        [Fact]
        public void EjecutarSQLReturnsTheRowsOrTheErrorOfAnEmptyStatement()
        {
            var server = LoggedIn();
            object rows;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT NOM_EMPL FROM EMPLEADOS WHERE COD_EMPR = ?", 7 }, out rows, out error));
            Assert.Equal(new object[] { "SELECT NOM_EMPL FROM EMPLEADOS WHERE COD_EMPR = ?", 7 }, (object[])rows);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out rows, out error));
            Assert.Equal("The statement is empty", error);
        }

        [Fact]
        public void ProviderCallsRoundTripThroughTheServer()
        {
            var server = LoggedIn();
            object ownerData = null, parameters = DBNull.Value;
            int errorCount, recsOut;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis" }, -1, out errorCount, ref ownerData));
            Assert.Equal(new object[] { "Ana", "Luis" }, (object[])server.AS_GetRecords("Empleados", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
            lock (AppServer.AppServer.Calls)
                Assert.Contains("AS_GetRecords user=ana company= \"Empleados\" -1 0 \"\" {\"\"} ", AppServer.AppServer.Calls);

            Assert.Contains("Empleados", ((string)server.AS_GetProviderNames()).Split(','));
            ownerData = "owner";
            Assert.Equal("owner", server.AS_GetParams("Empleados", ref ownerData));
            Assert.Equal(new object[] { "Ana" }, (object[])server.AS_RowRequest("Empleados", new object[] { "Ana" }, 1, ref ownerData));
            // As with Generic, DBNull data travels as one empty item.
            Assert.Equal(new object[] { "" }, (object[])server.AS_DataRequest("Empleados", DBNull.Value));
            server.AS_Execute("Empleados", "DELETE FROM EMPLEADOS", ref parameters, ref ownerData);
            // AS_Execute writes CommandText back through the ref OwnerData.
            Assert.Equal("DELETE FROM EMPLEADOS", ownerData);
        }

        [Fact]
        public void ACallBeforeLoginGivesTheFaultsText()
        {
            // A fault thrown before login reaches the caller as a COMException carrying the
            // fault's text.
            Assert.Equal("The session has not logged in", Assert.Throws<COMException>(() => Connect().BuscarFechaServidor()).Message);
        }

        [Fact]
        public void AfterTheServerRestartsEachMemberTakesItsOwnPath()
        {
            KNmPcert sql = LoggedIn(), records = LoggedIn(), login = LoggedIn(), date = LoggedIn(), generic = LoggedIn();
            // Reopening on the same port leaves every client's session unknown to the new host.
            host.Close();
            host = AppServer.AppServer.Open(port);

            object dataOut, parameters = DBNull.Value, ownerData = null;
            string error;
            int recsOut;
            // After the restart, EjecutarSQL and AS_GetRecords still succeed, ProgramLogin returns
            // 0 with dataOut 0 and a non-empty error, and BuscarFechaServidor and Generic throw
            // with the expired-session text.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // "Vacio" is never written to, so it holds no records.
            Assert.Equal(new object[0], (object[])records.AS_GetRecords("Vacio", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
            const string expired = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
            Assert.EndsWith(expired, Assert.Throws<COMException>(() => date.BuscarFechaServidor()).Message);
            Assert.EndsWith(expired, Assert.Throws<COMException>(() => generic.Generic(DBNull.Value, out dataOut)).Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            var server = LoggedIn();
            server.Dispose();
            // Once disposed, any call throws COMException.
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
