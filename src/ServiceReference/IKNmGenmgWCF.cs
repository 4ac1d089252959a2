using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace KNmGenmgBD.ServiceReference
{
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmGenmgWCF", SessionMode = SessionMode.Required)]
public interface IKNmGenmgWCF
{
    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmGenmgWCF/AS_ApplyUpdatesResponse")]
    [ServiceKnownType(typeof(object[]))]
    object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmGenmgWCF/AS_GetRecordsResponse")]
    [ServiceKnownType(typeof(object[]))]
    object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmGenmgWCF/AS_DataRequestResponse")]
    [ServiceKnownType(typeof(object[]))]
    object AS_DataRequest(string ProviderName, object[] Data);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmGenmgWCF/AS_GetProviderNamesResponse")]
    object AS_GetProviderNames();

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmGenmgWCF/AS_GetParamsResponse")]
    [ServiceKnownType(typeof(object[]))]
    object AS_GetParams(string ProviderName, ref object OwnerData);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmGenmgWCF/AS_RowRequestResponse")]
    [ServiceKnownType(typeof(object[]))]
    object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/AS_Execute", ReplyAction = "http://kactus/IKNmGenmgWCF/AS_ExecuteResponse")]
    [ServiceKnownType(typeof(object[]))]
    void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmGenmgWCF/ProgramLoginResponse")]
    [ServiceKnownType(typeof(object[]))]
    int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/Generic", ReplyAction = "http://kactus/IKNmGenmgWCF/GenericResponse")]
    [ServiceKnownType(typeof(object[]))]
    int Generic(object[] pDataIN, out object[] pDataOUT);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmGenmgWCF/BuscarFechaServidorResponse")]
    System.DateTime BuscarFechaServidor();

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmGenmgWCF/ActualizarSalidasResponse")]
    void ActualizarSalidas(string pStCodProg);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmGenmgWCF/BuscarPathProgramaArregloResponse")]
    [ServiceKnownType(typeof(object[]))]
    void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmGenmgWCF/GenerarRMTResponse")]
    [ServiceKnownType(typeof(object[]))]
    int GenerarRMT(object[] pDataIN);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmGenmgWCF/AsignaEmpresaResponse")]
    [ServiceKnownType(typeof(object[]))]
    void AsignaEmpresa(object[] pDataIN);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmGenmgWCF/EjecutarSQLResponse")]
    [ServiceKnownType(typeof(object[]))]
    int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/Procesar", ReplyAction = "http://kactus/IKNmGenmgWCF/ProcesarResponse")]
    [ServiceKnownType(typeof(object[]))]
    int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/Progreso", ReplyAction = "http://kactus/IKNmGenmgWCF/ProgresoResponse")]
    [ServiceKnownType(typeof(object[]))]
    int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError);

    [OperationContract(Action = "http://kactus/IKNmGenmgWCF/EjecutarCmd", ReplyAction = "http://kactus/IKNmGenmgWCF/EjecutarCmdResponse")]
    [ServiceKnownType(typeof(object[]))]
    int EjecutarCmd(object[] pDataIn, out object[] pDataOut, out string pStError);
}
}
