/*
 * Exposes a COM-creatable object that forwards each call to a WCF session channel held in com and
 * turns service errors into COMException for the COM client. Set_Appserver must run first to build
 * the channel, and ProgramLogin then records its input in g_data_in; InicializaServer replays both
 * steps with the saved values to rebuild the session. On CommunicationException or
 * TimeoutException some methods call InicializaServer and retry once, some throw a COMException
 * carrying the session-expired Message, and ProgramLogin and Procesar return 0 with the error
 * text. Each try block catches FaultException first because it derives from CommunicationException
 * and would otherwise fall into the reconnect branches.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmGenmgBD
{
    /// <summary>
    /// AutoDual publishes the class's own public members as a dual interface, so late-bound COM
    /// callers reach the AS_ methods of Midas.IAppServer as well as the IKNmGenmg ones under this
    /// ProgId.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("AB876399-EE7D-42D0-B9BC-94B4EDC0808E")]
    [ProgId("KNmGenmgBD.KNmGenmg")]
    public class KNmGenmg : IKNmGenmg, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; a forwarding call made before then raises
        /// NullReferenceException inside its try, which the catch-all clause wraps as a
        /// COMException.
        /// </summary>
        private ServiceReference.IKNmGenmgWCF com;

        //Variables usadas para reconectar con el servidor.
        private Object g_data_in;
        /// <summary>
        /// Receives the output of the login replayed by InicializaServer.
        /// </summary>
        private Object g_data_out;
        /// <summary>
        /// Error text from the replayed login; it becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        private String g_Txterror;
        /// <summary>
        /// g_valueA and g_valueB hold the two Set_Appserver arguments so InicializaServer can build
        /// a fresh channel from the same values.
        /// </summary>
        private String g_valueA;
        private String g_valueB;
        /// <summary>
        /// Session-expired text appended to an exception's type name, e.g.
        /// "System.TimeoutException" followed directly by this text in the AS_ methods and Generic,
        /// or after two spaces in the later methods.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor; no channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public KNmGenmg()
        {
        }

        #region Reconexion

        /// <summary>
        /// Rebuilds the session: a new channel from the saved Set_Appserver values, then a repeat
        /// of the last ProgramLogin with the saved input.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // A result of 1 is treated as a failed login and thrown; a communication or timeout
            // failure during this login makes ProgramLogin return 0, so nothing is thrown here and
            // the caller's retry runs on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        #endregion

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object results = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is returned as DBNull.Value, which COM interop marshals as a
                // VT_NULL variant rather than VT_EMPTY.
                if (results == null) return DBNull.Value;
                return results;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException)
            {
                // Reconnect and retry once with the same arguments; an exception thrown by this
                // retry is not caught by the sibling catch clauses, so it leaves the method as it
                // is, without COMException wrapping.
                InicializaServer();
                object results = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (results == null) return DBNull.Value;
                return results;
            }
            catch (TimeoutException)
            {
                // Timeouts get the same single reconnect and retry as communication failures in
                // this method.
                InicializaServer();
                object results = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (results == null) return DBNull.Value;
                return results;
            }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string and a DBNull Params as "" before the
            // array is shaped.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = ""; //Se reemplaza el objeto nulo por un vacio

            object[] parms = null;
            // The contract takes object[]: an array passes through as is and any other value is
            // wrapped, e.g. Params = 5 becomes {5} and DBNull becomes {""}.
            if (Params is object[])
                parms = (object[])Params;
            else
            {
                parms = new object[1];
                parms[0] = Params;
            }
            try
            {
                object dataResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                // On success Params is always handed back to the caller as "", whatever the
                // service wrote into parms.
                Params = "";
                return dataResult;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException)
            {
                // The retry reuses parms built before the try, so it sends the same shaped
                // parameters as the failed attempt.
                InicializaServer();
                object dataResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                Params = "";
                return dataResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object dataResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                Params = "";
                return dataResult;
            }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parms = null;
            // Any value other than DBNull must already be an object[] (null passes through as
            // null); this cast sits outside the try, so a non-array value raises
            // InvalidCastException directly. DBNull is sent as {""}.
            if (!(Data is DBNull))
                parms = (object[])Data;
            else
            {
                parms = new object[1];
                parms[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, parms);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException)
            {
                // Only a communication failure triggers reconnect and retry here; a timeout is
                // reported as a COMException with the session-expired text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parms);
            }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Same policy as AS_DataRequest: one retry after a communication failure, none
                // after a timeout.
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException)
            {
                // The ref OwnerData is passed again on the retry with whatever value it holds
                // after the failed attempt.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// No branch retries: a communication failure surfaces with its own message, a timeout with
        /// the session-expired text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        #endregion

        #region "Funciones"

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast so InicializaServer can replay exactly this login; it
                // stays saved even if this login then fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[] or null; another type throws InvalidCastException,
                // which the last catch wraps as COMException.
                object[] param_in = (object[])p_data_in;

                object[] param_out;
                // The service's integer result is passed through unchanged, and InicializaServer
                // treats 1 as failure; communication and timeout failures do not throw but return
                // 0 with p_data_out set to a boxed 0 and the exception message in p_txtError.
                int result = com.ProgramLogin(param_in, out param_out, out p_txtError);
                p_data_out = param_out;
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (TimeoutException ex) { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }


        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] param;
            // DBNull is sent as {""}; any other input must be an object[], and this cast runs
            // outside the try.
            if (pDataIN is DBNull)
            {
                param = new object[1];
                param[0] = "";
            }
            else
                param = (object[])pDataIN;

            try
            {
                Object[] pOutData;

                // No reconnect in this method: both communication and timeout failures throw a
                // COMException with the session-expired text.
                int intRetorna = com.Generic(param, out pOutData);
                pDataOUT = pOutData;

                return intRetorna;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); } //Fires when the Service throws an exception
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + Message); } //communication problem, the proxy could not communicate with the service
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); } //catches time out errors.
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The service's DateTime is returned unchanged; every failure is rethrown as
                // COMException and none is retried.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); } //Fires when the Service throws an exception
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //communication problem, the proxy could not communicate with the service
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //catches time out errors.
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // There is no return value, so a failure is visible to the caller only as a
                // COMException.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); } //Fires when the Service throws an exception
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //communication problem, the proxy could not communicate with the service
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //catches time out errors.
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]; the array the service returns in pFilN is
                // handed back boxed in pDataOUT.
                object[] param = (object[])pArrPrograma;

                object[] pFilN;

                com.BuscarPathProgramaArreglo(param, pStParams, pStTipUsua, pStCodUsua, out pFilN);
                pDataOUT = pFilN;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); } //Fires when the Service throws an exception
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //communication problem, the proxy could not communicate with the service
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //catches time out errors.
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a non-array input reaches the caller as a
                // COMException whose text starts with the InvalidCastException type name.
                object[] param = (object[])pDataIN;

                return com.GenerarRMT(param);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); } //Fires when the Service throws an exception
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //communication problem, the proxy could not communicate with the service
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //catches time out errors.
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] param = (object[])pDataIN;

                // The call reports nothing back; success is known only from the absence of a
                // COMException.
                com.AsignaEmpresa(param);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); } //Fires when the Service throws an exception
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //communication problem, the proxy could not communicate with the service
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //catches time out errors.
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] param = (object[])pDataIN;
                object[] pMatriz;

                // pStError comes straight from the service and the int result is returned
                // unchanged.
                int intRetorna = com.EjecutarSQL(param, out pMatriz, out pStError);

                pDataOUT = pMatriz;
                return intRetorna;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); } //Fires when the Service throws an exception
            catch (CommunicationException) 
            {
                // Reconnect, rebuild the call from pDataIN and retry once; the out values come
                // only from the retry, and an exception raised by it escapes without wrapping.
                InicializaServer(); 
                object[] param = (object[])pDataIN;
                object[] pMatriz;
                int intRetorna = com.EjecutarSQL(param, out pMatriz, out pStError);
                pDataOUT = pMatriz;
                return intRetorna;
            } //communication problem, the proxy could not communicate with the service
            catch (TimeoutException) 
            {
                InicializaServer();
                object[] param = (object[])pDataIN;
                object[] pMatriz;
                int intRetorna = com.EjecutarSQL(param, out pMatriz, out pStError);
                pDataOUT = pMatriz;
                return intRetorna;
            } //catches time out errors.
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            // Unlike EjecutarSQL and Progreso, a communication or timeout failure is not retried
            // here: the method returns 0 with pDataOut set to a boxed 0 and the exception message
            // in pStError.
            try
            {
                object[] param = (object[])pDataIn;
                Object[] pDataOutT;

                int intRetorna = com.Procesar(param, out pDataOutT, out pStError);
                pDataOut = pDataOutT;

                return intRetorna;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); } //Fires when the Service throws an exception
            catch (CommunicationException ex) { pDataOut = 0; pStError = ex.Message; return 0; } //communication problem, the proxy could not communicate with the service
            catch (TimeoutException ex) { pDataOut = 0; pStError = ex.Message; return 0; } //catches time out errors.
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] param = (object[])pDataIn;
                Object[] pDataOutT;

                int intRetorna = com.Progreso(param, out pDataOutT, out pStError);
                pDataOut = pDataOutT;

                return intRetorna;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); } //Fires when the Service throws an exception
            catch (CommunicationException) 
            {
                // Same single reconnect and retry as EjecutarSQL, for both communication and
                // timeout failures.
                InicializaServer();
                object[] param = (object[])pDataIn;
                Object[] pDataOutT;
                int intRetorna = com.Progreso(param, out pDataOutT, out pStError);
                pDataOut = pDataOutT;
                return intRetorna;
            } //communication problem, the proxy could not communicate with the service
            catch (TimeoutException) 
            {
                InicializaServer();
                object[] param = (object[])pDataIn;
                Object[] pDataOutT;
                int intRetorna = com.Progreso(param, out pDataOutT, out pStError);
                pDataOut = pDataOutT;
                return intRetorna;
            } //catches time out errors.
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public int EjecutarCmd(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                // No retry: communication and timeout failures throw a COMException with the
                // session-expired text instead of returning a code.
                object[] param = (object[])pDataIn;
                Object[] pDataOutT;

                int intRetorna = com.EjecutarCmd(param, out pDataOutT, out pStError);
                pDataOut = pDataOutT;

                return intRetorna;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); } //Fires when the Service throws an exception
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //communication problem, the proxy could not communicate with the service
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message); } //catches time out errors.
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        #endregion

        #region Conexion
        /// <summary>
        /// The channel comes from ServiceWrapper built from these two values, which are saved for
        /// InicializaServer. The previous channel is aborted, since it may have lost its connection.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            // Stored before the channel is built, so if creation below throws, a later
            // InicializaServer still uses these values.
            g_valueA = valueA;
            g_valueB = valueB;
            // Abort rather than Close: Close on a faulted channel throws, while Abort discards it
            // at once.
            if (com != null) { ((IClientChannel)com).Abort(); }
            // The channel is later cast to IClientChannel and ICommunicationObject, so
            // ServiceWrapper's Channel must be a WCF proxy that implements both.
            com = new ServiceWrapper<ServiceReference.IKNmGenmgWCF>(valueA, valueB).Channel;
            ((ICommunicationObject)com).Faulted += OnChannelFaulted;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel can only be aborted, since Close would throw; only a channel
                // in any other state gets the graceful Close.
                if (((IClientChannel)com).State == CommunicationState.Faulted) { ((IClientChannel)com).Abort(); }
                else { ((IClientChannel)com).Close(); }
            }
        }
        #endregion

    }
}
