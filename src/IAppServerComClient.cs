/*
 * Declares the COM interface, under a fixed GUID, for the connection, login and general server
 * calls that AppServerComClient implements. Early-bound clients bind by member order, so
 * reordering members changes the binary interface.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerComBridge
{
    [Guid("115DE0DF-2604-4A2D-A668-3ABADE9CB4A9")]
    [ComVisible(true)]
    public interface IAppServerComClient
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
