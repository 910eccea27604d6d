/*
 * Exposes a WCF session service to COM clients as if it were a local object. Set_Appserver must
 * run first: it records host and port and opens the channel held in com. ProgramLogin then stores
 * its input so that InicializaServer can rebuild the session later. The other contract methods
 * pass their arguments on to com and turn failures into COMException. On CommunicationException,
 * and for some methods also on TimeoutException, they call InicializaServer and then retry the
 * call once. COM-side DBNull or scalar arguments are reshaped into the object arrays the contract
 * expects.
 */
using System;
using System.Runtime.InteropServices;


using System.Data.Odbc;

using System.Resources;

using System.ServiceModel;
using System.Net.Sockets;
using KactusDiscovery;
using KNmPcertBD.ServiceReference;

namespace KNmPcertBD
{
    /// <summary>
    /// Registered for COM under a fixed ProgId and CLSID. AutoDual builds a class interface from
    /// the public members, so COM can call the AS_ methods of Midas.IAppServer and Dispose as well
    /// as the IKNmPcert members.
    /// </summary>
    [ComVisible(true)]
    [Guid("650E6A10-B022-4E96-A541-80DB506C87D3")]
    [ProgId("KNmPcertBD.KNmPcert")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class KNmPcert : IKNmPcert, Midas.IAppServer, IDisposable
    {
        
        /// <summary>
        /// Sent, after the exception's type name, whenever a connection failure or timeout is not
        /// retried, so the COM caller sees it as an expired session.
        /// </summary>
        string SessionExpiredMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Channel to the server. It stays null until Set_Appserver runs, and a reconnect replaces
        /// it with a new channel.
        /// </summary>
        private IKNmPcertWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can repeat the same login
        /// after a reconnect. g_data_out and g_Txterror only receive the outputs of that repeated
        /// login.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Host and port from the last Set_Appserver call, which InicializaServer reuses to rebuild
        /// the channel to the same endpoint.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Has no parameters so COM can create the object. No channel exists yet, so a forwarding
        /// method called before Set_Appserver fails on the null com, and that error comes back as a
        /// COMException.
        /// </summary>
        public KNmPcert() { }

        /// <summary>
        /// Rebuilds the session after a lost connection: it reopens the channel with the stored
        /// host and port, then repeats the stored login. Set_Appserver and ProgramLogin must
        /// therefore have run before. A login result of 1 becomes a COMException carrying the
        /// server's error text. Any other result lets the caller go on to its retry, including the
        /// 0 that ProgramLogin returns when it cannot reach the server.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // A new channel replaces the old one, which is closed first (aborted when faulted) so its
            // connection and server session are released. Whatever session state the server kept
            // for the previous channel is not carried over, which is why InicializaServer logs in
            // again afterwards.
            Dispose();
            com = new ServiceWrapper<IKNmPcertWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Sends a delta to the server. A connection failure or timeout leads to one reconnect and
        /// one retry. If the retry or the reconnect also fails, that exception comes from inside a
        /// catch block and reaches the caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            System.Object result;
            // FaultException derives from CommunicationException, so its catch must come first.
            // Otherwise server-side faults would trigger a reconnect and a repeated update instead
            // of being reported.
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    // A null reply becomes DBNull.Value, which COM interop marshals as a Null
                    // variant rather than Empty.
                    return DBNull.Value;
                }

                return result;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the same call once, so ErrorCount and OwnerData then come
                // from this second call.
                InicializaServer();
                System.Object result2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result2 == null)
                {
                    return DBNull.Value;
                }

