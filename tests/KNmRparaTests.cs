/*
 * Tests for KNmRpara that run against AppServerService, which ServerFixture hosts in this process
 * on a free loopback port. Each test connects through Connect, which sets the server address and
 * logs in. It then checks one call's result as the client hands it back, including how server
 * faults and wrong argument types come out as exceptions. The server's SQLite database is one
 * static in-memory connection shared by every session and test. Each test therefore creates its
 * own table name, and tables made by other tests stay visible. The reconnect test hosts its own
 * server on a separate port, so restarting it leaves the shared fixture alone.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRparaBD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Hosts the stand-in server's class in this process on a free loopback port, for the whole class.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so Port is set by the time Host
        /// uses it.
        /// </summary>
        public readonly int Port = FreePort();
        private readonly ServiceHost host;

        public ServerFixture()
        {
            host = AppServer.Program.Host(Port);
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so the service host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Abort shuts the host down at once, without waiting for open sessions to close.
            host.Abort();
        }
    }

    /// <summary>
    /// Each test drives KNmRpara as the COM client does: new, Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class KNmRparaTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;
        /// <summary>
        /// xUnit makes a new class instance per test, so this value is not carried from one test to
        /// the next. It is only passed by ref to the AS_ calls.
        /// </summary>
        private object ownerData;

        public KNmRparaTests(ServerFixture server)
        {
            this.server = server;
        }

        private KNmRpara Connect(int port)
        {
            KNmRpara client = new KNmRpara();
            client.Set_Appserver("127.0.0.1", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return client;
        }

        private KNmRpara Connect()
        {
            return Connect(server.Port);
        }

        /// <summary>
        /// EjecutarSQL takes the SQL first, then the values for its ? parameters in order. The
        /// reply is either the row set's lines (a header line, then one line per row) or, for a
        /// statement without columns, one element holding the rows affected.
        /// </summary>
        private static object[] Sql(KNmRpara client, params object[] dataIn)
        {
            object dataOut;
            string error;
            Assert.Equal(0, client.EjecutarSQL(dataIn, out dataOut, out error));
            Assert.Equal("", error);
            return (object[])dataOut;
        }

        [Fact]
        public void ProgramLoginGivesTheUserOrTheError()
        {
            using (KNmRpara client = new KNmRpara())
            {
                client.Set_Appserver("127.0.0.1", server.Port.ToString());
                object dataOut;
                string error;
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
                Assert.Equal("ana", ((object[])dataOut)[0]);

                // The stub checks the user before the password, so an empty password with a user
                // present gives code 1 and the password message.
                Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
                Assert.Equal("Falta la clave", error);
                // A plain string in place of an object array is expected to surface as a
                // COMException.
                Assert.Throws<COMException>(() => client.ProgramLogin("ana", out dataOut, out error));
            }
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            using (KNmRpara client = Connect())
            {
                // The server runs in this process, so its date should fall within a minute of the
                // local clock.
                Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void GenericEchoesTheSessionsUserAndCompany()
        {
            using (KNmRpara client = Connect())
            {
                client.AsignaEmpresa(new object[] { "E01" });
                object dataOut;
                // Generic returns the count of values sent (1) and echoes the session's user and
                // company ahead of them.
                Assert.Equal(1, client.Generic(new object[] { 5 }, out dataOut));
                Assert.Equal(new object[] { "ana", "E01", 5 }, (object[])dataOut);
            }
        }

        [Fact]
        public void ActualizarSalidasRecordsTheProgramAndUser()
        {
            using (KNmRpara client = Connect())
            {
                client.ActualizarSalidas("NMPRG1");
                // The salidas table is created when the server starts and is shared by all tests,
                // so the query filters by program. Values come back as text, one tab-separated
                // line per row.
                Assert.Equal(new object[] { "programa\tusuario", "NMPRG1\tana" }, Sql(client, "select * from salidas where programa = ?", "NMPRG1"));
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesAPathForEachProgram()
        {
            using (KNmRpara client = Connect())
            {
                object dataOut;
                client.BuscarPathProgramaArreglo(new object[] { "nma", "nmb" }, "-p", "A", "ana", out dataOut);
                object[] paths = (object[])dataOut;
                Assert.Equal(2, paths.Length);
                // The stub builds each path from its own current directory, so only the ending
                // (program, ".exe", a space and the parameters) is fixed.
                Assert.EndsWith("nma.exe -p", (string)paths[0]);
                Assert.EndsWith("nmb.exe -p", (string)paths[1]);
            }
        }

        [Fact]
        public void GenerarRMTAnswersForTheValuesSent()
        {
            using (KNmRpara client = Connect())
            {
                // The stub answers with the number of values sent: three here.
                Assert.Equal(3, client.GenerarRMT(new object[] { "a", 1, "b" }));
            }
        }

        [Fact]
        public void EjecutarSQLCreatesInsertsAndSelects()
        {
            using (KNmRpara client = Connect())
            {
                Sql(client, "create table sqltest (v)");
                // A statement without columns returns one element with the rows affected. The
                // select then returns header "v" and the stored 7 as the text "7".
                Assert.Equal(new object[] { 1 }, Sql(client, "insert into sqltest values (?)", 7));
                Assert.Equal(new object[] { "v", "7" }, Sql(client, "select v from sqltest"));

                object dataOut;
                string error;
                // A SQLite error gives code 1, an empty data array and SQLite's message as the
                // error.
                Assert.Equal(1, client.EjecutarSQL(new object[] { "select * from nosuchtable" }, out dataOut, out error));
                Assert.Empty((object[])dataOut);
                Assert.Contains("no such table: nosuchtable", error);
            }
        }

        [Fact]
        public void ProviderNamesListANewTable()
        {
            using (KNmRpara client = Connect())
            {
                Sql(client, "create table providertest (v)");
                // Provider names come back tab-joined, and tables left by other tests appear too,
                // so only membership is checked.
                Assert.Contains("providertest", ((string)client.AS_GetProviderNames()).Split('\t'));
            }
        }

        [Fact]
        public void GetRecordsReturnsAtMostCountRows()
        {
            using (KNmRpara client = Connect())
            {
                Sql(client, "create table recordstest (a, b)");
                Sql(client, "insert into recordstest values (1, 'x'), (1, 'y'), (2, 'z')");
                int recsOut;
                object parameters = new object[] { 1 };
                // Parameter 1 matches rows x and y. The stub reads while the lines so far are no
                // more than Count, so with Count 1 it reads the header plus one row and stops.
                // RecsOut is then 2 lines minus the header, which is 1.
                object data = client.AS_GetRecords("recordstest", 1, out recsOut, 0, "select b from recordstest where a = ?", ref parameters, ref ownerData);
                Assert.Equal(1, recsOut);
                Assert.Equal("b\nx", data);
                // After the call the test expects the client to hand back an empty string in
                // parameters.
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void GetRecordsNormalisesNullCommandTextAndDBNullParams()
        {
            using (KNmRpara client = Connect())
            {
                Sql(client, "create table nulltest (a)");
                Sql(client, "insert into nulltest values (4)");
                int recsOut;
                object parameters = DBNull.Value;
                // The stub chooses its select-all statement only for an empty CommandText, so this
                // passes only if a null CommandText reaches it as empty and DBNull brings no
                // values.
                Assert.Equal("a\n4", client.AS_GetRecords("nulltest", -1, out recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void ApplyUpdatesReportsFailedRows()
        {
            using (KNmRpara client = Connect())
            {
                Sql(client, "create table updatestest (a primary key, b)");
                int errorCount;
                // Delta is a header line, then one line per row. With no failed row the stub
                // returns null, which the test expects to arrive as DBNull.Value.
                Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("updatestest", "a\tb\n1\tx\n2\ty", 0, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
                Assert.Equal(new object[] { "a\tb", "1\tx", "2\ty" }, Sql(client, "select * from updatestest"));

                // Each row is inserted on its own, so row 3 is stored while row 1 fails on the
                // primary key. That gives a count of 1 and one message.
                object errors = client.AS_ApplyUpdates("updatestest", "a\tb\n3\tz\n1\tw", 0, out errorCount, ref ownerData);
                Assert.Equal(1, errorCount);
                Assert.Contains("UNIQUE", (string)errors);
            }
        }

        [Fact]
        public void ExecuteReturnsRowsAffectedInParams()
        {
            using (KNmRpara client = Connect())
            {
                Sql(client, "create table executetest (a)");
                Sql(client, "insert into executetest values (1), (1), (2)");
                object parameters = 1;
                // The single value 1 binds to the ?, which deletes two of the three rows. The
                // rows-affected count comes back through the same ref argument.
                client.AS_Execute("executetest", "delete from executetest where a = ?", ref parameters, ref ownerData);
                Assert.Equal(2, parameters);
            }
        }

        [Fact]
        public void GetParamsAndRowRequestReadTheProvider()
        {
            using (KNmRpara client = Connect())
            {
                Sql(client, "create table rowtest (a, b)");
                Sql(client, "insert into rowtest values (1, 'x'), (2, 'y')");
                Assert.Equal("a\tb", client.AS_GetParams("rowtest", ref ownerData));
                // GetParams returns only the header line, from a query with limit 0. RowRequest
                // selects by rowid, and in this new table the second insert got rowid 2.
                Assert.Equal("a\tb\n2\ty", client.AS_RowRequest("rowtest", 2, 0, ref ownerData));
            }
        }

        [Fact]
        public void DataRequestSendsItsArrayOrAnEmptyValue()
        {
            using (KNmRpara client = Connect())
            {
                // An array is joined with tabs and DBNull gives an empty string. A plain string is
                // expected to fail with InvalidCastException.
                Assert.Equal("x\t3", client.AS_DataRequest("rowtest", new object[] { "x", 3 }));
                Assert.Equal("", client.AS_DataRequest("rowtest", DBNull.Value));
                Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("rowtest", "x"));
            }
        }

        [Fact]
        public void ReconnectsAndLogsInAgainAfterTheServerRestarts()
        {
            int port = ServerFixture.FreePort();
            ServiceHost host = AppServer.Program.Host(port);
            using (KNmRpara client = Connect(port))
            {
                Sql(client, "create table reconnecttest (a)");
                // Aborting the host drops this client's session. The next call is expected to
                // reconnect and log in again, and the table still exists because the database
                // lives in this process rather than in the host.
                host.Abort();
                host = AppServer.Program.Host(port);
                int recsOut;
                object parameters = DBNull.Value;
                Assert.Equal("a", client.AS_GetRecords("reconnecttest", -1, out recsOut, 0, "", ref parameters, ref ownerData));

                host.Abort();
                host = AppServer.Program.Host(port);
                Assert.Equal(new object[] { "a" }, Sql(client, "select a from reconnecttest"));
                object dataOut;
                // The stub keeps the user per session instance, so "ana" coming back shows the new
                // session was logged in again.
                client.Generic(new object[0], out dataOut);
                Assert.Equal("ana", ((object[])dataOut)[0]);
            }
            // host now refers to the last restart, so this aborts the host that is still running.
            host.Abort();
        }

        [Fact]
        public void CallsFailAsCOMExceptionsAfterDispose()
        {
            KNmRpara client = Connect();
            client.Dispose();
            // Any call after Dispose is expected to fail as a COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }

        [Fact]
        public void FaultsAndCallsBeforeSetAppserverBecomeCOMExceptions()
        {
            using (KNmRpara client = Connect())
            {
                // The host includes exception details in faults, so SQLite's message for the
                // missing table is expected to reach the COMException's message.
                COMException fault = Assert.Throws<COMException>(() => client.AS_GetParams("nosuchtable", ref ownerData));
                Assert.Contains("no such table: nosuchtable", fault.Message);
            }
            // A client that never had Set_Appserver called is expected to fail with a COMException
            // as well.
            Assert.Throws<COMException>(() => new KNmRpara().AS_GetProviderNames());
        }
    }
}
