/*
 * Declares the COM-callable contract that KNmGenmg implements: Set_Appserver opens the service
 * connection, then login and the data, command and process calls follow, returning their results
 * through out parameters as COM variants.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmGenmgBD
{
  [ComVisible(true)]
  [Guid("70848016-48A0-48F4-BD72-BF4F202D7FE5")]
  public interface IKNmGenmg
  {
    #region Conexion
    void Set_Appserver(String valueA, String valueB);
    #endregion

    /// <summary>
    /// The data arguments are typed object so COM clients can pass variant arrays; the
    /// implementation casts them to object[].
    /// </summary>
    int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);
        int Generic(object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out Object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out Object pDataOut, out string pStError);
        int Progreso(object pDataIn, out Object pDataOut, out string pStError);
        int EjecutarCmd(object pDataIn, out Object pDataOut, out string pStError);
    }
}
