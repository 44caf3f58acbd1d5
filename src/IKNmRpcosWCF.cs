using System;

namespace KNmRpcosBD
{
    namespace ServiceReference
    {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0"),
        System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmRpcosWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
        public interface IKNmRpcosWCF
        {

            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmRpcosWCF/AS_ApplyUpdatesResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmRpcosWCF/AS_GetRecordsResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
            
            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmRpcosWCF/AS_DataRequestResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            object AS_DataRequest(string ProviderName, object[] Data);

            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmRpcosWCF/AS_GetProviderNamesResponse")]
            object AS_GetProviderNames();

            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/AS_GetParams", ReplyAction="http://kactus/IKNmRpcosWCF/AS_GetParamsResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            object AS_GetParams(string ProviderName, ref object OwnerData);
            
            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmRpcosWCF/AS_RowRequestResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
            
            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/AS_Execute", ReplyAction="http://kactus/IKNmRpcosWCF/AS_ExecuteResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRpcosWCF/ProgramLoginResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            int ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out string pStError);
            
            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/Generic", ReplyAction="http://kactus/IKNmRpcosWCF/GenericResponse"),
             System.ServiceModel.ServiceKnownType(typeof(object[]))]
            int Generic(Object[] pDataIN, out Object[] pDataOUT);
            
            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmRpcosWCF/BuscarFechaServidorResponse")]
            System.DateTime BuscarFechaServidor();
            
            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmRpcosWCF/ActualizarSalidasResponse")]
            void ActualizarSalidas(string pStCodProg);
            
            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmRpcosWCF/BuscarPathProgramaArregloResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            void BuscarPathProgramaArreglo(Object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object[] pDataOUT);
            
            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/GenerarRMT", ReplyAction="http://kactus/IKNmRpcosWCF/GenerarRMTResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            int GenerarRMT(Object[] pDataIN);
            
            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmRpcosWCF/AsignaEmpresaResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            void AsignaEmpresa(Object[] pDataIN);
            
            [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRpcosWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRpcosWCF/EjecutarSQLResponse"),
            System.ServiceModel.ServiceKnownType(typeof(object[]))]
            int EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError);
        }
    }
}
