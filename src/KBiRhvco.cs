/*
 * Exposes a session-based WCF service to COM clients as a COM object, forwarding each call to a
 * channel that Set_Appserver creates. Set_Appserver must therefore run before any other call, or
 * the channel is null and calls fail. Object arguments from COM are cast or wrapped into object[]
 * where the contract needs arrays, and service outputs are handed back as objects. Failures become
 * COMException with varying message text. ProgramLogin records its payload and Set_Appserver its
 * endpoint values, so on a lost link several methods call InicializaServer to rebuild the channel,
 * log in again and retry the call once.
 */
namespace KBiRhvcoBD
{
  using System;
  using System.Runtime.InteropServices;
  using System.ServiceModel;
  using Midas;
  using KactusDiscovery;
  
  [ComVisible(true)]
  [Guid("8A8955DB-74B1-4B15-9D86-2823B16108A3")]
  [ClassInterface(ClassInterfaceType.AutoDual)]
  [ProgId("KBiRhvcoBD.KBiRhvco")]
  public class KBiRhvco : IAppServerFacade, IAppServer, IDisposable
  {
    /// <summary>
    /// Channel to the service. It is null until Set_Appserver runs and is replaced on each later
    /// call to it, and every forwarding method uses whichever channel is current.
    /// </summary>
    private ServiceReference.IKBiRhvcoWCF com;
    /// <summary>
    /// Last payload passed to ProgramLogin, replayed by InicializaServer after a reconnect; it
    /// stays null if no login has happened.
    /// </summary>
    private object g_data_in = null;
    /// <summary>
    /// Output and error text of the replayed login; only the error text is read, by
    /// InicializaServer.
    /// </summary>
    private object g_data_out = null;
    private string g_Txterror;
    /// <summary>
    /// Endpoint values from the last Set_Appserver call, reused to rebuild the channel.
    /// </summary>
    private string g_valueA;
    private string g_valueB;
    /// <summary>
    /// Fixed text appended to the exception type name when a call times out or, in some methods,
    /// loses its link.
    /// </summary>
    private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    
    
    /// <summary>
    /// Returns the service result, or DBNull.Value when it is null, so COM receives a null variant
    /// rather than an empty one. On a lost link the channel is rebuilt and the call repeated once;
    /// a failure in that repeat is not caught here and leaves as its own exception type.
    /// </summary>
    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      object result;
      try
      {
        result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (result == null)
        {
          return System.DBNull.Value;
        }
        return result;
      }
      catch (System.ServiceModel.FaultException ex)
      {
        // FaultException derives from CommunicationException, so its catch must stay ahead of the
        // next one; otherwise service faults would trigger a reconnect and retry.
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        this.InicializaServer();
        result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (result == null)
        {
          return System.DBNull.Value;
        }
        return result;
      }
      catch (TimeoutException ex)
      {
        // A timeout is not retried, because the service may already have applied the delta. It is
        // reported with the inactivity message.
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }
    
