/*
 * Exposes a WCF service to COM clients. KNmRpara implements the data-provider calls of IAppServer
 * and the members of IKNmRpara by forwarding each one to the channel held in com. Along the way it
 * turns COM variants such as DBNull and single values into the object arrays the service contract
 * expects. Set_Appserver has to run first to create the channel, and ProgramLogin has to run
 * before any reconnect, because its input is kept and replayed. On a communication error or a
 * timeout, some methods call InicializaServer, which rebuilds the channel and logs in again, and
 * then retry once; the others report the failure. Service faults and all other errors are rethrown
 * as COMException, so the caller sees a COM error.
 */
using KactusDiscovery;
using Midas;
using System;
using System.Runtime.InteropServices;


namespace KNmRparaBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmRparaBD.KNmRpara")]
    [Guid("B1FDECCD-86A2-4F42-A8C1-710EA1E445C2")]
    public class KNmRpara : IAppServer, IKNmRpara, IDisposable
    {
        /// <summary>
        /// Every call goes through this channel. It is null until Set_Appserver runs and is
        /// replaced on each reconnect.
        /// </summary>
        private ServiceReference.IKNmRparaWCF com;
        /// <summary>
        /// ProgramLogin saves its login input here so InicializaServer can replay it. The replayed
        /// login's outputs land in g_data_out and g_Txterror, and g_Txterror becomes the
        /// COMException text when that login returns 1.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The host and port from the last Set_Appserver call, replayed by InicializaServer to
        /// rebuild the channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// User-facing Spanish text saying the inactivity time was exceeded and asking the user to
        /// log in again. It is appended to the exception type name when a call is not retried after
        /// a timeout or communication error.
        /// </summary>
        private const string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// No channel is created here. If Set_Appserver has not run, the access to com inside each
        /// try throws NullReferenceException, which the general catch wraps in a COMException.
        /// </summary>
        public KNmRpara()
        {
        }

        #region AppServer
        /// <summary>
        /// A null result from the service is returned as DBNull.Value. Communication errors and
        /// timeouts reconnect and retry once.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return data;
                }
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the CommunicationException one. Otherwise a server fault would trigger
                // a reconnect and a retry.
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects, logs in again and repeats the call once. The retry sits outside the
                // try, so if it fails too, its exception reaches the COM caller without being
                // wrapped in a COMException.
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return data;
                }
            }
            catch (System.TimeoutException)
            {
                // A timeout gets the same reconnect and single unwrapped retry as a communication
                // error.
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return data;
                }
            }
            catch(System.Exception e)
            {
                // The message is the exception type name followed directly by its message, with no
                // separator between them.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM inputs before the call: a null CommandText becomes "", and Params is
        /// always sent as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes "" and then falls into the else branch below, so the service receives
            // { "" }.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] parametros;
            // An array is passed as it is. Any other single value is wrapped, so Params = 5 gives
            // parametros = { 5 }.
            if (Params is object[])
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is reset to "" after the call. Whatever the service writes back into
                // parametros through the ref is never handed to the COM caller.
                Params = "";
                return data;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once, outside the try, as AS_ApplyUpdates does.
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return data;

            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return data;

            }
            catch(System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            // A Data value that is not DBNull must be an object[]. The cast sits outside the try,
            // so any other type throws InvalidCastException, and that exception is not wrapped in
            // a COMException. DBNull is sent as { "" }.
            if (!(Data is System.DBNull))
            {
                parametros = (object[])Data;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a communication error leads to a reconnect and retry here. A timeout is
                // reported with the inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);

            }
            catch (System.TimeoutException e)
            {
                // The message is the exception type name followed directly by the inactivity text,
                // for example "System.TimeoutException" and then that sentence.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName+ Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Handles errors as AS_DataRequest does: one retry after a communication error, and the
        /// inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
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
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// The same handling as AS_DataRequest. OwnerData is passed by ref straight through to the
        /// service.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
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
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The same handling as AS_DataRequest. Row is forwarded as it is, without array
        /// normalization.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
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
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Neither a communication error nor a timeout triggers a reconnect here. A communication
        /// error is reported with its own message, not with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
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
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion AppServer

#region UserMethods
        /// <summary>
        /// The input is saved before the call so InicializaServer can replay this login after a
        /// reconnect. It stays saved even if the call then fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] auxOut;
                // p_data_in must be an object[]. Any other type makes the cast throw, and the
                // general catch rethrows it as a COMException.
                int res = com.ProgramLogin((object[])p_data_in, out auxOut, out p_txtError);
                p_data_out = auxOut;

                return res;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Communication errors and timeouts do not throw here. The result is 0, p_data_out
                // is a boxed 0 and p_txtError holds the exception message. InicializaServer throws
                // only on a result of 1, so a replayed login that ends here lets the caller go
                // ahead with its retry.
                p_data_out = 0;
                p_txtError =e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError =e.Message;
                return 0;
            }
            catch (System.Exception e)
            {
                // Unlike the other general catches, this one uses only the message, without the
                // type name.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            // DBNull is sent as { "" }, and any other input must be an object[]. The cast runs
            // before the try, so a wrong type is not wrapped in a COMException.
            if (pDataIN is System.DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
            {
                dataIn = (object[])pDataIN;
            }

            try
            {
                object[] dataOut;
                int intOut;
                intOut = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return intOut;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // No reconnect here. Both communication errors and timeouts report the type name
                // followed by the inactivity message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);

            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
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
                // From this method on, two spaces separate the type name from the text, for
                // example "System.TimeoutException  " followed by the inactivity message. None of
                // these methods reconnect.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(System.String pStCodProg)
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
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(System.Object pArrPrograma, System.String pStParams, System.String pStTipUsua, System.String pStCodUsua, out System.Object pDataOUT)
        {
            try
            {
                object[] outData;
                // The cast is inside the try, so a pArrPrograma that is not an object[] comes back
                // as a COMException from the general catch.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out outData);
                pDataOUT = outData;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(System.Object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]. A wrong type is caught by the general catch and
                // reported with its type name.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(System.Object pDataIN)
        {
            try
            {
                // The service call returns nothing, so the only feedback the caller gets is a
                // COMException on failure.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this reconnects and retries once on both communication errors and
        /// timeouts. res and auxDataOut are declared outside the try so that the catch blocks can
        /// reuse them.
        /// </summary>
        public int EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out System.String pStError)
        {
            int res;
            object[] auxDataOut;
            try
            {
                res = com.EjecutarSQL((object[])pDataIN, out auxDataOut, out pStError);
                pDataOUT = auxDataOut;
                return res;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry is outside the try, so a second failure, or an InvalidCastException
                // from a pDataIN that is not an object[], escapes unwrapped.
                res = com.EjecutarSQL((object[])pDataIN, out auxDataOut, out pStError);
                pDataOUT = auxDataOut;
                return res;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                res = com.EjecutarSQL((object[])pDataIN, out auxDataOut, out pStError);
                pDataOUT = auxDataOut;
                return res;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
#endregion
#region Internal
        /// <summary>
        /// Rebuilds the channel from the saved host and port, then repeats the last login with its
        /// saved input. Set_Appserver and ProgramLogin must both have run first. Without an earlier
        /// login, g_data_in is null, the cast in ProgramLogin yields null, and the service receives
        /// a null array.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A replayed login that returns 1 counts as a failure and is reported with the
            // service's error text. Any other result lets the caller go on to its retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Records the endpoint values for later reconnects and replaces the current channel with a
        /// new one. The previous channel is aborted first, since on a reconnect it has failed.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            // The new channel is assigned only after the old one is aborted, so com never points
            // at a channel that has already been discarded.
            com = new ServiceWrapper<ServiceReference.IKNmRparaWCF>(host, port).Channel;

        }
#endregion
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Does nothing if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                // A channel in any other state is closed normally.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