                return result2;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                System.Object result2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result2 == null)
                {
                    return DBNull.Value;
                }

                return result2;
            }
            catch (Exception ex)
            {
                // Other errors from the first attempt are reported as the full type name followed
                // directly by the message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Fetches records, first shaping COM arguments to the contract: a null CommandText becomes
        /// "", and Params always reaches the server as an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params becomes "", so the code below wraps it as the one-element array
            // {""}. The integer 5 would be wrapped as {5}, and an existing object[] is sent as it
            // is.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] passedParams;

            if ((Params is System.Object[]) && !(Params is DBNull))
            {
                passedParams = (object[])Params;
            }
            else
            {
                passedParams = new object[1];
                passedParams[0] = Params;
            }

            object result;

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref passedParams, ref OwnerData);
                // Params is reset to "" after the call, so whatever the server writes back through
                // passedParams is not returned to the COM caller.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Retries once after reconnecting, sending the same passedParams array and
                // CommandText.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref passedParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref passedParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends Data to the provider. Any value except DBNull is cast to object[] before the try
        /// block, so a non-array Data throws InvalidCastException straight to the caller instead of
        /// a COMException. DBNull is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            System.Object[] outParam;

            if (!(Data is System.DBNull))
            {
                outParam = (object[])(Data);
            }
            else
            {
                outParam = new object[1];
                outParam[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, outParam);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a lost connection is retried here. A timeout is reported as an expired
                // session instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, outParam);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Uses the same pattern as AS_DataRequest: one reconnect and retry on
        /// CommunicationException, and the session-expired text on a timeout.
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
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Parameters for the named provider. OwnerData travels both ways; on a lost connection the
        /// retry sends it again after reconnecting.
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
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Row request for the named provider, with the same retry and timeout handling as
        /// AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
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
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one retries nothing. A lost connection becomes a
        /// COMException carrying only the exception message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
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
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Records p_data_in before anything else, so the next InicializaServer repeats this login
        /// even if it fails. p_data_in must be an object array, or the cast error reaches the
        /// general catch. Connection failures and timeouts do not throw: the method returns 0 with
        /// p_data_out set to the boxed integer 0 and the error text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;

                object[] data_out;
                // The object[] the contract returns is handed back through the object-typed out
                // parameter, so COM receives it as an array variant.
                int result = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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
        /// A DBNull input becomes {""}; any other value must be an object array and is cast before
        /// the try. Nothing is retried: both a lost connection and a timeout are reported as an
        /// expired session.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p_data_in;
            if (pDataIN is DBNull)
            {
                p_data_in = new object[1];
                p_data_in[0] = "";
            }
            else
            {
                p_data_in = (object[])pDataIN;
            }
            try
            {
                object[] data_out;
                int result = com.Generic(p_data_in, out data_out);
                pDataOUT = data_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. From here through AsignaEmpresa, nothing is retried,
        /// and errors other than faults show two spaces between the type name and the text.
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
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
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
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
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
                // The cast is inside the try, so a non-array pArrPrograma comes back as a
                // COMException whose text starts with the InvalidCastException type name.
                object[] p_arr_programa = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(p_arr_programa, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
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
                object[] p_data_in = (object[])pDataIN;
                // The server's integer result is returned unchanged. A non-array argument is
                // reported the same way as in BuscarPathProgramaArreglo.
                return com.GenerarRMT(p_data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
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
                object[] p_data_in = (object[])pDataIN;
                com.AsignaEmpresa(p_data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs SQL on the server. A lost connection or a timeout calls InicializaServer, then
        /// casts pDataIN again and repeats the call once, so the same input is sent a second time.
        /// If the retry fails, its exception reaches the caller unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_data_in;
                p_data_in = (object[])pDataIN;
                object[] data_out;
                int result = com.EjecutarSQL(p_data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] p_data_in;
                p_data_in = (object[])pDataIN;
                object[] data_out;
                int result = com.EjecutarSQL(p_data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] p_data_in;
                p_data_in = (object[])pDataIN;
                object[] data_out;
                int result = com.EjecutarSQL(p_data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        private void OnChannelFaulted(System.Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel but leaves com pointing at it, so calls work again only after
        /// Set_Appserver assigns a new channel. The null check covers the first Set_Appserver call,
        /// when no channel exists yet.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                // Calling Close on a faulted WCF channel throws, so a faulted channel is aborted
                // instead.
                if (((System.ServiceModel.IClientChannel)(com)).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)(com)).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)(com)).Close();
                }
            }
        }
    }
}