    /// <summary>
    /// Normalizes its inputs before the call. A null CommandText becomes an empty string. Params
    /// becomes a one-element array unless it already is an object[]: DBNull gives {""}, the value 5
    /// gives {5}, and {a, b} is passed unchanged.
    /// </summary>
    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
    {
      object result;
      if ((CommandText == null))
      {
        CommandText = "";
      }
      if ((Params is System.DBNull))
      {
        Params = "";
      }
      object[] arr_params = null;
      if ((Params is object[]) && (Params is System.DBNull) == false)
      {
        arr_params = ((object[])(Params));
      }
      else
      {
        arr_params = new object[] {
                Params};
      }
      try
      {
        result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr_params, ref OwnerData);
        // Params is reset to an empty string after the call, so any values the service writes back
        // into arr_params are not returned to the caller.
        Params = "";
        return result;
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        this.InicializaServer();
        result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr_params, ref OwnerData);
        Params = "";
        return result;
      }
      catch (TimeoutException ex)
      {
        // Unlike the other AS_ methods, a timeout here also rebuilds the channel and repeats the
        // call once.
        this.InicializaServer();
        result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr_params, ref OwnerData);
        Params = "";
        return result;
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_DataRequest(string ProviderName, object Data)
    {
      object[] arg_Data;
      // Anything other than DBNull is cast to object[]. A non-array value throws
      // InvalidCastException here, outside the try, so this method does not turn it into a
      // COMException. DBNull becomes {""}.
      if ((Data is System.DBNull) == false)
      {
        arg_Data = ((object[])(Data));
      }
      else
      {
        arg_Data = new object[] {
                ""};
      }
      try
      {
        return this.com.AS_DataRequest(ProviderName, arg_Data);
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        this.InicializaServer();
        return this.com.AS_DataRequest(ProviderName, arg_Data);
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }

    /// <summary>
    /// Same pattern as AS_DataRequest: a lost link rebuilds the channel and repeats the call once,
    /// while a timeout is thrown with the fixed message.
    /// </summary>
    public object AS_GetProviderNames()
    {
      try
      {
        return this.com.AS_GetProviderNames();
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        this.InicializaServer();
        return this.com.AS_GetProviderNames();
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }
    
    /// <summary>
    /// Follows the same reconnect-once pattern as AS_GetProviderNames, passing OwnerData through by
    /// reference.
    /// </summary>
    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      try
      {
        return this.com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        this.InicializaServer();
        return this.com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }
    
    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      try
      {
        return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        this.InicializaServer();
        return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }
    
    /// <summary>
    /// No reconnect here: a lost link is thrown as a COMException carrying only the exception
    /// message, without the type name.
    /// </summary>
    public void  AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      try
      {
        this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }
    
    /// <summary>
    /// Never reconnects itself. A lost link or timeout returns 0 with the exception message in
    /// p_txtError instead of throwing, and InicializaServer depends on that text being set.
    /// </summary>
    public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
    {
      object[] arrOut;
      try
      {
        // Stored before the cast, so a later reconnect replays this payload even if the cast below
        // fails.
        this.g_data_in = p_data_in;
        object[] objArr = ((object[])(p_data_in));
        int intOut =this.com.ProgramLogin(objArr, out arrOut, out p_txtError);
        p_data_out = arrOut;
        return intOut;
      }
      catch(System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch(CommunicationException ex)
      {
        p_data_out = 0;
        p_txtError = ex.Message;
        return 0;
      }
      catch(TimeoutException ex)
      {
        p_data_out = 0;
        p_txtError = ex.Message;
        return 0;
      }
      catch(Exception ex)
      {
        // Unlike most methods, the message here omits the exception type name.
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
    }
    
    /// <summary>
    /// DBNull input becomes {""}, and any other non-array value throws InvalidCastException before
    /// the try. A lost link is not retried, only reported with the fixed message.
    /// </summary>
    public int Generic(object pDataIN, out object pDataOUT)
    {
      object[] arrIn;
      if ((pDataIN is System.DBNull))
      {
        arrIn = new object[1];
        arrIn[0] = "";
      }
      else
      {
        arrIn =((object[])(pDataIN));
      }
      object[] arrOut;
      try
      {
        int intOut =this.com.Generic(arrIn, out arrOut);
        pDataOUT = arrOut;
        return intOut;
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }
    
    /// <summary>
    /// From here on, failures are reported without reconnecting, with the type name and message
    /// separated by two spaces.
    /// </summary>
    public System.DateTime BuscarFechaServidor()
    {
      try
      {
        return this.com.BuscarFechaServidor();
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }
    
    public void ActualizarSalidas(string pStCodProg)
    {
      try
      {
        this.com.ActualizarSalidas(pStCodProg);
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }
    
    public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
    {
      try
      {
        // The cast sits inside the try, so a non-array argument becomes a COMException naming
        // InvalidCastException.
        object[] arrIn =((object[])(pArrPrograma));
        object[] arrOut;
        this.com.BuscarPathProgramaArreglo(arrIn, pStParams, pStTipUsua, pStCodUsua, out arrOut);
        pDataOUT = arrOut;
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }
    
    public int GenerarRMT(object pDataIN)
    {
      try
      {
        object[] arrIn =((object[])(pDataIN));
        return this.com.GenerarRMT(arrIn);
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }
    
    public void AsignaEmpresa(object pDataIN)
    {
      try
      {
        object[] arrIn =((object[])(pDataIN));
        this.com.AsignaEmpresa(arrIn);
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }
    
    /// <summary>
    /// Reconnects and repeats the call once on a lost link, like AS_ApplyUpdates; an exception from
    /// the repeat is not caught here.
    /// </summary>
    public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
    {
      object[] arrIn;
      object[] arrOut;
      int intOut;
      try
      {
        arrIn =((object[])(pDataIN));
        intOut =this.com.EjecutarSQL(arrIn, out arrOut, out pStError);
        pDataOUT = arrOut;
        return intOut;
      }
      catch (System.ServiceModel.FaultException ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        // InicializaServer throws COMException if the replayed login fails, so the repeat below
        // only runs after a successful login.
        this.InicializaServer();
        arrIn =((object[])(pDataIN));
        intOut =this.com.EjecutarSQL(arrIn, out arrOut, out pStError);
        pDataOUT = arrOut;
        return intOut;
      }
      catch (TimeoutException ex)
      {
        // Not retried, because the service may already have run the statement.
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
      }
      catch(Exception ex)
      {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }
    
    /// <summary>
    /// Rebuilds the channel from the last Set_Appserver arguments, then logs in again with the last
    /// ProgramLogin payload. A login result of 1, or an error text from a lost link, is treated as
    /// failure and thrown with that text.
    /// </summary>
    private void InicializaServer()
    {
      // The channel must be rebuilt before the login, because ProgramLogin calls through this.com,
      // which Set_Appserver replaces.
      this.Set_Appserver(this.g_valueA, this.g_valueB);
      // ProgramLogin returns 0 itself on CommunicationException or TimeoutException, with the
      // message in the error text. So a non-empty error text is thrown too, and the caller does not
      // retry on a session that is not logged in.
      if ((this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1) || !string.IsNullOrEmpty(this.g_Txterror))
      {
        throw new System.Runtime.InteropServices.COMException(g_Txterror);
      }
    }
    
    /// <summary>
    /// Stores the endpoint values before building the channel, so that InicializaServer can later
    /// rebuild it from the same values.
    /// </summary>
    public void Set_Appserver(string valueA, string valueB)
    {
      g_valueA = valueA;
      g_valueB = valueB;
      // A new channel replaces the old one. The previous channel is aborted first, as it may be faulted.
      if (this.com != null)
      {
        ((ICommunicationObject)this.com).Abort();
      }
      // The handler is attached to each new channel. The aborted channel is discarded, so its
      // subscription needs no removal.
      this.com = new ServiceWrapper<ServiceReference.IKBiRhvcoWCF>(valueA, valueB).Channel;
      ((ICommunicationObject)this.com).Faulted += this.OnChannelFaulted;
    }
    
    /// <summary>
    /// Recovery from a faulted channel happens in the callers' catch blocks, not in this handler.
    /// </summary>
    private void OnChannelFaulted(object sender, EventArgs e)
    {
    }
    
    /// <summary>
    /// Closing a faulted channel throws, so a faulted channel is aborted instead, and any other
    /// state gets a graceful Close.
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
  }
}
