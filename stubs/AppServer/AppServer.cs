// Stand-in for the application server, not a rebuild of it: serves IAppServerService on
// net.tcp for the bridge's tests and example. Every answer is computed from the call's input;
// data lives in memory, as text rows per provider, and a data packet is their UTF-8 lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using AppServerComBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        #region "Atributos"

        private static readonly Dictionary<string, string> usuarios = new Dictionary<string, string>();
        private static readonly Dictionary<string, List<string>> tablas = new Dictionary<string, List<string>>();
        private string usuario, empresa;

        #endregion

        #region "Arranque"

        /// <summary>
        /// Usage: AppServer.exe HOST PORT USER:PASSWORD...
        /// </summary>
        public static void Main(string[] args)
        {
            Abrir(args[0], args[1], args.Skip(2));
            Console.WriteLine("AppServer serving on net.tcp://" + args[0] + ":" + args[1] + "/" + typeof(IAppServerService).Name);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(string host, string puerto, IEnumerable<string> pares)
        {
            lock (usuarios)
                foreach (string par in pares)
                    usuarios[par.Split(':')[0]] = par.Substring(par.IndexOf(':') + 1);
            ServiceHost sh = new ServiceHost(typeof(AppServerService));
            sh.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + host + ":" + puerto + "/" + typeof(IAppServerService).Name);
            sh.Open();
            return sh;
        }

        #endregion

        #region "Metodos Privados"

        private void Sesion()
        {
            if (usuario == null) throw new FaultException("La sesion no ha iniciado (ProgramLogin)");
        }

        private List<string> Tabla(string proveedor)
        {
            Sesion();
            List<string> filas;
            if (!tablas.TryGetValue(proveedor, out filas)) throw new FaultException("Proveedor desconocido: " + proveedor);
            return filas;
        }

        private static byte[] Paquete(IEnumerable<string> filas)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", filas));
        }

        private static string[] Filas(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete).Split('\n');
        }

        #endregion

        #region "IAppServerService Members"

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            string[] filas = Filas(Delta);
            string[] errores = filas.Where(f => f.Trim() == "").ToArray();
            lock (tablas)
            {
                if (!tablas.ContainsKey(ProviderName)) tablas[ProviderName] = new List<string>();
                tablas[ProviderName].AddRange(filas.Except(errores));
            }
            ErrorCount = errores.Length;
            return ErrorCount == 0 ? null : Paquete(errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (tablas)
            {
                List<string> filas = Tabla(ProviderName).Where(f => f.Contains(CommandText)).ToList();
                if (Count != -1) filas = filas.Take(Count).ToList();
                RecsOut = filas.Count;
                return Paquete(filas);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            lock (tablas) return Paquete(tablas.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (tablas) return Paquete(new[] { Tabla(ProviderName).Count.ToString() });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string[] buscadas = Filas(Row);
            lock (tablas) return Paquete(Tabla(ProviderName).Where(f => buscadas.Contains(f)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (tablas) Params = Tabla(ProviderName).RemoveAll(f => f.Contains(CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            pDataOUT = null;
            pStError = null;
            lock (usuarios)
                if (!usuarios.TryGetValue((string)pDataIN[0], out clave) || clave != (string)pDataIN[1])
                {
                    pStError = "Usuario o clave incorrectos: " + pDataIN[0];
                    return 1;
                }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Console.WriteLine("ActualizarSalidas " + pStCodProg + " (" + usuario + ", " + empresa + ")");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            Console.WriteLine("GenerarRMT " + string.Join(",", pDataIN) + " (" + usuario + ", " + empresa + ")");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty((string)pDataIN[0]))
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            return 0;
        }

        #endregion
    }
}
