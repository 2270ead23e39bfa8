/*
 * Declares the COM-visible interface, under a fixed Guid, that KNmIctsa implements for COM
 * clients. Arrays travel as plain object parameters, and results and error text come back through
 * out parameters. Set_Appserver must run before any other member, then ProgramLogin.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmIctsaBD
{
  [Guid("F38DD6EC-4A1D-4511-B202-A2EDFD5226A9")]
  [ComVisible(true)]
  public interface IKNmIctsa
  {
    void Set_Appserver(string servidor, string servicio);
    int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
    int Generic(object pDataIN, out object pDataOUT);
    DateTime BuscarFechaServidor();
    void ActualizarSalidas(string pStCodProg);
    void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
    int GenerarRMT(object pDataIN);
    void AsignaEmpresa(object pDataIN);
    int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    int Procesar(object pDataIn, out object pDataOut, out string pStError);
    int progreso(object pDataIn, out object pDataOut, out string pStError);
  }
}
