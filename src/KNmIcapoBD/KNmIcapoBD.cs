/*
 * Exposes a remote WCF service to COM clients. KNmIcapo forwards each call to the channel held in
 * com, covering both the IKNmIcapo methods and the AS_ provider methods, and turns service errors
 * into COMException. Callers must call Set_Appserver first to build the channel, then
 * ProgramLogin. ProgramLogin's input is kept so that InicializaServer can rebuild the channel and
 * log in again with the same host, port and data. Several methods catch CommunicationException,
 * run InicializaServer and repeat the call once; the others report the failure as a COMException
 * carrying the exception type and the fixed Message text.
 */
using System;
using System.ServiceModel;
using KNmIcapoBD.ServiceReference;
using KactusDiscovery;
using Midas;
using System.Runtime.InteropServices;

namespace KNmIcapoBD
{
    /// <summary>
    /// COM-visible contract with a fixed interface GUID; the AS_ methods are not declared here and
    /// reach COM clients through the class's AutoDual class interface.
    /// </summary>
    [Guid("B2A76CB5-FD35-4CD1-9CDC-F17A6DB5CAAA")]
    [ComVisible(true)]
    public interface IKNmIcapo
    {
        void Set_Appserver(string host, string port);
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// COM-creatable class registered under the given ProgId; AutoDual generates a dual class
    /// interface over all its public members, so COM clients can bind both early and late.
    /// </summary>
    [Guid("AB2FB4ED-30E5-4C9D-B548-C25260C22A07")]
    [ProgId("KNmIcapoBD.KNmIcapo")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmIcapo : IKNmIcapo,
                                IAppServer,
                                IDisposable
    {
        /// <summary>
        /// WCF channel proxy, null until Set_Appserver runs; any earlier call hits a
        /// NullReferenceException inside its try, which the catch-all turns into a COMException
        /// whose text starts with that type name.
        /// </summary>
        IKNmIcapoWCF com;
        /// <summary>
        /// Fixed text appended to COMException messages for timeouts and for communication failures
        /// that are not retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input from the last ProgramLogin call, replayed by InicializaServer; g_data_out
        /// and g_Txterror receive that replay's outputs and are not read anywhere else.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Rebuilds the channel and logs in again with the saved host, port and login data. Only a
        /// return of 1 from ProgramLogin counts as failure; because ProgramLogin returns 0 after a
        /// communication or timeout error, such errors here do not throw, and the caller's retry
        /// then runs on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }

        }

        #region Metodos Publicos

        /// <summary>
        /// Public parameterless constructor needed for COM activation; no channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KNmIcapo()
        {

        }

        /// <summary>
        /// Forwards the update delta; a null reply is returned as DBNull.Value so COM callers
        /// receive DBNull rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref object OwnerData)
        {
            try
            {
                object resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (resp == null) ? DBNull.Value : resp;
            }
            catch (FaultException fault)
            {
                // Service faults pass their own message through; this catch must stay before the
                // CommunicationException one, which FaultException derives from, or faults would
                // trigger a reconnect and retry.
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call once; the retry sits outside any try, so a
                // second failure propagates as the raw exception rather than a COMException.
                InicializaServer();
                object resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (resp == null) ? DBNull.Value : resp;
            }
            catch (TimeoutException e)
            {
                // On timeout the channel is rebuilt for later calls, but the current update is not
                // repeated and the caller gets the error.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }


        public object AS_GetRecords(string ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, string CommandText, ref object Params, ref object OwnerData)
        {


            // Normalizes the COM inputs into what the service contract expects: a non-null command
            // text and an object[] of parameters.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull parameter becomes an empty string, which the next step wraps: Params =
            // DBNull gives Parametro = { "" }, Params = 5 gives { 5 }, and an object[] is passed
            // as is.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] Parametro;
            if (Params is object[])
            {
                Parametro = (object[])Params;
            }
            else
            {
                Parametro = new object[1];
                Parametro[0] = Params;
            }

            try
            {
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametro, ref OwnerData);
                // Params is reset to an empty string after every successful call, so the ref value
                // the caller gets back is never the array the service returned in Parametro.
                Params = "";
                return resp;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametro, ref OwnerData);
                Params = "";
                return resp;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here is retried exactly like a communication
                // failure, after a reconnect.
                InicializaServer();
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametro, ref OwnerData);
                Params = "";
                return resp;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] Parametro;
            if (!(Data is System.DBNull))
            {
                // A non-DBNull Data must already be an object[]; this cast is outside the try, so
                // any other type throws InvalidCastException directly instead of a COMException.
                Parametro = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                Parametro = new object[1];
                Parametro[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Parametro);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Parametro);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Communication failures reconnect and retry once; timeouts and other errors become
        /// COMException. AS_GetParams and AS_RowRequest follow the same pattern.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by ref to the service, so the caller sees whatever value the service
        /// sends back in it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, Int32 RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The only AS_ method that never reconnects: a communication failure is reported with its
        /// own message and is not retried.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Stores host and port for InicializaServer, then replaces com with the Channel of a new
        /// ServiceWrapper built from them.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<IKNmIcapoWCF>(host, port).Channel;

        }

