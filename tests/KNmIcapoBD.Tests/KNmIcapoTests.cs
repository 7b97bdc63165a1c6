using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xunit;

namespace KNmIcapoBD.Tests
{
    public class KNmIcapoTests : IClassFixture<KactusServer>
    {
        /// <summary>
        /// Shared by the whole class through IClassFixture. KactusCalls also reads its standard
        /// output.
        /// </summary>
        readonly KactusServer server;

        public KNmIcapoTests(KactusServer server)
        {
            this.server = server;
        }

        [Fact]
        public void ProgramLogin_AcceptsRefusesAndReportsAnUnreachableServer()
        {
            KNmIcapo appServer = new KNmIcapo();
            object dataOut;
            string error;
            appServer.Set_Appserver("localhost", server.Port);
            Assert.Equal(0, appServer.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            // An empty password makes the stub return 1 with a message, because IsEmpty treats ""
            // like null.
            Assert.Equal(1, appServer.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.NotEmpty(error);

            // A port is bound and freed at once, so nothing listens on it. The test expects
            // ProgramLogin still to return 0 and to report the failure only through error, which
            // names the port, so callers have to check error as well.
            string port = KactusServer.FreePort();
            appServer.Set_Appserver("localhost", port);
            Assert.Equal(0, appServer.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Contains(port, error);
        }

        [Fact]
        public void AS_ApplyUpdates_ThenAS_GetRecords()
        {
            KNmIcapo appServer = server.Login();
            object ownerData = null;
            int errorCount;
            object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // The stub returns null here, and the caller is expected to see it as DBNull.Value.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("clientes", delta, 0, out errorCount, ref ownerData));

            // DBNull gives the stub no key, so every row comes back, and a Count of -1 skips its
            // Take. Afterwards Params is expected to read as an empty string.
            object parameters = DBNull.Value;
            int recsOut;
            object records = appServer.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(delta, records);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);

            // Key 2 matches the first column of the second row only.
            parameters = 2;
            Assert.Equal(new object[] { new object[] { 2, "dos" } }, appServer.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ProviderCalls_ReadAndDeleteRows()
        {
            KNmIcapo appServer = server.Login();
            object ownerData = null;
            int errorCount;
            appServer.AS_ApplyUpdates("empleados", new object[] { new object[] { "e1", "Ana" }, new object[] { "e2", "Luis" } }, 0, out errorCount, ref ownerData);

            // Contains rather than Equal, because the shared server also holds other tests'
            // providers.
            Assert.Contains("empleados", (object[])appServer.AS_GetProviderNames());
            // AS_GetParams gives the first column of each row, in insertion order.
            Assert.Equal(new object[] { "e1", "e2" }, appServer.AS_GetParams("empleados", ref ownerData));
            Assert.Equal(new object[] { "e2", "Luis" }, appServer.AS_RowRequest("empleados", "e2", 0, ref ownerData));
            Assert.Equal(new object[] { new object[] { "e1", "Ana" } }, appServer.AS_DataRequest("empleados", new object[] { "e1" }));

            // The stub's AS_Execute takes the first element of an array key, so this deletes row
            // e1.
            object key = new object[] { "e1" };
            appServer.AS_Execute("empleados", "DELETE", ref key, ref ownerData);
            Assert.Equal(new object[] { "e2" }, appServer.AS_GetParams("empleados", ref ownerData));
        }

        [Fact]
        public void KactusCalls()
        {
            KNmIcapo appServer = server.Login();
            object dataOut;
            string error;
            // The stub puts this company right after the user in Generic's output, ahead of the
            // values sent, and Generic returns the count of values sent.
            appServer.AsignaEmpresa(new object[] { "EMP1" });
            Assert.Equal(1, appServer.Generic(new object[] { "x" }, out dataOut));
            Assert.Equal(new object[] { "ana", "EMP1", "x" }, dataOut);

            Assert.InRange(appServer.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            appServer.ActualizarSalidas("NM01");
            // The stub prints this line to its standard output. The fixture's constructor has
            // already taken the startup line, so this is the next one.
            Assert.Equal("salida ana NM01", server.ReadLine());

            appServer.BuscarPathProgramaArreglo(new object[] { "nomina" }, "-a", "A", "ana", out dataOut);
            // The stub appends ".exe " and the parameters to each program, so "nomina" and "-a"
            // give "nomina.exe -a".
            Assert.Equal(new object[] { "nomina.exe -a" }, dataOut);

            Assert.Equal(2, appServer.GenerarRMT(new object[] { "r1", 7 }));
            Assert.Equal("rmt r1 7", server.ReadLine());

            Assert.Equal(0, appServer.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1", "ana" }, dataOut);
            Assert.Equal(1, appServer.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ServerFault_ReachesTheCallerWithItsMessage()
        {
            KNmIcapo appServer = server.Login();
            object parameters = "";
            object ownerData = null;
            int recsOut;
            // The stub throws a fault for an unknown provider, and FaultReply sends it with its
            // message. The caller is expected to raise a COMException with exactly that text.
            COMException e = Assert.Throws<COMException>(() => appServer.AS_GetRecords("nada", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Proveedor no existe: nada", e.Message);
        }

        [Fact]
        public void ServerRestart_RetryPathLogsInAgain()
        {
            // This test uses its own server because it kills it; the restarted server reuses the
            // port, so the client's address still fits.
            KactusServer own = new KactusServer();
            KNmIcapo appServer = own.Login();
            own.Dispose();
            KactusServer restarted = new KactusServer(own.Port);
            try
            {
                object dataOut;
                string error;
                // The new process holds no session, so the first call is expected to fail with the
                // message asserted next.
                COMException e = Assert.Throws<COMException>(() => appServer.Generic(new object[] { "x" }, out dataOut));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
                // EjecutarSQL calls Session, which throws unless ProgramLogin ran on this session.
                // Success with "ana" in the output shows the client logged in again without being
                // asked.
                Assert.Equal(0, appServer.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "SELECT 1", "ana" }, dataOut);
            }
            finally
            {
                restarted.Dispose();
            }
        }

        [Fact]
        public async Task TimedOutUpdateAndStatement_AreNotSentAgain()
        {
            KactusServer own = new KactusServer();
            try
            {
                KNmIcapo updates = own.Login();
                KNmIcapo statements = own.Login();
                // STOP freezes the server, so calls get no reply. CONT follows 65 seconds later,
                // so the process runs again before it is disposed.
                own.Signal("STOP");
                Task resume = Task.Delay(TimeSpan.FromSeconds(65)).ContinueWith(t => own.Signal("CONT"));
                Task<COMException> update = Task.Run(() => Assert.Throws<COMException>(() =>
                {
                    object ownerData = null;
                    int errorCount;
                    updates.AS_ApplyUpdates("pedidos", new object[] { new object[] { 1, "uno" } }, 0, out errorCount, ref ownerData);
                }));
                object dataOut;
                string error;
                // This runs while the update on the other client is also waiting, so both stall at
                // once. Both are expected to end with the message asserted.
                COMException e = Assert.Throws<COMException>(() => statements.EjecutarSQL(new object[] { "INSERT" }, out dataOut, out error));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
                Assert.Contains("El tiempo de inactividad ha sido superado", (await update).Message);
                await resume;
            }
            finally
            {
                own.Dispose();
            }
        }

        [Fact]
        public void AfterDispose_ACallThrows()
        {
            KNmIcapo appServer = server.Login();
            appServer.Dispose();
            // Once the client is disposed, a call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => appServer.BuscarFechaServidor());
        }
    }
}
