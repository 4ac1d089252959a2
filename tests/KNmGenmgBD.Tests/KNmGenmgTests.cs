extern alias server;
using System;
using System.IO;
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
        public const int Port = 18931;
        public static readonly StringWriter Printed = new StringWriter();
        readonly ServiceHost host;

        public StandInServer()
        {
            Console.SetOut(TextWriter.Synchronized(Printed));
            host = AppServerService.Open(Port);
        }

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

    public class JobTests : IClassFixture<StandInServer>
    {
        static KNmGenmg LoggedIn() { return StandInServer.Connect(StandInServer.Port, "ana", "clave"); }

        [Fact]
        public void Connect_then_Dispose_closes_the_channel()
        {
            KNmGenmg client = LoggedIn();
            client.Dispose();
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
    }
}
