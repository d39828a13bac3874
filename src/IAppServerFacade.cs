/*
 * Declares the COM-visible operations, under a fixed interface GUID, for setting the service
 * endpoint, logging in, running generic and SQL requests and related calls. Array data crosses as
 * object, and two methods return error text through out strings.
 */
namespace KBiRhvcoBD
{
  using System;
  using System.Runtime.InteropServices;
  
  [ComVisible(true)]
  [Guid("7026231B-8697-4811-B08D-D24F8B703A8B")]
  public interface IAppServerFacade
  {
    void Set_Appserver(string valueA, string valueB);

    int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

    int Generic(object pDataIN, out object pDataOUT);

    System.DateTime BuscarFechaServidor();

    void ActualizarSalidas(string pStCodProg);

    void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

    int GenerarRMT(object pDataIN);

    void AsignaEmpresa(object pDataIN);

    int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
  }
}
