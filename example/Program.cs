// Does the desktop client's part: creates KNmGenmg, connects, logs in and makes two calls.
// Run: mono Example.exe HOST PORT USER PASSWORD
using System;
using KNmGenmgBD;

class Program
{
    static void Main(string[] args)
    {
        using (var client = new KNmGenmg())
        {
            client.Set_Appserver(args[0], args[1]);
            object loginOut;
            string error;
            int result = client.ProgramLogin(new object[] { args[2], args[3] }, out loginOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            if (result != 0) return;

            Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
            object output;
            int count = client.Generic(new object[] { "CONSULTA", 42 }, out output);
            Console.WriteLine("Generic: " + count + " -> " + string.Join(", ", (object[])output));
        }
    }
}
