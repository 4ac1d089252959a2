extern alias server;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using server::AppServer;
using Xunit;

namespace KNmGenmgBD.Tests
{
    /// <summary>
    /// Hosts the stand-in application server in-process for one test class, and keeps what it
    /// prints, which is all that the calls without a result leave behind.
    /// </summary>
    public class StandInServer : IDisposable
    {
        /// <summary>
        /// ReconnectTests uses 18932, so restarting its host cannot drop the sessions opened on
        /// this port.
        /// </summary>
        public const int Port = 18931;
        /// <summary>
        /// Static and never cleared, so it holds the lines of every test run so far, and tests
        /// check it with Contains rather than equality.
        /// </summary>
        static readonly StringWriter log = new StringWriter();
        // The synchronized writer locks on itself, so reading under the same lock never meets a write.
        static readonly TextWriter writer = TextWriter.Synchronized(log);
        readonly ServiceHost host;

        public StandInServer()
        {
            Console.SetOut(writer);
            host = AppServerService.Open(Port);
        }

        public static string Printed() { lock (writer) return log.ToString(); }

        /// <summary>
        /// With no login values the client is connected but not logged in, which the login and
        /// fault tests rely on.
        /// </summary>
        public static KNmGenmg Connect(int port, params object[] login)
        {
            var client = new KNmGenmg();
            client.Set_Appserver("localhost", port.ToString());
            object output;
            string error;
            if (login.Length > 0) Assert.Equal(0, client.ProgramLogin(login, out output, out error));
            return client;
        }

        public void Dispose() { host.Close(); }
    }

    public class KNmGenmgTests : IClassFixture<StandInServer>
    {
        static KNmGenmg LoggedIn() { return StandInServer.Connect(StandInServer.Port, "ana", "clave"); }

        [Fact]
        public void Connect_then_Dispose_closes_the_channel()
        {
            KNmGenmg client = LoggedIn();
            // The private channel field is read before Set_Appserver runs again so the old channel
            // can still be inspected; the test expects that second Set_Appserver to leave it
            // Closed.
            var first = (ICommunicationObject)typeof(KNmGenmg).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            client.Set_Appserver("localhost", StandInServer.Port.ToString());
            CommunicationState state = first.State;
            first.Abort(); // a channel left open keeps the stand-in's host from closing
            client.Dispose();
            Assert.Equal(CommunicationState.Closed, state);
            // After Dispose the test expects a call to come back as a COMException whose message
            // names ObjectDisposedException.
            var ex = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", ex.Message);
        }

