/*
 * Runs AppServerComBridge against the in-process WCF server: ServerFixture starts one server on a
 * free loopback port for the whole class, and each test opens bridges through Connect or Login,
 * which are disposed after the test. Most tests log in as ana, push data into a provider with
 * AS_ApplyUpdates, then read it back through the bridge's MIDAS or Kactus calls and check the
 * values the server builds from its inputs and session state. Tests that stop or restart a server
 * start their own host on another free port, so the shared server stays up. Server faults are
 * expected to reach the caller as COMException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmRhecaWCF;
using Midas;
using Xunit;

namespace KNmRhecaBD.Tests
{
    /// <summary>
    /// Through IClassFixture, xUnit creates this once for the test class and disposes it after the
    /// last test.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly string Port = FreePort();
        public readonly ServiceHost Host;

        public ServerFixture()
        {
            Host = KNmRhecaServer.Start(int.Parse(Port));
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port; the listener is stopped at once so
        /// the server can bind the same number.
        /// </summary>
        public static string FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class AppServerComBridgeTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture server;
        private readonly List<AppServerComBridge> bridges = new List<AppServerComBridge>();
        private object owner = "";

        public AppServerComBridgeTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// xUnit calls this after each test, closing every bridge Connect made, including one a
        /// test already disposed itself.
        /// </summary>
        public void Dispose()
        {
            foreach (AppServerComBridge bridge in bridges)
                bridge.Dispose();
        }

        /// <summary>
        /// Only sets the server address and does not log in, so tests of ProgramLogin itself start
        /// here.
        /// </summary>
        private AppServerComBridge Connect(string port)
        {
            AppServerComBridge bridge = new AppServerComBridge();
            bridge.Set_Appserver("localhost", port);
            bridges.Add(bridge);
            return bridge;
        }

        /// <summary>
        /// Fails the test unless the server accepts user ana, whose name the session then keeps, as
        /// the ActualizarSalidas output shows.
        /// </summary>
        private AppServerComBridge Login(string port)
        {
            AppServerComBridge bridge = Connect(port);
            object data;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana" }, out data, out error));
            return bridge;
        }

        private AppServerComBridge Login()
        {
            return Login(server.Port);
        }

        /// <summary>
        /// The server returns null from AS_ApplyUpdates, and the bridge is expected to hand it on
        /// as DBNull.Value.
        /// </summary>
        private void Apply(IAppServer midas, string provider, object delta)
        {
            int errors;
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates(provider, delta, 0, out errors, ref owner));
            Assert.Equal(0, errors);
        }

        [Fact]
        public void ProgramLogin_AcceptsUser()
        {
            IAppServerComBridge bridge = Connect(server.Port);
            object data;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana" }, out data, out error));
            Assert.Equal(new object[] { "Bienvenido ana" }, data);
        }

        [Fact]
        public void ProgramLogin_RejectedUserReturnsServerError()
        {
            IAppServerComBridge bridge = Connect(server.Port);
            object data;
            string error;
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "" }, out data, out error));
            Assert.Equal("Usuario no valido", error);
        }

        /// <summary>
        /// After the host closes, the bridge is expected to return 0 yet fill the error text, so a
        /// caller must check the error as well as the result.
        /// </summary>
        [Fact]
        public void ProgramLogin_ServerGoneReturnsZeroAndError()
        {
            string port = ServerFixture.FreePort();
            ServiceHost host = KNmRhecaServer.Start(int.Parse(port));
            IAppServerComBridge bridge = Login(port);
            host.Close();
            object data;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana" }, out data, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        /// <summary>
        /// The delta comes back unchanged as bytes and the record count is 1, while the Params
        /// value sent as ["p1"] is expected to come back as an empty string.
        /// </summary>
        [Fact]
        public void ApplyUpdates_ThenGetRecordsReturnsDelta()
        {
            IAppServer midas = Login();
            Apply(midas, "dspEmpleados", Encoding.UTF8.GetBytes("delta"));
            int recs;
            object param = new object[] { "p1" };
            object records = midas.AS_GetRecords("dspEmpleados", -1, out recs, 0, "", ref param, ref owner);
            Assert.Equal(Encoding.UTF8.GetBytes("delta"), records);
            Assert.Equal(1, recs);
            Assert.Equal("", param);
        }

        [Fact]
        public void GetProviderNames_ListsAppliedProviders()
        {
            IAppServer midas = Login();
            Apply(midas, "dspNombres", "x");
            // Contains rather than Equal, because the server keeps providers in a static table
            // that also holds names applied by other tests.
            Assert.Contains("dspNombres", ((string)midas.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void DataRequest_GetParams_RowRequest_Execute_ForwardInputs()
        {
            IAppServer midas = Login();
            Apply(midas, "dspDatos", "x");
            // "2:a,b" is the element count followed by the joined elements; the owner value "o"
            // then shows that OwnerData reaches the server.
            Assert.Equal("2:a,b", midas.AS_DataRequest("dspDatos", new object[] { "a", "b" }));
            object ownerData = "o";
            Assert.Equal("dspDatos(o)", midas.AS_GetParams("dspDatos", ref ownerData));
            Assert.Equal("3:fila", midas.AS_RowRequest("dspDatos", "fila", 3, ref owner));
            object param = "p";
            midas.AS_Execute("dspDatos", "BORRAR", ref param, ref owner);
            Assert.Equal("dspDatos: BORRAR(p)", param);
        }

        [Fact]
        public void UnknownProvider_FaultReachesCallerAsComException()
        {
            IAppServer midas = Login();
            int recs;
            object param = "";
            COMException ex = Assert.Throws<COMException>(() => midas.AS_GetRecords("dspNadie", -1, out recs, 0, "", ref param, ref owner));
            Assert.Equal("Proveedor sin datos: dspNadie", ex.Message);
        }

        [Fact]
        public void DBNullFromCaller_IsSentAsEmptyString()
        {
            AppServerComBridge bridge = Login();
            object data;
            Assert.Equal(1, bridge.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "", "" }, data);
            Apply(bridge, "dspNulos", "x");
            Assert.Equal("1:", bridge.AS_DataRequest("dspNulos", DBNull.Value));
            int recs;
            object param = DBNull.Value;
            Assert.Equal("x", bridge.AS_GetRecords("dspNulos", -1, out recs, 0, null, ref param, ref owner));
            Assert.Equal("", param);
        }

        [Fact]
        public void Generic_ForwardsData()
        {
            // The leading empty string is the session's company, never assigned in this test.
            IAppServerComBridge bridge = Login();
            object data;
            Assert.Equal(2, bridge.Generic(new object[] { "a", "b" }, out data));
            Assert.Equal(new object[] { "", "a", "b" }, data);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerTime()
        {
            IAppServerComBridge bridge = Login();
            // One minute either way is enough, because server and test share the clock.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_GenerarRMT_ReachServer()
        {
            IAppServerComBridge bridge = Login();
            // The server writes these two calls to the console, so output is captured and then
            // restored in finally, even if an assert fails.
            TextWriter output = Console.Out;
            StringWriter written = new StringWriter();
            Console.SetOut(written);
            try
            {
                bridge.ActualizarSalidas("NM001");
                Assert.Equal(2, bridge.GenerarRMT(new object[] { "2026", "12" }));
            }
            finally
            {
                Console.SetOut(output);
            }
            Assert.Contains("ActualizarSalidas ana NM001", written.ToString());
            // Two spaces, because the empty company sits between "GenerarRMT" and the joined
            // input.
            Assert.Contains("GenerarRMT  2026,12", written.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsPaths()
        {
            IAppServerComBridge bridge = Login();
            object data;
            // The leading slash comes from the empty company at the front of
            // company/type/user/program, followed by a space and the params.
            bridge.BuscarPathProgramaArreglo(new object[] { "NM001" }, "-p", "A", "ana", out data);
            Assert.Equal(new object[] { "/A/ana/NM001 -p" }, data);
        }

        [Fact]
        public void AsignaEmpresa_ThenEjecutarSQL()
        {
            IAppServerComBridge bridge = Login();
            // EjecutarSQL refuses a session without login and prefixes the assigned company to the
            // statement.
            bridge.AsignaEmpresa(new object[] { "EMP01" });
            object data;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(new object[] { "EMP01: SELECT 1" }, data);
        }

        [Fact]
        public void Dispose_ClosesChannel()
        {
            // After Dispose the bridge is expected to fail with COMException rather than
            // reconnect.
            AppServerComBridge bridge = Login();
            bridge.Dispose();
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }

        /// <summary>
        /// The server keeps provider data in a static table across restarts, so "r" shows that the
        /// bridge reconnected. The second restart then checks EjecutarSQL, which returns 1 on a
        /// session without login, so a result of 0 means the bridge logged in again on the new
        /// session.
        /// </summary>
        [Fact]
        public void ServerRestart_GetRecordsAndEjecutarSQL_ReconnectAndLogin()
        {
            string port = ServerFixture.FreePort();
            ServiceHost host = KNmRhecaServer.Start(int.Parse(port));
            AppServerComBridge bridge = Login(port);
            Apply(bridge, "dspReconexion", "r");
            host.Close();
            host = KNmRhecaServer.Start(int.Parse(port));
            try
            {
                int recs;
                object param = "";
                Assert.Equal("r", bridge.AS_GetRecords("dspReconexion", -1, out recs, 0, "", ref param, ref owner));
                host.Close();
                host = KNmRhecaServer.Start(int.Parse(port));
                object data;
                string error;
                Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            }
            finally
            {
                // Closes whichever host was started last.
                host.Close();
            }
        }
    }
}
