/*
 * Exposes remote operations to COM clients by forwarding each call to a WCF service channel and
 * turning service errors into COMException. A caller first calls Set_Appserver to build the
 * channel and then ProgramLogin. The endpoint and the login input are kept in fields so that, on
 * some communication or timeout failures, InicializaServer can rebuild the channel, replay the
 * login and repeat the call once. Methods differ on a lost connection: some retry, some report an
 * inactivity message, and ProgramLogin and Procesar return 0 with the error text. Dispose closes
 * or aborts the current channel.
 */
using KNmIctsaBD.ServiceReference;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmIctsaBD
{
  /// <summary>
  /// The Guid, the AutoDual class interface and the ProgId let COM create the class by the name
  /// "KNmIctsaBD.KNmIctsa" and reach its methods both by dispatch and through the vtable.
  /// </summary>
  [Guid("4C5FE70D-4813-4BEE-9183-4375953261FB")]
  [ClassInterface(ClassInterfaceType.AutoDual)]
  [ComVisible(true)]
  [ProgId("KNmIctsaBD.KNmIctsa")]
  public class KNmIctsa : IKNmIctsa, Midas.IAppServer, IDisposable
  {
    /// <summary>
    /// The channel is created by Set_Appserver and is replaced with a new one, the old one aborted,
    /// each time the server is re-initialised.
    /// </summary>
    private IAppServerService com;
    /// <summary>
    /// Text appended to the exception type name when a call fails through loss of connection or
    /// timeout and is not retried. For a timeout in AS_GetParams the message is
    /// "System.TimeoutException" followed directly by this text.
    /// </summary>
    private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    /// <summary>
    /// Last input given to ProgramLogin, which InicializaServer replays.
    /// </summary>
    private object g_data_in;
    /// <summary>
    /// Receives the output of the replayed login. A boxed int here marks a connection failure,
    /// since a normal login returns an object array.
    /// </summary>
    private object g_data_out;
    private string g_Txterror;
    /// <summary>
    /// Endpoint values from the last Set_Appserver call, read only by InicializaServer.
    /// </summary>
    private string g_servidor;
    private string g_servicio;

    /// <summary>
    /// The channel stays null until Set_Appserver runs, so an earlier call fails with a
    /// NullReferenceException that the general catch reports as a COMException.
    /// </summary>
    public KNmIctsa()
    {

    }


    /// <summary>
    /// Rebuilds the channel from the cached endpoint values and replays the last login. It must not
    /// run before ProgramLogin has succeeded once, because g_data_in would still be null. A login
    /// result of 1, or a connection failure (0 with p_data_out set to 0), counts as failure and its
    /// error text is raised.
    /// </summary>
    private void InicializaServer()
    {
      Set_Appserver(g_servidor, g_servicio);
      // On a connection failure ProgramLogin returns 0 with an int 0 as its output, so the int
      // check catches that case even though the return code is 0. A COMException thrown by
      // ProgramLogin passes through unchanged.
      if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
      {
        throw new COMException(g_Txterror);
      }
    }

    #region IAppServer Members

    /// <summary>
    /// A fault becomes a COMException with the fault's message, while a communication error or
    /// timeout triggers one reconnect and one repeat of the call. The FaultException catch must
    /// stay above the CommunicationException catch because FaultException derives from it; placed
    /// below, faults would cause a reconnect instead of being reported.
    /// </summary>
    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
        out int ErrorCount, ref object OwnerData)
    {
      try
      {
        object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

        // A null result is swapped for DBNull.Value so the COM caller receives a Null variant
        // rather than an empty one.
        if (resultado == null)
        {
          return System.DBNull.Value;
        }
        else
        {
          return resultado;
        }
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        // The repeat runs inside the catch block, so an exception from it leaves the method as it
        // is, not wrapped in COMException. ErrorCount and OwnerData come from this second call.
        InicializaServer();
        object resultado2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (resultado2 == null)
        {
          return System.DBNull.Value;
        }
        else
        {
          return resultado2;
        }
      }
      catch (TimeoutException ex)
      {
        InicializaServer();
        object resultado2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (resultado2 == null)
        {
          return System.DBNull.Value;
        }
        else
        {
          return resultado2;
        }
      }
      catch (Exception ex)
      {
        // Any other exception, such as a failed cast, is reported as its full type name followed
        // directly by its message.
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    /// <summary>
    /// Normalises the COM inputs for the contract, which wants Params as object[]. A null
    /// CommandText becomes "", and a DBNull Params becomes a one-element array holding "". An array
    /// passes as is, and any other value is wrapped, so Params = 7 is sent as { 7 }.
    /// </summary>
    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
    {
      object[] Params_ = { };

      if (CommandText == null)
      {
        CommandText = "";
      }
      if (Params is System.DBNull)
      {
        Params = "";
      }


      if ((Params is object[]) && !(Params is System.DBNull))
      {
        Params_ = (object[])Params;
      }
      else
      {
        Params_ = new object[1];
        Params_[0] = Params;
      }


      try
      {
        object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_, ref OwnerData);
        // The values the service writes back into Params_ are not returned; after a successful
        // call the caller's Params is set to "".
        Params = "";
        return resultado;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        // Params_ was built before the try, so the retry sends the same parameters. Here a timeout
        // is retried as well, unlike in AS_DataRequest.
        InicializaServer();
        object resultado2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_, ref OwnerData);
        Params = "";
        return resultado2;
      }
      catch (TimeoutException ex)
      {
        InicializaServer();
        object resultado2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_, ref OwnerData);
        Params = "";
        return resultado2;
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    /// <summary>
    /// A DBNull Data is sent as the one-element array { "" }; any other value must already be an
    /// object[], since it is cast without a check.
    /// </summary>
    public object AS_DataRequest(string ProviderName, object Data)
    {
      object[] Data_ = { };

      if (!(Data is System.DBNull))
      {
        Data_ = (object[])Data;
      }
      else
      {
        Data_ = new object[1];
        Data_[0] = "";
      }


      try
      {
        return com.AS_DataRequest(ProviderName, Data_);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        // Only a communication error reconnects and retries; a timeout is not retried and reports
        // the inactivity message. AS_GetProviderNames, AS_GetParams and AS_RowRequest follow the
        // same split.
        InicializaServer();
        return com.AS_DataRequest(ProviderName, Data_);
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
      catch (CommunicationException ex)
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
      catch (CommunicationException ex)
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
      catch (CommunicationException ex)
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
    /// No retry here: a communication error is reported with its own message and a timeout with the
    /// inactivity message.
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
        throw new COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    #endregion

    #region IKNmIctsa Members

    /// <summary>
    /// Keeps servidor and servicio so that InicializaServer can rebuild the channel later with the
    /// same values.
    /// </summary>
    public void Set_Appserver(string servidor, string servicio)
    {
      g_servidor = servidor;
      g_servicio = servicio;
      // The previous channel is aborted rather than closed, which does not wait on the server and
      // also works on a faulted channel. The cast relies on the generated channel implementing
      // IClientChannel.
      if (com != null)
      {
        ((IClientChannel)com).Abort();
      }
      // The contract requires sessions, so each new channel opens a new session on the service.
      com = new KactusDiscovery.ServiceWrapper<IAppServerService>(servidor, servicio).Channel;
    }

    private void OnChannelFaulted(object sender, EventArgs e)
    {
    }


    /// <summary>
    /// Returns the service's code and outputs unchanged. A p_data_in that is not an object array
    /// fails the cast and comes back as a COMException holding only the message.
    /// </summary>
    public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
    {
      try
      {
        // Stored before the cast and the call, so even a failed attempt becomes the login that
        // InicializaServer replays.
        g_data_in = p_data_in;

        object[] p_data_in_ = (object[])p_data_in;
        object[] p_data_out_ = { };
        int retorno = com.ProgramLogin(p_data_in_, out p_data_out_, out p_txtError);
        p_data_out = p_data_out_;

        return retorno;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        // A lost connection or timeout is not raised. The method returns 0 with p_data_out set to
        // the int 0 and the exception message as the error text, the case InicializaServer detects
        // with its int check.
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
    /// A DBNull input is sent as { "" }; other input must be an object[]. A communication error and
    /// a timeout both report the inactivity message without retrying.
    /// </summary>
    public int Generic(object pDataIN, out object pDataOUT)
    {
      object[] Input;

      if (pDataIN is System.DBNull)
      {
        Input = new object[1];
        Input[0] = "";
      }
      else
      {
        Input = (object[])pDataIN;
      }

      try
      {
        object[] Out = { };

        int retorno = com.Generic(Input, out Out);
        pDataOUT = Out;

        return retorno;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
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
    /// No retry: a communication error or timeout yields the inactivity message, joined to the type
    /// name by two spaces. The methods below follow this pattern too, except EjecutarSQL and
    /// Procesar.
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
    /// pArrPrograma must be an object array. The array the service writes to its out parameter is
    /// handed to the caller as pDataOUT.
    /// </summary>
    public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
    {

      try
      {
        object[] pArrPrograma_ = (object[])pArrPrograma;
        object[] pData_ = { };

        com.BuscarPathProgramaArreglo(pArrPrograma_, pStParams, pStTipUsua, pStCodUsua, out pData_);

        pDataOUT = pData_;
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
    /// The input must be an object array; the service's return code is passed back unchanged.
    /// </summary>
    public int GenerarRMT(object pDataIN)
    {
      try
      {
        object[] pDataIN_ = (object[])pDataIN;
        return com.GenerarRMT(pDataIN_);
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
    /// The input must be an object array; nothing is returned to the caller.
    /// </summary>
    public void AsignaEmpresa(object pDataIN)
    {
      try
      {
        object[] pDataIN_ = (object[])pDataIN;
        com.AsignaEmpresa(pDataIN_);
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
    /// A communication error and a timeout both reconnect and repeat the call once, and pStError
    /// comes from that second call.
    /// </summary>
    public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
    {
      try
      {
        object[] pDataIN_ = (object[])pDataIN;
        object[] pDataOUT_ = { };

        int retorno = com.EjecutarSQL(pDataIN_, out pDataOUT_, out pStError);
        pDataOUT = pDataOUT_;

        return retorno;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        InicializaServer();
        // The input is cast again because variables declared in the try block are out of scope in
        // the handler.
        object[] pDataIN_ = (object[])pDataIN;
        object[] pDataOUT_ = { };

        int retorno = com.EjecutarSQL(pDataIN_, out pDataOUT_, out pStError);
        pDataOUT = pDataOUT_;

        return retorno;
      }
      catch (TimeoutException ex)
      {
        InicializaServer();
        object[] pDataIN_ = (object[])pDataIN;
        object[] pDataOUT_ = { };

        int retorno = com.EjecutarSQL(pDataIN_, out pDataOUT_, out pStError);
        pDataOUT = pDataOUT_;

        return retorno;
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }


    /// <summary>
    /// As in ProgramLogin, a lost connection or timeout is not raised: the method returns 0 with
    /// pDataOut set to the int 0 and the message in pStError. The int in pDataOut tells this apart
    /// from a service result, which is an array.
    /// </summary>
    public int Procesar(object pDataIn, out object pDataOut, out string pStError)
    {

      try
      {
        object[] pDataIN_ = (object[])pDataIn;
        object[] pDataOUT_ = { };

        int retorno = com.Procesar(pDataIN_, out pDataOUT_, out pStError);

        pDataOut = pDataOUT_;

        return retorno;

      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        pDataOut = 0;
        pStError = ex.Message;
        return 0;
      }
      catch (TimeoutException ex)
      {
        pDataOut = 0;
        pStError = ex.Message;
        return 0;
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }

    }

    /// <summary>
    /// Follows the no-retry pattern: a communication error and a timeout both report the inactivity
    /// message.
    /// </summary>
    public int progreso(object pDataIn, out object pDataOut, out string pStError)
    {

      try
      {
        object[] pDataIN_ = (object[])pDataIn;
        object[] pDataOUT_ = { };

        int retorno = com.progreso(pDataIN_, out pDataOUT_, out pStError);

        pDataOut = pDataOUT_;

        return retorno;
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
    #endregion

    #region IDisposable Members

    /// <summary>
    /// A faulted channel is aborted because Close on a faulted WCF channel throws; a channel in any
    /// other state is closed normally. The field keeps its reference afterwards.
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
  }
}
