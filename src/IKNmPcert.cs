/*
 * Declares the COM-visible interface, under a fixed GUID, that KNmPcert implements. Set_Appserver
 * must be called before the other members, because only it gives the implementation a channel to
 * forward their calls to.
 */
using System;

using System.Runtime.InteropServices;

namespace KNmPcertBD
{
    [ComVisible(true)]
    [Guid("BC9F4450-FBD1-4043-BCA5-9E4D94FA0944")]
    public interface IKNmPcert
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        
    }
}