        [Fact]
        public void Login_hands_back_the_servers_result_output_and_error()
        {
            using (KNmGenmg client = StandInServer.Connect(StandInServer.Port))
            {
                object output;
                string error;
                Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out output, out error));
                Assert.Equal("Usuario o clave no validos", error);
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out output, out error));
                Assert.Equal(new object[] { "ana" }, output);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void Reads_through_the_provider_interface()
        {
            using (KNmGenmg client = LoggedIn())
            {
                Assert.Equal("dspDatos", client.AS_GetProviderNames());
                object owner = "dueno";
                Assert.Equal("dueno", client.AS_GetParams("dspDatos", ref owner));
                object parms = new object[] { "A", 7 };
                int recsOut;
                var packet = (byte[])client.AS_GetRecords("dspDatos", -1, out recsOut, 0, "SELECT * FROM t", ref parms, ref owner);
                Assert.Equal("dspDatos|SELECT * FROM t|{ A, 7 }", Encoding.UTF8.GetString(packet));
                Assert.Equal(2, recsOut);
                Assert.Equal("fila 3", client.AS_RowRequest("dspDatos", "fila 3", 1, ref owner));
                Assert.Equal("x,y", client.AS_DataRequest("dspDatos", new object[] { "x", "y" }));
            }
        }

        [Fact]
        public void Writes_through_the_provider_interface()
        {
            using (KNmGenmg client = LoggedIn())
            {
                object owner = null;
                int errorCount;
                Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("dspDatos", "delta 1", 0, out errorCount, ref owner));
                Assert.Equal(0, errorCount);
                object parms = null;
                client.AS_Execute("dspDatos", "DELETE FROM t9", ref parms, ref owner);
                // AS_Execute returns nothing, so the printed line is the only sign that the call
                // reached the server.
                Assert.Contains("AS_Execute DELETE FROM t9", StandInServer.Printed());
            }
        }

        [Fact]
        public void Generic_call_hands_back_the_servers_output()
        {
            using (KNmGenmg client = LoggedIn())
            {
                object output;
                Assert.Equal(3, client.Generic(new object[] { "G", 1, 2 }, out output));
                Assert.Equal(new object[] { "G", 1, 2 }, output);
            }
        }

        [Fact]
        public void Server_date_is_the_servers_clock()
        {
            // A one-minute window is enough because the server runs in this process and reads the
            // same clock.
            using (KNmGenmg client = LoggedIn())
                Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Refreshing_a_programs_outputs_reaches_the_server()
        {
            using (KNmGenmg client = LoggedIn())
                client.ActualizarSalidas("PROG7");
            // This is checked after the client is disposed, by which time the server has already
            // printed the call.
            Assert.Contains("ActualizarSalidas PROG7", StandInServer.Printed());
        }

        [Fact]
        public void Program_paths_come_back_from_the_server()
        {
            using (KNmGenmg client = LoggedIn())
            {
                object output;
                client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "A", "ana", out output);
                Assert.Equal(new object[] { "P1", "P2" }, output);
            }
        }

        [Fact]
        public void Generating_an_RMT_returns_the_servers_result()
        {
            using (KNmGenmg client = LoggedIn())
                Assert.Equal(3, client.GenerarRMT(new object[] { "RMT", 2020, 1 }));
        }

        [Fact]
        public void Choosing_the_company_reaches_the_server()
        {
            using (KNmGenmg client = LoggedIn())
                client.AsignaEmpresa(new object[] { "EMP2", 5 });
            Assert.Contains("AsignaEmpresa { EMP2, 5 }", StandInServer.Printed());
        }

        [Fact]
        public void Sql_hands_back_the_servers_answer()
        {
            using (KNmGenmg client = LoggedIn())
            {
                object output;
                string error;
                Assert.Equal(2, client.EjecutarSQL(new object[] { "SELECT 1", 4 }, out output, out error));
                Assert.Equal(new object[] { "SELECT 1", 4 }, output);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void A_process_and_its_progress_hand_back_the_servers_answer()
        {
            using (KNmGenmg client = LoggedIn())
            {
                object output;
                string error;
                Assert.Equal(1, client.Procesar(new object[] { "NOMINA" }, out output, out error));
                Assert.Equal(new object[] { "NOMINA" }, output);
                Assert.Equal(2, client.Progreso(new object[] { "NOMINA", 50 }, out output, out error));
                Assert.Equal(new object[] { "NOMINA", 50 }, output);
            }
        }

        [Fact]
        public void A_command_hands_back_the_servers_answer()
        {
            using (KNmGenmg client = LoggedIn())
            {
                object output;
                string error;
                Assert.Equal(2, client.EjecutarCmd(new object[] { "dir", "/w" }, out output, out error));
                Assert.Equal(new object[] { "dir", "/w" }, output);
            }
        }

        [Fact]
        public void DBNull_null_and_single_values_are_sent_as_the_code_converts_them()
        {
            using (KNmGenmg client = LoggedIn())
            {
                object parms = DBNull.Value, owner = null, output;
                int recsOut;
                var packet = (byte[])client.AS_GetRecords("dspDatos", -1, out recsOut, 0, null, ref parms, ref owner);
                // A null CommandText and DBNull Params reach the server as an empty command and an
                // item list that prints as "{  }".
                Assert.Equal("dspDatos||{  }", Encoding.UTF8.GetString(packet));
                // The test expects the ref Params to come back as an empty string.
                Assert.Equal("", parms);
                parms = 5;
                packet = (byte[])client.AS_GetRecords("dspDatos", -1, out recsOut, 0, "q", ref parms, ref owner);
                Assert.Equal("dspDatos|q|{ 5 }", Encoding.UTF8.GetString(packet));
                Assert.Equal(1, recsOut);
                Assert.Equal("", client.AS_DataRequest("dspDatos", DBNull.Value));
                // DBNull given to Generic arrives as a one-element array holding "", so the count
                // is 1.
                Assert.Equal(1, client.Generic(DBNull.Value, out output));
                Assert.Equal(new object[] { "" }, output);
            }
        }

        [Fact]
        public void A_server_fault_and_input_that_is_not_an_array_come_back_as_COMException()
        {
            using (KNmGenmg client = StandInServer.Connect(StandInServer.Port))
            {
                object output;
                string error;
                var fault = Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out output));
                Assert.Equal("Generic: no ha iniciado sesion en el servidor", fault.Message);
                // A string where the client expects an array also comes back as a COMException.
                Assert.Throws<COMException>(() => client.ProgramLogin("ana", out output, out error));
                Assert.Throws<COMException>(() => client.EjecutarSQL("SELECT 1", out output, out error));
            }
        }
    }

    public class ReconnectTests
    {
        /// <summary>
        /// This class has no fixture and opens its own host, so closing and reopening it leaves the
        /// fixture's sessions alone.
        /// </summary>
        const int Port = 18932;

        [Fact]
        public void A_lost_connection_is_retried_after_a_new_login_where_the_code_retries_it()
        {
            ServiceHost host = AppServerService.Open(Port);
            try
            {
                using (KNmGenmg client = StandInServer.Connect(Port, "ana", "clave"))
                {
                    object output;
                    string error;
                    host.Close();
                    // Closing and reopening the host drops the session the client had, along with
                    // its login.
                    host = AppServerService.Open(Port);
                    // The test expects this first call after the restart to fail rather than be
                    // retried.
                    var ex = Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out output));
                    // The expected message is the exception's type name followed directly by the
                    // text that asks the user to log in again.
                    Assert.Equal("System.ServiceModel.CommunicationException" + "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
                    // The new host demands a login in each session, so this call succeeding shows
                    // that the client logged in again before running it.
                    Assert.Equal(2, client.EjecutarSQL(new object[] { "SELECT 2", 8 }, out output, out error));
                    Assert.Equal(new object[] { "SELECT 2", 8 }, output);

                    host.Close();
                    host = AppServerService.Open(Port);
                    // After a second restart this call succeeds with no failing call before it, so
                    // the client carries it through the lost connection.
                    Assert.Equal("dspDatos", client.AS_GetProviderNames());
                }
            }
            finally { host.Close(); }
        }
    }
}
