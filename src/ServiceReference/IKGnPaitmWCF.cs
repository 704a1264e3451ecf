using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KGnPaitmBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", SessionMode = SessionMode.Required,
        ConfigurationName = "ServiceReference.IKGnPaitmWCF")]
    public interface IKGnPaitmWCF
    {
        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/AS_ApplyUpdates",
            ReplyAction = "http://kactus/IKGnPaitmWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
                               ref object OwnerData);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/AS_GetRecords",
            ReplyAction = "http://kactus/IKGnPaitmWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
                             string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/AS_DataRequest",
            ReplyAction = "http://kactus/IKGnPaitmWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/AS_GetProviderNames",
            ReplyAction = "http://kactus/IKGnPaitmWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/AS_GetParams",
            ReplyAction = "http://kactus/IKGnPaitmWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/AS_RowRequest",
            ReplyAction = "http://kactus/IKGnPaitmWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/AS_Execute",
            ReplyAction = "http://kactus/IKGnPaitmWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params,
                        ref object OwnerData);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/ProgramLogin",
            ReplyAction = "http://kactus/IKGnPaitmWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/Generic",
            ReplyAction = "http://kactus/IKGnPaitmWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/BuscarFechaServidor",
            ReplyAction = "http://kactus/IKGnPaitmWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/ActualizarSalidas",
            ReplyAction = "http://kactus/IKGnPaitmWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/BuscarPathProgramaArreglo",
            ReplyAction = "http://kactus/IKGnPaitmWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua,
                                       string pStCodUsua, out object[] pDataOUT);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/GenerarRMT",
            ReplyAction = "http://kactus/IKGnPaitmWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/AsignaEmpresa",
            ReplyAction = "http://kactus/IKGnPaitmWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(
            Action = "http://kactus/IKGnPaitmWCF/EjecutarSQL",
            ReplyAction = "http://kactus/IKGnPaitmWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN ,out object[] pDataOUT, out string pStError);      

    }
}
