/*
 * Defines the WCF service contract spoken by KNmIcapo's channel. Each operation is bound to a
 * request Action and a matching ReplyAction in the service namespace. The signatures take object[]
 * where the COM-facing wrapper takes object, so the wrapper casts or wraps its COM variants into
 * these arrays before each call and passes back the arrays the service fills.
 */
namespace KNmIcapoBD.ServiceReference {
    /// <summary>
    /// SessionMode.Required makes every call over one channel part of one server session; a rebuilt
    /// channel starts a new session, which InicializaServer follows with a fresh login.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmIcapoWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IKNmIcapoWCF {
        
        /// <summary>
        /// ServiceKnownType(object[]) lets object-typed parameters and results, such as Delta and
        /// the return value, carry object arrays through serialization.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmIcapoWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is a typed object[] passed by ref, which is why AS_GetRecords wraps a single
        /// value into a one-element array before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmIcapoWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is typed object[], matching the array AS_DataRequest builds from DBNull or casts
        /// from its input.
        /// </summary>
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmIcapoWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmIcapoWCF/AS_GetProviderNamesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/AS_GetParams", ReplyAction="http://kactus/IKNmIcapoWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmIcapoWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/AS_Execute", ReplyAction="http://kactus/IKNmIcapoWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// The int status is passed back by the wrapper unchanged; InicializaServer treats a value
        /// of 1 as a failed login.
        /// </summary>
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/ProgramLogin", ReplyAction="http://kactus/IKNmIcapoWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/Generic", ReplyAction="http://kactus/IKNmIcapoWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// This operation has no known-type attribute because it takes no parameters and returns a
        /// plain DateTime; ActualizarSalidas likewise takes only a string.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmIcapoWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmIcapoWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmIcapoWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/GenerarRMT", ReplyAction="http://kactus/IKNmIcapoWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmIcapoWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// pStError is filled by the service and returned directly to the COM caller, alongside the
        /// output array and the int result.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIcapoWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmIcapoWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
