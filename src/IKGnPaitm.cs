/*
 * Declares the COM-visible contract, with a fixed GUID, that COM clients use to reach the service.
 * Its data parameters are plain object values, so callers can pass untyped arrays.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KGnPaitmBD
{
    [ComVisible(true)]
    [Guid("00823E94-CFFD-4049-ADEF-0EC0FF7E2AB9")]
    public interface IKGnPaitm
    {
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// Returns an int status; a value of 1 makes the implementing class throw p_txtError as a
        /// COMException when it logs in again after a reconnect.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                       string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError); 

    }
}
