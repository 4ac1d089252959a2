// Plain stand-in for the application server that KNmGenmg talks to; the real server is not rebuilt
// here. It hosts the contract IKNmGenmgWCF over net.tcp, one instance per session, answers each call
// from what it received and prints a line for each call. Run: mono AppServer.exe PORT
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmGenmgBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmGenmgWCF
    {
        const string OwnProviderName = "dspDatos";
        string user;

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmGenmgWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKNmGenmgWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("Application server stand-in listening on port " + args[0]);
            while (Console.ReadLine() != null) { }
            host.Close();
        }

        static string Text(object value)
        {
            var items = value as object[];
            return items == null ? Convert.ToString(value) : "{ " + string.Join(", ", items.Select(Text)) + " }";
        }

        // Prints the call; every operation but ProgramLogin needs a login in this session first.
        void Called(string operation, object argument)
        {
            Console.WriteLine(operation + " " + Text(argument));
            if (user == null) throw new FaultException(operation + ": no ha iniciado sesion en el servidor");
        }

        int Echo(string operation, object[] data, out object[] output, out string error)
        {
            Called(operation, data);
            output = data;
            error = "";
            return data.Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var name = pDataIN != null && pDataIN.Length == 2 ? pDataIN[0] as string : null;
            var password = name != null ? pDataIN[1] as string : null;
            Console.WriteLine("ProgramLogin " + name);
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Called("AS_ApplyUpdates", Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Called("AS_GetRecords", CommandText);
            RecsOut = Params.Length;
            return Encoding.UTF8.GetBytes(ProviderName + "|" + CommandText + "|" + Text(Params));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Called("AS_DataRequest", Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Called("AS_GetProviderNames", null);
            return OwnProviderName;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Called("AS_GetParams", ProviderName);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Called("AS_RowRequest", Row);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Called("AS_Execute", CommandText);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            string error;
            return Echo("Generic", pDataIN, out pDataOUT, out error);
        }

        public DateTime BuscarFechaServidor()
        {
            Called("BuscarFechaServidor", null);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Called("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            string error;
            Echo("BuscarPathProgramaArreglo", pArrPrograma, out pDataOUT, out error);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Called("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Called("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Echo("EjecutarSQL", pDataIN, out pDataOUT, out pStError);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("Procesar", pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("Progreso", pDataIn, out pDataOut, out pStError);
        }

        public int EjecutarCmd(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("EjecutarCmd", pDataIn, out pDataOut, out pStError);
        }
    }
}
