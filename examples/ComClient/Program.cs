/*
 * Drives AppServerComClient from the command line as a COM client would. It points the client at
 * the host and port, then logs in. Only when login returns 0 does it store the rows from the sixth
 * argument on under the provider named in the fifth, read that provider's records back, print them
 * and print the server date. The client is disposed whether or not login worked.
 */
using System;
using System.Linq;
using System.Text;
using AppServerComBridge;

namespace ComClient
{
    /// <summary>
    /// An older COM client's part: ComClient.exe HOST PORT USER PASSWORD PROVIDER ROW...
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppServerComClient cliente = new AppServerComClient();
            cliente.Set_Appserver(args[0], args[1]);

            object datosOut;
            string error;
            int login = cliente.ProgramLogin(new object[] { args[2], args[3] }, out datosOut, out error);
            Console.WriteLine("ProgramLogin: " + login + (login == 1 ? " " + error : ""));

            if (login == 0)
            {
                // A data packet is the rows in UTF-8, one per line.
                object delta = Encoding.UTF8.GetBytes(string.Join("\n", args.Skip(5)));
                object ownerData = null;
                int errores;
                cliente.AS_ApplyUpdates(args[4], delta, 0, out errores, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");

                object parametros = DBNull.Value;
                int registros;
                // Against AppServerService, a count of -1 skips the row limit; the result is cast
                // to byte[] below.
                object paquete = cliente.AS_GetRecords(args[4], -1, out registros, 0, null, ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + registros + " registros");
                Console.WriteLine(Encoding.UTF8.GetString((byte[])paquete));

                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
            }
            cliente.Dispose();
        }
    }
}
