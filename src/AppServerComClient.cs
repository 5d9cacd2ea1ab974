/*
 * Exposes a remote service to COM callers. Each service method forwards its arguments to the
 * channel held in com and wraps exceptions from the first attempt in COMException. Set_Appserver
 * must run first to create that channel. ProgramLogin should run before any call that may
 * reconnect, because InicializaServer rebuilds the channel from the saved pair of values and
 * replays the saved login input. Some methods answer a lost connection or timeout by reconnecting
 * and repeating the call once; the rest only convert the failure.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using AppServerComBridge.ServiceReference;
using Midas;

namespace AppServerComBridge
{
    /// <summary>
    /// Under COM the class is created through this ProgId or its fixed CLSID. AutoDual also exposes
    /// its public members through a generated dual class interface, so late-bound and early-bound
    /// clients can both call it.
    /// </summary>
    [Guid("CB34C318-261A-42D2-B269-85784879EC47")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmCeSenBD.KNmCeSen")]
    [ComVisible(true)]
    public class AppServerComClient : IAppServerComClient, IAppServer, IDisposable
    {
        #region "Atributos Externos"

        /// <summary>
        /// Current service channel, cast to IClientChannel wherever its lifetime is handled. It
        /// stays null until Set_Appserver runs. A service call before that throws
        /// NullReferenceException, which the general catch turns into a COMException whose message
        /// starts with System.NullReferenceException.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Login input saved on every ProgramLogin call, before the cast, so InicializaServer can
        /// log in again with the same data. The two fields below receive that replay's output, and
        /// only the error text is read.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two values from the last Set_Appserver call, reused by InicializaServer to build an
        /// equivalent channel.
        /// </summary>
        private string g_valueA, g_valueB;
        /// <summary>
        /// Appended directly to the exception type name. For example, a timeout in AS_GetParams
        /// yields System.TimeoutException followed by this text.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion

        #region "Constructores y Destructores"

        public AppServerComClient()
        {
        }

        #endregion

        #region "Metodos Privados"

        /// <summary>
        /// ProgramLogin reports connection and timeout failures as a return of 1 with the reason in
        /// g_Txterror, and that reason becomes the COMException thrown here. A failed reconnect
        /// therefore stops the caller's handler before its retry runs.
        /// </summary>
        private void InicializaServer()
        {
            // This builds a fresh channel to replace the one whose failure led here; Set_Appserver
            // aborts the old channel first.
            Set_Appserver(this.g_valueA, this.g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) throw new COMException(g_Txterror);
        }

        #endregion

        #region "IAppServerComClient Members"

        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            // The values are kept so a later reconnect can rebuild the same channel. Each call
            // aborts the previous channel before replacing it.
            if (com != null) ((IClientChannel)com).Abort();
            // The new channel is the Channel of a ServiceWrapper built from the two values. Other
            // members cast com to IClientChannel, so this object must implement that interface or
            // those casts throw InvalidCastException.
            com = new ServiceWrapper<IAppServerService>(valueA,valueB).Channel;
        }

        #endregion

        #region "IAppServer Members"

        /// <summary>
        /// A null result is returned as DBNull.Value, so COM receives a null variant rather than an
        /// empty one. The FaultException catch must stay ahead of CommunicationException, from
        /// which it derives. Otherwise a server-side error returned as a SOAP fault would cause a
        /// reconnect and a second send of the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {            
            try
            {
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // This repeat call sits outside the try, so an exception it raises reaches the COM
                // caller as thrown, not as a COMException. The timeout handler below does the
                // same.
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a COMException whose message is the type name joined
                // directly to the message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Params may be a COM array, DBNull or a single value, and the contract takes object[] by
        /// ref, so it is normalized first. For example, 5 becomes {5}, DBNull becomes {""} and null
        /// becomes {null}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] params_in;
            if ((Params is object[]) && !(Params is DBNull))
                params_in = (object[])Params;
            else
            {
                params_in = new object[1];
                params_in[0] = Params;
            }

            try
            {
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref params_in, ref OwnerData);
                // The server's changes to the parameter array stay in params_in and are not copied
                // back. The caller always gets an empty string in Params.
                Params = "";
                return res;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Resends the already normalized params_in and CommandText once on the new
                // channel; the caller's Params is still reset to an empty string.
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref params_in, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref params_in, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// DBNull is replaced by {""}. Any other value is cast to object[], so a non-array value
        /// throws InvalidCastException, reported as COMException. Only a lost connection triggers a
        /// reconnect and retry; a timeout is reported with MensajeInactividad without retrying.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so the CommunicationException handler can resend the same
            // array.
            object[] data_in = null;
            try
            {
                if (!(Data is DBNull))
                    data_in = (object[])Data;
                else
                {
                    data_in = new object[1];
                    data_in[0] = "";
                }
                return com.AS_DataRequest(ProviderName, data_in);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data_in);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method, AS_GetParams and AS_RowRequest share one policy: reconnect and ask once
        /// more after a lost connection, but report a timeout as a COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. Every exception becomes a COMException, and a lost connection keeps
        /// only its message, without the type name. Params and OwnerData go straight to the channel
        /// without normalization.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region "IAppServerComClient Members"

        /// <summary>
        /// The input must be a COM array, because a non-array value throws InvalidCastException,
        /// reported as COMException. The returned int is the server's status, and InicializaServer
        /// treats 1 as failure. In both failure branches p_data_out receives a boxed 0 rather than
        /// an array.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                int valor = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return valor;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // A connection or timeout failure returns 1 instead of throwing, and the reason
                // goes in p_txtError, so InicializaServer raises it as an error.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 1;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as {""}. No reconnect is tried: a lost connection or timeout becomes a
        /// COMException carrying MensajeInactividad.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            try
            {
                if (pDataIN is DBNull)
                {
                    data_in = new object[1];
                    data_in[0] = "";
                }
                else
                    data_in = (object[])pDataIN;
                object[] data_out;
                int valor = com.Generic(data_in, out data_out);
                pDataOUT = data_out;
                return valor;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method and the following ones up to AsignaEmpresa never reconnect. Outside the
        /// fault branch, they join the type name and text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma is cast to object[], and the server's output array is handed back through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] po_Prog = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(po_Prog, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                return com.GenerarRMT(data_in);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                com.AsignaEmpresa(data_in);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, it reconnects after a lost connection or timeout and repeats once.
        /// Each handler casts pDataIN again because data_in from the try block is out of scope
        /// there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int valor = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return valor;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int valor = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return valor;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int valor = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return valor;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region "IDisposable Members"

        /// <summary>
        /// A faulted channel is aborted, because Close on a faulted WCF channel throws. com itself
        /// is not cleared.
        /// </summary>
        public void Dispose()
        {            
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }


        #endregion
    }
}
