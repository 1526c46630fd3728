/*
 * Runs KNmInyre against the in-process AppServer: each test instance hosts it on a free loopback
 * port and points a fresh client at it. The server's SQLite database is static, so tables outlive
 * every host and test, and each test creates its own table name. Dropped-connection tests close
 * the host and reopen it on the same port, losing the session but not the data.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmInyreBD.Tests
{
    public class KNmInyreTests : IDisposable
    {
        /// <summary>
        /// Fixed per instance, so hosts reopened later still match the client's address.
        /// </summary>
        readonly int port = FreePort();
        ServiceHost host;
        readonly KNmInyre client = new KNmInyre();

        public KNmInyreTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own host and a
            // signed-out client.
            host = AppServer.KNmInyreWCF.Host(port);
            client.Set_Appserver("localhost", port.ToString());
        }

        // Close, not Abort: on Mono, aborting a host with a session open can crash the process.
        public void Dispose()
        {
            if (host.State == CommunicationState.Opened)
                host.Close();
        }

        static int FreePort()
        {
            // Port 0 lets the system pick an unused port; stopping the listener frees it for the
            // host.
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

            // The name is checked before the password, so a present name with an empty password
            // gives this text and 1.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Falta la clave", error);
        }

        /// <summary>
        /// Generic and ActualizarSalidas read the session's user, which only a successful sign-in
        /// sets.
        /// </summary>
        void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        }

        /// <summary>
        /// Element 0 is the SQL and the rest its ? values; returns the rows, each an object[].
        /// </summary>
        object[] Sql(params object[] data)
        {
            object dataOut;
            string error;
            Assert.Equal(0, client.EjecutarSQL(data, out dataOut, out error));
            return (object[])dataOut;
        }

        [Fact]
        public void EjecutarSQL_RunsWithParametersAndReportsSqlErrors()
        {
            Login();
            Sql("CREATE TABLE CLIENTES (CODIGO INTEGER, NOMBRE TEXT)");
            Sql("INSERT INTO CLIENTES VALUES (?, ?)", 1, "Uno");
            Sql("INSERT INTO CLIENTES VALUES (?, ?)", 2, "Dos");
            object[] rows = Sql("SELECT CODIGO, NOMBRE FROM CLIENTES ORDER BY CODIGO");
            Assert.Equal(2, rows.Length);
            // SQLite INTEGER columns come back as long, hence 1L.
            Assert.Equal(new object[] { 1L, "Uno" }, (object[])rows[0]);
            Assert.Equal(new object[] { 2L, "Dos" }, (object[])rows[1]);

            object dataOut;
            string error;
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out dataOut, out error));
            // A failing statement gives 1 and the SQLite message, which names the missing table.
            Assert.Contains("NO_EXISTE", error);
        }

        [Fact]
        public void AS_GetRecords_ReturnsRowsAndResetsParams()
        {
            Login();
            Sql("CREATE TABLE PAISES (CODIGO INTEGER, NOMBRE TEXT)");
            Sql("INSERT INTO PAISES VALUES (1, 'Colombia'), (2, 'Chile')");
            int recsOut;
            object parameters = new object[] { 2 };
            object ownerData = null;
            // Count 0 means no row limit; the lone value 2 fills the ?.
            object result = client.AS_GetRecords("PAISES", 0, out recsOut, 0, "SELECT * FROM PAISES WHERE CODIGO = ?", ref parameters, ref ownerData);
            Assert.Equal("2\tChile", result);
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);

            parameters = DBNull.Value;
            // With no command text the server reads the whole table; both rows returning shows the
            // DBNull parameters bound no values.
            result = client.AS_GetRecords("PAISES", 0, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal("1\tColombia\n2\tChile", result);
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsRowsAndCountsErrors()
        {
            Login();
            Sql("CREATE TABLE CIUDADES (CODIGO INTEGER PRIMARY KEY, NOMBRE TEXT)");
            int errorCount;
            object ownerData = null;
            // Each delta line is one row of tab-separated fields; with no errors the server
            // returns null, expected here as DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("CIUDADES", "1\tCali\n2\tBuga", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal(2, Sql("SELECT * FROM CIUDADES").Length);

            // Re-inserting key 1 breaks the primary key; the server counts the failure and keeps
            // going.
            client.AS_ApplyUpdates("CIUDADES", "1\tCali", 0, out errorCount, ref ownerData);
            Assert.Equal(1, errorCount);
        }

        [Fact]
        public void ProviderCalls_AnswerFromTheTable()
        {
            Login();
            Sql("CREATE TABLE BANCOS (CODIGO INTEGER, NOMBRE TEXT)");
            Sql("INSERT INTO BANCOS VALUES (7, 'Norte')");
            object ownerData = null;
            // Contains, because tables from other tests share the database.
            Assert.Contains("BANCOS", ((string)client.AS_GetProviderNames()).Split(','));
            // GetParams lists column names; RowRequest matches Row against the first column;
            // DataRequest gives the first field of the first row.
            Assert.Equal("CODIGO,NOMBRE", client.AS_GetParams("BANCOS", ref ownerData));
            Assert.Equal("7\tNorte", client.AS_RowRequest("BANCOS", 7, 0, ref ownerData));
            Assert.Equal("Norte", client.AS_DataRequest("BANCOS", new object[] { "SELECT NOMBRE FROM BANCOS WHERE CODIGO = ?", 7 }));

            object parameters = "Sur";
            // A single non-array parameter binds as one value; Params comes back as the
            // changed-row count, 1.
            client.AS_Execute("BANCOS", "UPDATE BANCOS SET NOMBRE = ?", ref parameters, ref ownerData);
            Assert.Equal(1, parameters);
        }

        [Fact]
        public void Generic_ReturnsUserCompanyAndItems()
        {
            Login();
            client.AsignaEmpresa(new object[] { "EMP01" });
            object dataOut;
            // Output is user, company, then the items; the return is the item count, 2.
            Assert.Equal(2, client.Generic(new object[] { "a", 5 }, out dataOut));
            Assert.Equal(new object[] { "ana", "EMP01", "a", 5 }, (object[])dataOut);

            // DBNull as input is expected to arrive as one empty-string item, so the count is 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "EMP01", "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsToday()
        {
            Login();
            Assert.Equal(DateTime.Today, client.BuscarFechaServidor().Date);
        }

        [Fact]
        public void ActualizarSalidas_AddsARowReadBackBySql()
        {
            Login();
            client.ActualizarSalidas("NOMINA");
            object[] rows = Sql("SELECT PROGRAMA, USUARIO FROM SALIDAS WHERE PROGRAMA = ?", "NOMINA");
            Assert.Equal(new object[] { "NOMINA", "ana" }, (object[])rows[0]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AndGenerarRMT_AnswerPerItem()
        {
            Login();
            object dataOut;
            client.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTA" }, "/x", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "NOMINA.exe /x", "CONTA.exe /x" }, (object[])dataOut);
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ServerFault_ReachesCallerAsComException()
        {
            Login();
            object ownerData = null;
            // The server turns the SQLite error into a fault, expected to surface as COMException
            // with its text.
            COMException e = Assert.Throws<COMException>(() => client.AS_GetParams("NO_EXISTE", ref ownerData));
            Assert.Contains("NO_EXISTE", e.Message);
        }

        [Fact]
        public void DroppedConnection_EjecutarSQLReconnectsAndAS_ExecuteReports()
        {
            Login();
            // The query succeeding and Generic reporting ana show the client reconnected and
            // signed in again.
            host.Close();
            host = AppServer.KNmInyreWCF.Host(port);
            Assert.Equal(new object[] { "ana" }, (object[])Sql("SELECT ?", "ana")[0]);
            object dataOut;
            client.Generic(new object[0], out dataOut);
            Assert.Equal("ana", ((object[])dataOut)[0]);

            host.Close();
            object parameters = null, ownerData = null;
            Assert.Throws<COMException>(() => client.AS_Execute("", "SELECT 1", ref parameters, ref ownerData));
        }

        [Fact]
        public void DroppedConnection_FailedSignInAgain_ThrowsComExceptionWithItsText()
        {
            object dataOut;
            string error;
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            host.Close();
            host = AppServer.KNmInyreWCF.Host(port);
            // The reconnect's sign-in is expected to fail again and surface its text as the
            // message.
            COMException e = Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal("Falta la clave", e.Message);
        }

        [Fact]
        public void ProgramLogin_WithTheServerGone_ReturnsZeroAndTheError()
        {
            Login();
            host.Close();
            object dataOut;
            string error;
            // With the server gone, expects 0, dataOut 0 and a non-empty error.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Dispose_ThenCall_ThrowsComException()
        {
            Login();
            client.Dispose();
            // After Dispose any call is expected to throw COMException.
            Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { 1 }));
        }
    }
}
