/*
 * Adapts a session-bound WCF channel for COM callers, forwarding each method of the COM interface
 * and of IAppServer to the service operation of the same name. Set_Appserver must run first,
 * because it builds the channel held in com and saves the server and port. ProgramLogin keeps its
 * input so that InicializaServer can rebuild the channel and log in again with it. After a
 * CommunicationException several methods, and after a TimeoutException a few, reconnect this way
 * and retry the call once. Other failures come back as COMException text built from the exception
 * type name, the message, or an inactivity notice.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KGnPaitmBD.ServiceReference;

namespace KGnPaitmBD
{
    /// <summary>
    /// Interfaz para uso COM del contrato WCF
    /// </summary>
    [ComVisible(true)]
    [ProgId("KGnPaitmBD.KGnPaitm")]
    [Guid("32D44319-E6E6-4887-A5FD-EC310E7BBA30")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KGnPaitm : IKGnPaitm, IAppServer, IDisposable
    {
        /// <summary>
        /// Set only by Set_Appserver and null before it, so a forwarding call made earlier fails
        /// with a NullReferenceException, which the general catch turns into a COMException.
        /// </summary>
        private IKGnPaitmWCF com;
        /// <summary>
        /// Input of the latest ProgramLogin call, replayed by InicializaServer after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the replayed login; InicializaServer reads only the error text.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port from the latest Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Appended after the exception type name when a call times out and, in several methods,
        /// when communication fails, so the COM caller sees a request to log in again instead of
        /// transport details.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Does nothing; the object has no channel until Set_Appserver is called.
        /// </summary>
        public KGnPaitm()
        {
        }

        /// <summary>
        /// Reconnects after a dropped or timed-out session so the caller can retry on a fresh
        /// channel.
        /// </summary>
        private void InicializaServer()
        {
            // Replaces com with a new channel to the saved server and port; a new session has no
            // login, so the login is repeated next.
            Set_Appserver(g_servidor, g_puerto);
            // ProgramLogin returns 0 instead of throwing when communication fails or times out, so
            // only a status of 1 reported by the service stops the reconnect here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region COM
        /// <summary>
        /// Stores the values before building the channel, so that InicializaServer can later
        /// rebuild it from them.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // The previous channel is aborted, so a reconnect or a second call leaves no session
            // open behind it.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new KactusDiscovery.ServiceWrapper<IKGnPaitmWCF>(servidor, puerto).Channel;
        }
        #endregion COM

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws;
                // otherwise Close ends the session gracefully.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion IDisposable Members

        /// <summary>
        /// Forwards an update delta to the service; connection loss and timeout are both retried
        /// once after a reconnect.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
                                      out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,
                                                 ref OwnerData);
                // A null result goes back as DBNull.Value, which COM receives as a Null variant.
                if (obj == null)
                {
                    return DBNull.Value;
                }
                return obj;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of that one; if it did not, a service-side error would set off a reconnect
                // and a retry.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and logs in again, then repeats the same request once over the new
                // channel.
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,
                                                 ref OwnerData);
                if (obj == null)
                {
                    return DBNull.Value;
                }
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,
                                                 ref OwnerData);
                if (obj == null)
                {
                    return DBNull.Value;
                }
                return obj;
            }
            catch (Exception ex)
            {
                // The type name and the message are joined with no separator, e.g.
                // "System.InvalidCastExceptionSpecified cast is not valid."
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a record fetch; the service contract takes parameters as object[], so Params is
        /// normalized into an array first.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
                                    int Options, string CommandText, ref object Params,
                                    ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull is replaced first, so it ends up wrapped as { "" }; any other non-array value
            // such as 5 becomes { 5 }, and an existing object[] passes through as it is.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] ps;
            if (Params is object[])
            {
                ps = (object[])Params;
            }
            else
            {
                ps = new object[1];
                ps[0] = Params;
            }
            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                               CommandText, ref ps, ref OwnerData);
                // Values the service returns through ps reach the caller in Params.
                Params = ps;
                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                               CommandText, ref ps, ref OwnerData);
                // As in the first attempt, the array the service returned is copied back into
                // Params.
                Params = ps;
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                                               CommandText, ref ps, ref OwnerData);
                Params = ps;
                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A non-DBNull Data must already be an object[]; DBNull is sent as { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] ps;

            if (!(Data is DBNull))
            {
                ps = (object[])Data;
            }
            else
            {
                ps = new object[1];
                ps[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, ps);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only connection loss is retried here; a timeout is reported with the inactivity
                // message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ps);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same forwarding as AS_DataRequest: retry once after a reconnect when communication
        /// fails, inactivity message when a call times out.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards OwnerData by ref, so changes made by the service reach the caller; the retry
        /// passes the same reference.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the row request unchanged, with the same retry and error mapping as
        /// AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType,
                                    ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication failure is rethrown with its message, and a timeout is
        /// reported with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params,
                               ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in on the current channel and returns the service's status code; InicializaServer
        /// also calls it to repeat the login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so the input stays available for a later reconnect even
                // if this login fails.
                g_data_in = p_data_in;
                // The input must be an object[]; any other value throws InvalidCastException,
                // which is reported as a COMException.
                object[] dIn = (object[])p_data_in;
                object[] dOut;
                int x = com.ProgramLogin(dIn, out dOut, out p_txtError);
                p_data_out = dOut;
                return x;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication and timeout failures don't throw: they return 0, with the
                // exception message in p_txtError and a boxed 0 in p_data_out.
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
        }

        /// <summary>
        /// Sends an argument array to the service operation of the same name and returns its
        /// status; DBNull input is sent as { "" }.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dIn;
            if (pDataIN is DBNull)
            {
                dIn = new object[1];
                dIn[0] = "";
            }
            else
            {
                dIn = (object[])pDataIN;
            }
            try
            {
                object[] dOut;
                int x = com.Generic(dIn, out dOut);
                pDataOUT = dOut;
                return x;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects; both communication failure and timeout report the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From here on, each method forwards without retrying and puts two spaces between the type
        /// name and the text of the COMException.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts the program array, forwards it with the string arguments and returns the service's
        /// output array through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
                                              string pStTipUsua, string pStCodUsua,
                                              out object pDataOUT)
        {
            try
            {
                object[] dIn = (object[])pArrPrograma;
                object[] dOut;
                com.BuscarPathProgramaArreglo(dIn, pStParams, pStTipUsua, pStCodUsua,
                                              out dOut);
                pDataOUT = dOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's int result for the given object[] input unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] dIn = (object[])pDataIN;
                return com.GenerarRMT(dIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the object[] input; the service returns nothing, so only failures reach the
        /// caller.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] dIn = (object[])pDataIN;
                com.AsignaEmpresa(dIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the request on the service and returns its status, with the output array and error
        /// text as out values; connection loss and timeout are retried once.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dIn = (object[])pDataIN;
                object[] dOut;
                int x = com.EjecutarSQL(dIn, out dOut, out pStError);
                pDataOUT = dOut;
                return x;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] dOut;
                // The array cast in the try block is not in scope here, so pDataIN is cast again
                // for the retry.
                object[] dIn = (object[])pDataIN;
                int x = com.EjecutarSQL(dIn, out dOut, out pStError);
                pDataOUT = dOut;
                return x;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] dOut;
                object[] dIn = (object[])pDataIN;
                int x = com.EjecutarSQL(dIn, out dOut, out pStError);
                pDataOUT = dOut;
                return x;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

    }
}
