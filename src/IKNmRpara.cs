/*
 * Declares the COM-visible interface, with a fixed GUID, through which COM clients reach the
 * login, server date, SQL and generic data calls that KNmRpara forwards to its WCF service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRparaBD
{

    [ComVisible(true)]
    [Guid("6612F283-0351-4110-B0ED-CD9B77E8C9C7")]
    public interface IKNmRpara
    {
        #region Methods
        /// <summary>
        /// KNmRpara builds its service channel here, so this must run before any other member is
        /// called.
        /// </summary>
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        System.Int32 Generic(System.Object pDataIN, out System.Object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(System.String pStCodProg);
        void BuscarPathProgramaArreglo(System.Object pArrPrograma, System.String pStParams, System.String pStTipUsua, System.String pStCodUsua, out System.Object pDataOUT);
        System.Int32 GenerarRMT(System.Object pDataIN);
        void AsignaEmpresa(System.Object pDataIN);
        System.Int32 EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out System.String pStError);
        #endregion methods
    }
}
