using System;
using System.ServiceModel;

namespace KNmPcertBD.ServiceReference
{
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmPcertWCF",
        SessionMode = SessionMode.Required)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IKNmPcertWCF {
		[OperationContract(Action="http://kactus/IKNmPcertWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPcertWCF/AS_ApplyUpdatesResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
		[OperationContract(Action="http://kactus/IKNmPcertWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPcertWCF/AS_GetRecordsResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
		[OperationContract(Action="http://kactus/IKNmPcertWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPcertWCF/AS_DataRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_DataRequest(string ProviderName, object[] Data);
		[OperationContract(Action="http://kactus/IKNmPcertWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPcertWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();
		[OperationContract(Action="http://kactus/IKNmPcertWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPcertWCF/AS_GetParamsResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_GetParams(string ProviderName, ref object OwnerData);
		[OperationContract(Action="http://kactus/IKNmPcertWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPcertWCF/AS_RowRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
		[OperationContract(Action="http://kactus/IKNmPcertWCF/AS_Execute", ReplyAction="http://kactus/IKNmPcertWCF/AS_ExecuteResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
		[OperationContract(Action="http://kactus/IKNmPcertWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPcertWCF/ProgramLoginResponse")]
		[ServiceKnownType(typeof(object[]))]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);


		[OperationContract(Action="http://kactus/IKNmPcertWCF/Generic", ReplyAction="http://kactus/IKNmPcertWCF/GenericResponse")]
		[ServiceKnownType(typeof(object[]))]
		int Generic(object[] pDataIN, out object[] pDataOUT);
		[OperationContract(Action="http://kactus/IKNmPcertWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPcertWCF/BuscarFechaServidorResponse")]
		System.DateTime BuscarFechaServidor();


		[OperationContract(Action="http://kactus/IKNmPcertWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPcertWCF/ActualizarSalidasResponse")]
		void ActualizarSalidas(string pStCodProg);
		[OperationContract(Action="http://kactus/IKNmPcertWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPcertWCF/BuscarPathProgramaArregloResponse")]
		[ServiceKnownType(typeof(object[]))]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
		[OperationContract(Action="http://kactus/IKNmPcertWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPcertWCF/GenerarRMTResponse")]
		[ServiceKnownType(typeof(object[]))]
		int GenerarRMT(object[] pDataIN);
		[OperationContract(Action="http://kactus/IKNmPcertWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPcertWCF/AsignaEmpresaResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AsignaEmpresa(object[] pDataIN);


		[OperationContract(Action="http://kactus/IKNmPcertWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPcertWCF/EjecutarSQLResponse")]
		[ServiceKnownType(typeof(object[]))]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
	}
}
