/*
 * Exposes a remote service to COM clients: KNmInyre implements IKNmInyre and Midas.IAppServer by
 * forwarding each call to a ServiceReference.IKNmInyreWCF channel. Along the way it turns
 * COM-style arguments such as DBNull and untyped objects into the object[] shapes that contract
 * expects. Set_Appserver must run first to build the channel, and ProgramLogin keeps its input so
 * that a lost session can be rebuilt. On a CommunicationException, and in some methods also on a
 * TimeoutException, InicializaServer replays Set_Appserver and ProgramLogin with the stored host,
 * port and login data, and the call is then repeated once. Most other failures reach the caller as
 * a COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KNmInyreBD
{
    // interface ... apunta a métodos de la clase KNmInyre
    [ComVisible(true)]
    [Guid("8CD01CFA-DCE8-401C-BD6C-0005870B57E3")]
    public interface IKNmInyre
    {
        /// <summary>
        /// COM callers are expected to call Set_Appserver and then ProgramLogin before the rest,
        /// because those two calls create the channel and store what the class needs to reconnect.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        /// <summary>
        /// Object parameters arrive from COM untyped; the class casts them to object[] or wraps
        /// them before sending, since the service contract takes arrays.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT); 
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT); 
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN); 
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    // clase KNmInyre que contiene los métodos a los que apunta la interface IKNmInyre
    [ComVisible(true)]
    [Guid("228486A3-5198-42C2-AF20-C3797AC2B7D5")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmInyreBD.KNmInyre")]

    public class KNmInyre : IKNmInyre, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Created by Set_Appserver and null until then, so an earlier call fails with a
        /// NullReferenceException, which the catch-all handlers turn into a COMException.
        /// </summary>
        private ServiceReference.IKNmInyreWCF com;
        /// <summary>
        /// Login input kept by ProgramLogin so that InicializaServer can send the same login again
        /// on a new channel.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receive the output and error text of a login replayed by InicializaServer; g_Txterror
        /// becomes the COMException message when that login returns 1.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port last passed to Set_Appserver, reused when the channel is rebuilt.
        /// </summary>
        private string g_host;
        private string g_port;

		/// <summary>
		/// Parameterless so COM can create the object through its ProgId; it opens no connection,
		/// which is left to Set_Appserver.
		/// </summary>
		public KNmInyre()
		{
		}

        /************************************************************/

		private void InicializaServer()
		{
			// The channel is rebuilt first, aborting the old one, because the login below must
			// travel over the new channel.
			this.Set_Appserver(g_host, g_port);
			// Only a result of 1 counts as failure here. If the login itself meets a communication
			// or timeout error, ProgramLogin returns 0 instead of throwing, so nothing is raised
			// and the caller goes on to its retry.
			if(this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
				throw new System.Runtime.InteropServices.COMException(g_Txterror);
		}

        /************************************************************/

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException is caught before CommunicationException because it derives from it;
            // in the other order, faults sent by the service would trigger a reconnect instead of
            // being reported.
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop hands to the caller
                // as a null variant.
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Rebuilds the channel and session, then repeats the update once; an exception
                // from this second attempt is not handled by the catch clauses below and leaves
                // the method as thrown.
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (TimeoutException e)
            {
                // A timeout gets the same single reconnect and retry as a communication failure.
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (Exception e)
            {
                // The full type name is put directly before the message with no separator; for
                // example, a failed cast gives "System.InvalidCastException" followed at once by
                // its text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /************************************************************/

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalises COM input: a null CommandText and a DBNull Params both become empty
            // strings, and the next step wraps the latter into a one-element array.
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = ""; 

            object[] pData;
            // The contract wants object[]: an array is passed through and anything else is
            // wrapped. Params = 5 gives {5}, DBNull gives {""}, and {1, "a"} is sent unchanged.
            if ((Params is object[]) && (!(Params is DBNull)))
                pData = (object[])Params;
            else
            {
                pData = new object[1];
                pData[0] = Params;
            }

            try
            {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pData, ref OwnerData);
                // Params is reset to an empty string after the call, so changes the service made
                // to pData through its ref parameter are not handed back to the COM caller.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pData, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException e)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pData, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /************************************************************/

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pData;
            // Any non-DBNull Data must be an object[]. The cast sits outside the try, so a wrong
            // type escapes as an InvalidCastException rather than a COMException. DBNull is sent
            // as {""}.
            if (!(Data is DBNull))
                pData = (Object[])Data;
            else
            {
                pData = new object[1];
                pData[0] = "";
            }

            try
            {
                return this.com.AS_DataRequest(ProviderName, pData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Here only a communication failure is retried; a timeout is reported instead.
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, pData);
            }
            catch (TimeoutException e)
            {
                // A timeout is reported with the type name plus the fixed Message text, which says
                // the inactivity time was exceeded and asks the user to log in again, not with the
                // exception's own text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /************************************************************/

        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Same single reconnect and retry as AS_DataRequest, with timeouts reported rather
                // than retried; AS_GetParams and AS_RowRequest below follow this pattern too.
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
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

        /************************************************************/

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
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

        /************************************************************/

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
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

        /************************************************************/

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute never reconnects: a communication failure becomes a COMException with
                // its own message, and a timeout gets the fixed Message text.
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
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

        /************************************************************/

        public int ProgramLogin(Object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so even a failed login leaves
                // g_data_in holding what InicializaServer will replay later.
                this.g_data_in = p_data_in;
                Object[] pDataIN = (Object[])p_data_in;
                Object[] pDataOUT;
                // The service's integer result is returned unchanged; InicializaServer treats 1 as
                // a failed login and uses p_txtError as its message.
                int iResult = this.com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return iResult;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }

            catch (CommunicationException e)
            {
                // Communication and timeout errors are returned, not thrown: p_data_out becomes a
                // boxed 0, the error text goes into p_txtError, and the method returns 0.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            
            catch (Exception e)
            {
                // Any other error, including input that is not an object[], becomes a COMException
                // carrying only the message.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /************************************************************/

        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /************************************************************/

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData;
            // DBNull is sent as {""}. Any other input is cast to object[] outside the try, so a
            // wrong type surfaces as an InvalidCastException.
            if (pDataIN is DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
                pData = (object[])pDataIN;

            try
            {
                object[] sal_data;
                int iResult = this.com.Generic(pData, out sal_data);
                pDataOUT = sal_data;
                return iResult;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic never reconnects: both communication failures and timeouts are reported
                // as the type name followed by the fixed Message text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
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

        /************************************************************/
       
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // In this method and those after it, two spaces separate the type name from the
                // text, for example "System.TimeoutException  " followed by Message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /************************************************************/

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // No reconnect is attempted; any failure is reported to the caller as a
                // COMException.
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /************************************************************/

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array pArrPrograma becomes a COMException
                // reading "System.InvalidCastException", two spaces, then the cast's message.
                object[] pDataPrograma = (object[])pArrPrograma;
                object[] sal_data;
                this.com.BuscarPathProgramaArreglo(pDataPrograma, pStParams, pStTipUsua, pStCodUsua, out sal_data);
                pDataOUT = sal_data;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
       
        /************************************************************/

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A non-array input fails the cast and is reported through the last catch clause;
                // otherwise the service's integer result is returned as is.
                object[] pData = (Object[])pDataIN;
                return this.com.GenerarRMT(pData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /************************************************************/

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pData = (Object[])pDataIN;
                // Like GenerarRMT, the cast is inside the try, and no reconnect is attempted on
                // any failure.
                this.com.AsignaEmpresa(pData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /************************************************************/

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                object[] sal_data;
                int iResult = this.com.EjecutarSQL(pData, out sal_data, out pStError);
                pDataOUT = sal_data;
                return iResult;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // EjecutarSQL reconnects and retries once on both communication failures and
                // timeouts. It casts pDataIN again because the variables declared in the try block
                // are not in scope here.
                this.InicializaServer();
                object[] pData = (object[])pDataIN;
                object[] sal_data;
                int iResult = this.com.EjecutarSQL(pData, out sal_data, out pStError);
                pDataOUT = sal_data;
                return iResult;
            }
            catch (TimeoutException e)
            {
                // The timeout path repeats the same rebuild and single retry; an error from that
                // retry leaves the method unwrapped.
                this.InicializaServer();
                object[] pData = (object[])pDataIN;
                object[] sal_data;
                int iResult = this.com.EjecutarSQL(pData, out sal_data, out pStError);
                pDataOUT = sal_data;
                return iResult;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /************************************************************/

        public void Set_Appserver(string host, string port)
        {
            // Host and port are stored before the wrapper is built, so InicializaServer reuses
            // these values even if building the wrapper throws.
            g_host = host;
            g_port = port;

            // The wrapper is given host and port, and its Channel property supplies the new proxy
            // stored below.
            KactusDiscovery.ServiceWrapper<ServiceReference.IKNmInyreWCF> factory =
                new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmInyreWCF>(host, port);

            // Aborts the previous channel before replacing it, so that its connection is released.
            if (this.com != null)
                ((System.ServiceModel.IClientChannel)this.com).Abort();
            // The new proxy replaces the old one for every later call, including the login that
            // InicializaServer sends next.
            this.com = factory.Channel;
        }

        /************************************************************/
           
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /************************************************************/

        public void Dispose()
        {
            // Nothing needs releasing if Set_Appserver was never called.
            if (this.com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws. A
                // healthy channel is closed so the required session ends in order.
                if (((System.ServiceModel.IClientChannel)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)this.com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)this.com).Close();
            }
        }
    }
}