        /// <summary>
        /// Saves the input for later re-logins before casting it, so the value is kept even when
        /// the call fails. The input must be an object[]; any other type raises
        /// InvalidCastException, which the catch-all rethrows as a COMException.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] InputParams = (object[])p_data_in;
                object[] data_out;
                Int32 retu = com.ProgramLogin(InputParams, out data_out, out p_txtError);
                p_data_out = data_out;
                return retu;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                // Communication and timeout failures do not throw. They return 0, with the
                // exception message in p_txtError and a boxed 0 in p_data_out, which lets
                // InicializaServer continue without raising.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] Parametros;
            // DBNull input is sent as { "" }; any other value must be an object[], and the cast is
            // outside the try, so a wrong type throws InvalidCastException past the handlers
            // below.
            if (pDataIN is System.DBNull)
            {
                Parametros = new object[1];
                Parametros[0] = "";
            }
            else
            {
                Parametros = (object[])pDataIN;
            }

            try
            {
                object[] data_out;
                Int32 retu = com.Generic(Parametros, out data_out);
                pDataOUT = data_out;
                return retu;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                    // No reconnect here: a lost connection is reported as the exception type name
                    // followed by the fixed Message text.
                    throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + Message);
          
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime. This and the following methods share one pattern: no
        /// retry, and a double space between the exception type name and the message text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]; the service's output array is handed back as
                // an object through pDataOUT.
                object[] InputParams = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(InputParams, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                object[] InputParams = (object[])pDataIN;
                // The service's integer result is returned unchanged to the COM caller.
                return com.GenerarRMT(InputParams);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] InputParams = (object[])pDataIN;
                com.AsignaEmpresa(InputParams);
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast is inside the try, so a wrong input type is reported through the
                // catch-all as a COMException.
                object[] Parametros = (object[])pDataIN;
                object[] data_out;
                Int32 retu = com.EjecutarSQL(Parametros, out data_out, out pStError);
                pDataOUT = data_out;
                return retu;
            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Repeats the cast and call once on the rebuilt channel; a failure in this retry
                // propagates as the raw exception.
                InicializaServer();
                object[] Parametros = (object[])pDataIN;
                object[] data_out;
                Int32 retu = com.EjecutarSQL(Parametros, out data_out, out pStError);
                pDataOUT = data_out;
                return retu;
            }
            catch (TimeoutException te)
            {     
                // A timeout rebuilds the channel for later calls but does not repeat the SQL; the
                // error goes back to the caller.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        #region DISPOSE
        /// <summary>
        /// Closes the channel gracefully, but aborts it when Faulted, because Close on a faulted
        /// WCF channel throws. Does nothing if Set_Appserver was never called, and com is not
        /// cleared afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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

        #endregion

        void OnChannelFaulted(object sender, EventArgs e) { }
    }
}
