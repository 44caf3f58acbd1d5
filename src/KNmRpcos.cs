/*
 * Bridges COM clients to a WCF service. Each IAppServer and IKNmRpcos call turns its variant
 * arguments into object arrays where needed and forwards them over the channel held in com.
 * Set_Appserver must run before any other call to create that channel, and ProgramLogin records
 * its input in g_data_in; InicializaServer replays both to rebuild and re-authenticate the
 * session. Server faults become COMExceptions carrying the server message. Communication errors on
 * several calls trigger one reconnect and retry, timeouts mostly surface as COMExceptions carrying
 * MensajeInactividad, and Dispose closes or aborts the channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;

namespace KNmRpcosBD
{
    /// <summary>
    /// Exposed to COM with a fixed class GUID and ProgId; AutoDual generates a dual class
    /// interface, so all public members of the class, the IAppServer ones included, are reachable
    /// through it.
    /// </summary>
    [Guid("CF2C242B-B879-4297-A1A0-047B76BAD2F0"), ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmRpcosBD.KNmRpcos")]
    public class KNmRpcos : IKNmRpcos, IAppServer, IDisposable
    {
        #region IAppServer Members

        /// <summary>
        /// Forwards a delta to the server. A null result is returned as DBNull.Value, which COM
        /// interop passes as a null variant instead of an empty one.
        /// </summary>
        public Object AS_ApplyUpdates(System.String ProviderName, System.Object Delta, System.Int32 MaxErrors, out System.Int32 ErrorCount, ref System.Object OwnerData)
        {

            try
            {
                Object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;

            }
            catch (System.ServiceModel.FaultException e)
            {

                // FaultException derives from CommunicationException, so this clause must stay
                // before the CommunicationException one; otherwise server faults would trigger a
                // reconnect and resend.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel, logs in again with the stored login data, then resends the
                // delta once. An exception from this retry or from InicializaServer leaves the
                // method unconverted, because sibling catch clauses do not handle exceptions
                // thrown inside a catch block.
                InicializaServer();
                Object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;

            }
            catch (TimeoutException te)
            {
                // The server may already have applied the changes, so they are not sent again:
                // the channel is rebuilt for the next call and the timeout is reported.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                // Type name and message are joined with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Normalizes the variant arguments before calling the server, so the call always receives
        /// a string command text and an object array of parameters.
        /// </summary>
        public Object AS_GetRecords(System.String ProviderName, System.Int32 Count, out System.Int32 RecsOut, System.Int32 Options, System.String CommandText, ref System.Object Params, ref System.Object OwnerData)
        {

            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull parameter list ends up as a one-element array holding an empty string:
            // DBNull becomes "" here, and the else branch below wraps it.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            Object[] ListP;
            // An array is sent as is; any other single value is wrapped, e.g. 5 becomes { 5 }.
            if (Params is Object[])
            {
                ListP = (Object[])Params;
            }
            else
            {
                ListP = new Object[1];
                ListP[0] = Params;
            }

            try
            {
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ListP, ref OwnerData);
                // The caller's Params is reset to "" after every successful call, so values the
                // server writes back into ListP are not passed on, while OwnerData does flow back.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ListP, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also rebuilds the session and repeats the
                // read once, returning that second result.
                InicializaServer();
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ListP, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Data must be DBNull or an object array.
        /// </summary>
        public Object AS_DataRequest(System.String ProviderName, System.Object Data)
        {


            Object[] ListP;
            if (!(Data is System.DBNull))
            {
                // This cast runs before the try block, so a non-array value raises
                // InvalidCastException directly rather than a COMException.
                ListP = (Object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                ListP = new Object[1];
                ListP[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, ListP);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The rebuild and resend happen once, reusing ListP as built above.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ListP);
            }
            catch (TimeoutException te)
            {
                // A timeout is reported without rebuilding the channel or retrying.
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same pattern as the other reads: one reconnect and retry on a communication error, no
        /// retry on timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public Object AS_GetParams(System.String ProviderName, ref System.Object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so whatever the server returns in it reaches
                // the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public Object AS_RowRequest(System.String ProviderName, System.Object Row, System.Int32 RequestType, ref System.Object OwnerData)
        {
            try
            {
                // Row and RequestType are forwarded untouched; no DBNull or array conversion
                // happens here.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Has no retry path: communication errors and timeouts both come back as COMExceptions,
        /// the former with only the exception message.
        /// </summary>
        public void AS_Execute(System.String ProviderName, System.String CommandText, ref System.Object Params, ref System.Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region IKNmRpcos Members
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so InicializaServer can later replay this
                // exact login input; it is kept even if this login then fails.
                g_data_in = p_data_in;
                // p_data_in must be an object array; otherwise the cast fails and the general
                // catch turns it into a COMException with only the message.
                Object[] ListIN = (Object[])p_data_in;
                Object[] ListOUT;

                int i = com.ProgramLogin(ListIN, out ListOUT, out p_txtError);
                p_data_out = ListOUT;
                return i;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Communication errors and timeouts are not thrown: the method returns 0, sets
                // p_data_out to a boxed 0 and puts the exception message in p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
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
        /// <summary>
        /// DBNull input is sent as { "" }; any other value must be an object array, and that cast
        /// happens outside the try block, so a wrong type throws InvalidCastException unconverted.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] ListIN;

            if (pDataIN is System.DBNull)
            {
                ListIN = new Object[1];
                ListIN[0] = "";
            }
            else
            {
                ListIN = (Object[])pDataIN;
            }

            try
            {
                Object[] ListOUT;
                int i = com.Generic(ListIN, out ListOUT);
                pDataOUT = ListOUT;
                return i;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // No reconnect is attempted here; the caller gets the exception type name followed
                // by the inactivity message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // From this method on, messages separate the type name from the text with two
                // spaces.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeInactividad);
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
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// pArrPrograma must be an object array; the cast is inside the try block, so a wrong type
        /// becomes a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] ListIN = (Object[])pArrPrograma;
                Object[] ListOut;

                com.BuscarPathProgramaArreglo(ListIN, pStParams, pStTipUsua, pStCodUsua, out ListOut);
                pDataOUT = ListOut;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] ListIN = (Object[])pDataIN;

                // The server's integer result is returned unchanged.
                return com.GenerarRMT(ListIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // Same cast rule as above: a non-array input is reported as a COMException.
                Object[] ListIN = (Object[])pDataIN;
                com.AsignaEmpresa(ListIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Runs SQL on the server with the same array conversion as the other calls, passing the
        /// server's error text back through pStError.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                Object[] ListIN = (Object[])pDataIN;
                Object[] ListOUT;
                int resultado = com.EjecutarSQL(ListIN, out ListOUT, out pStError);
                pDataOUT = ListOUT;
                return resultado;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After a communication error the session is rebuilt and the statement sent once
                // more.
                InicializaServer();
                // The cast is repeated because ListIN from the try block is out of scope in this
                // catch.
                Object[] ListIN = (Object[])pDataIN;
                Object[] ListOUT;
                int resultado = com.EjecutarSQL(ListIN, out ListOUT, out pStError);
                pDataOUT = ListOUT;
                return resultado;
            }
            catch (TimeoutException te)
            {
                // The statement may already have run on the server, so it is not executed again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + MensajeInactividad);
            }

            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        //          Declaración de Variables Globales
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs; a call made before that dereferences null inside its try
        /// block, and the resulting NullReferenceException reaches the caller as a COMException
        /// from the general catch.
        /// </summary>
        private KNmRpcosBD.ServiceReference.IKNmRpcosWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, replayed by InicializaServer.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Targets for the replayed login's outputs; g_Txterror becomes the COMException message if
        /// that login returns 1.
        /// </summary>
        Object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        string g_valueA;
        string g_valueB;
        /// <summary>
        /// COM creates the object through this public parameterless constructor; no channel exists
        /// until Set_Appserver is called.
        /// </summary>
        public KNmRpcos()
        {
        }
        
        /// <summary>
        /// Re-establishes the session after a communication failure: first a new channel from the
        /// saved endpoint values, then the saved login over it.
        /// </summary>
        private void InicializaServer() 
        {
            Set_Appserver(g_valueA, g_valueB);
            // Only a return of 1 counts as failure; ProgramLogin's own handling of communication
            // errors and timeouts returns 0, which passes this check.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // Ends the retry that called InicializaServer, with the login's error text as the
                // COM error.
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The endpoint values are kept so InicializaServer can rebuild the same channel later.
        /// Calling this again aborts the previous channel before replacing com.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            com = new KactusDiscovery.ServiceWrapper<KNmRpcosBD.ServiceReference.IKNmRpcosWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }
        #region IDisposable Members
        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; any other
        /// state gets a graceful Close.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
        #endregion
    }
}
