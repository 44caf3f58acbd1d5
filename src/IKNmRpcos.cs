/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KNmRpcos implements for
 * COM callers: endpoint setup, login, generic requests, server date, SQL execution and related
 * calls. Array data is typed as Object so COM variants can be passed.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRpcosBD
{
    [Guid("2E572636-7754-4198-8D17-819A805E27DB"), ComVisible(true)]
    public interface IKNmRpcos
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }
}
