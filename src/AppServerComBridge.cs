/*
 * Exposes a WCF session service to COM clients: each public method forwards its arguments over the
 * IKNmRhecaWCF channel held in com and turns WCF failures into COMException. Set_Appserver must
 * run first to build the channel, then ProgramLogin, whose input is kept so InicializaServer can
 * rebuild the channel and replay the login. Several methods respond to a CommunicationException or
 * TimeoutException by reconnecting this way and repeating the call once, while the rest report the
 * failure, often with a fixed message asking the user to log in again. Variant inputs are adapted
 * to the object arrays the contract expects.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmRhecaBD.ServiceReference;
using Midas;

namespace KNmRhecaBD
{
    /// <summary>
    /// AutoDual generates a class interface with every public method, so the AS_ provider methods
    /// from IAppServer reach COM clients too, although IAppServerComBridge does not declare them;
    /// the ProgId lets COM clients create the class by that name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("58375F50-DA00-4FC9-AF1B-E6523F88F730")]
    [ProgId("KNmRhecaBD.KNmRheca")]
    public class AppServerComBridge : IAppServerComBridge, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy; null until Set_Appserver runs, so an earlier call raises
        /// NullReferenceException, which the catch-all handlers turn into a COMException.
        /// </summary>
        private IKNmRhecaWCF com;
        /// <summary>
        /// Spanish user text meaning "the inactivity time has been exceeded, please log in again",
        /// appended to the exception type name when a call fails on communication or timeout.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input recorded by ProgramLogin and replayed by InicializaServer after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// This field and g_txtError only receive the replayed login's outputs; InicializaServer
        /// reads just the error text.
        /// </summary>
        private object g_data_out;
        private string g_txtError;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Reconnects by building a new channel from the stored host and port and logging in again
        /// with the stored input.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Only a return of 1 counts as failure; 0, which ProgramLogin also returns when the
            // login itself hits a communication or timeout error, passes without an exception.
            int ret = ProgramLogin(g_data_in, out g_data_out, out g_txtError);
            if (ret == 1)
            {
                throw new COMException(g_txtError);
            }
        }        
        
        /// <summary>
        /// Marshals the result as a VARIANT for COM callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, [In, MarshalAs(UnmanagedType.Struct)] ref object OwnerData)
        {
            try
            {
                // A null result is replaced by DBNull.Value so the COM caller gets a Null variant
                // rather than an Empty one.
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                    return System.DBNull.Value;
                else
                    return ret;

            }
            catch (FaultException fe)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the reconnect handler; a server-side fault is passed on with its
                // message and causes no reconnect.
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and repeat the call once; an exception from InicializaServer or from
                // this second call is not caught by this method's handlers and reaches the caller
                // as thrown.
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                    return System.DBNull.Value;
                else
                    return ret;
            }
            catch (TimeoutException)
            {
                // TimeoutException does not derive from CommunicationException, so it needs its
                // own handler; it reconnects and retries the same way.
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                    return System.DBNull.Value;
                else
                    return ret;
            }
            catch (Exception ex)
            {
                // The type name and message are joined with no separator, e.g.
                // "System.InvalidCastException" directly followed by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        [return: MarshalAs(UnmanagedType.Struct)]
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, [In, MarshalAs(UnmanagedType.Struct)] ref object Params, [In, MarshalAs(UnmanagedType.Struct)] ref object OwnerData)
        {
            // The contract takes a string, so a null command is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull parameter becomes "", which the next step wraps, so the server receives the
            // one-element array {""}.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] Params_tmp;
            // An object array is sent as is; any other value is wrapped, e.g. Params = 5 is sent
            // as {5}.
            if (Params is object[])
                Params_tmp = (object[])Params;
            else
            {
                Params_tmp = new object[1];
                Params_tmp[0] = Params;
            }
            try
            {
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_tmp, ref OwnerData);
                // The caller's Params comes back as an empty string; whatever the server returns
                // in Params_tmp is not copied back.
                Params = "";
                return ret;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_tmp, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_tmp, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        [return: MarshalAs(UnmanagedType.Struct)]
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Data_tmp;
            // The cast runs before the try, so a Data value that is neither DBNull nor an object
            // array raises InvalidCastException directly to the caller, not as a COMException.
            if (!(Data is System.DBNull))
                Data_tmp = (object[])Data;
            else
            {
                // DBNull becomes the one-element array {""}.
                Data_tmp = new object[1];
                Data_tmp[0] = "";
            }
            try
            {

                return com.AS_DataRequest(ProviderName, Data_tmp);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Here only CommunicationException reconnects and retries.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Data_tmp);
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried; the caller gets the type name followed by the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        [return: MarshalAs(UnmanagedType.Struct)]
        public object AS_GetProviderNames()
        {
            try
            {
                // Same pattern as AS_DataRequest: reconnect and retry once on
                // CommunicationException, report timeouts with the inactivity message.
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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        [return: MarshalAs(UnmanagedType.Struct)]
        public object AS_GetParams(string ProviderName, [In, MarshalAs(UnmanagedType.Struct)] ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so the caller sees any value the service
                // returns in it.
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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        [return: MarshalAs(UnmanagedType.Struct)]
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, [In, MarshalAs(UnmanagedType.Struct)] ref object OwnerData)
        {
            try
            {
                // Row is sent unchanged, with no DBNull or array adaptation.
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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, [In, MarshalAs(UnmanagedType.Struct)] ref object Params, [In, MarshalAs(UnmanagedType.Struct)] ref object OwnerData)
        {
            try
            {
                // AS_Execute never reconnects; every failure becomes a COMException.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike the other handlers, this one reports the communication error's own
                // message without the type name.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor; no channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public AppServerComBridge()
        {
        }
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Each call replaces com with a new channel; the contract requires a session, so a new
            // channel means a new server session, which is why InicializaServer logs in again
            // after calling this.
            com = new ServiceWrapper<IKNmRhecaWCF>(host, port).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {
                // Stored before the call, so the input is kept for later replays even if this
                // login fails.
                g_data_in = p_data_in;
                object[] tmp_data_out;
                // p_data_in must be an object array; otherwise the InvalidCastException becomes a
                // COMException carrying only its message.
                int ret = com.ProgramLogin((object[])p_data_in, out tmp_data_out, out p_txtError);
                p_data_out = tmp_data_out;
                return ret;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure does not throw: the method returns 0 with a boxed 0 as
                // output and the error text, so a login replayed by InicializaServer does not
                // raise an exception at this point.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }//ProgramLogin

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] tmp_pDataIN;
            // DBNull is sent as the one-element array {""}; any other value must be an object
            // array.
            if (pDataIN is System.DBNull)
            {
                tmp_pDataIN = new object[1];
                tmp_pDataIN[0] = "";
            }
            else
            {
                tmp_pDataIN = (object[])pDataIN;
            }
            try
            {
                object[] tmp_pDataOUT;
                int ret = com.Generic(tmp_pDataIN, out tmp_pDataOUT);
                pDataOUT = tmp_pDataOUT;
                return ret;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects; communication and timeout failures both yield the type
                // name followed by the inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #region  IDisposable Members

        /// <summary>
        /// Close the communication channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
                // the proxy is cast to IClientChannel to reach its state.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

        #endregion IDisposable Members

        #region "Método Usuarios conectados"
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's current date and time.
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ex)
            {
                // Handlers in this region put two spaces between the type name and the text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] tmp_pDataOUT;
                // The cast sits inside the try, so a non-array argument becomes a COMException
                // with the type name.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out tmp_pDataOUT);
                pDataOUT = tmp_pDataOUT;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // Returns the service's integer result unchanged.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // pDataIN must be an object array, as in GenerarRMT.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] tmp_pDataOUT;
                // pStError carries the service's error text; the returned integer is passed to the
                // caller unchanged.
                int ret_val = com.EjecutarSQL((object[])pDataIN, out tmp_pDataOUT, out pStError);
                pDataOUT = tmp_pDataOUT;
                return ret_val;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // EjecutarSQL reconnects and retries once on both communication and timeout
                // failures, like AS_ApplyUpdates and AS_GetRecords.
                InicializaServer();
                object[] tmp_pDataOUT;
                int ret_val = com.EjecutarSQL((object[])pDataIN, out tmp_pDataOUT, out pStError);
                pDataOUT = tmp_pDataOUT;
                return ret_val;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] tmp_pDataOUT;
                int ret_val = com.EjecutarSQL((object[])pDataIN, out tmp_pDataOUT, out pStError);
                pDataOUT = tmp_pDataOUT;
                return ret_val;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion  
    }
}
