// Stand-in for the Kactus application server, which can't be had here: it hosts the IKNmIcapoWCF
// contract on net.tcp so that KNmIcapo's code can run. State is held in memory and every answer is
// computed from what it is sent. Run with Mono: mono KactusServer.exe PORT
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using KNmIcapoBD.ServiceReference;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KactusService : IKNmIcapoWCF
    {
        static readonly Dictionary<string, List<object[]>> Providers = new Dictionary<string, List<object[]>>();
        string user;
        object company;

        void Session()
        {
            if (user == null)
            {
                throw new FaultException("La sesion no ha sido iniciada");
            }
        }

        List<object[]> Rows(string ProviderName)
        {
            Session();
            List<object[]> rows;
            if (!Providers.TryGetValue(ProviderName, out rows))
            {
                throw new FaultException("Proveedor no existe: " + ProviderName);
            }
            return rows;
        }

        static bool IsEmpty(object value)
        {
            return value == null || value as string == "";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Session();
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                {
                    Providers[ProviderName] = new List<object[]>();
                }
                List<object[]> rows = Providers[ProviderName];
                foreach (object[] row in (object[])Delta)
                {
                    int index = rows.FindIndex(r => Equals(r[0], row[0]));
                    if (index >= 0) rows[index] = row; else rows.Add(row);
                }
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object key = Params != null && Params.Length > 0 ? Params[0] : null;
            lock (Providers)
            {
                IEnumerable<object[]> rows = Rows(ProviderName).Where(r => IsEmpty(key) || Equals(r[0], key));
                object[] records = (Count >= 0 ? rows.Take(Count) : rows).ToArray<object>();
                RecsOut = records.Length;
                return records;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            lock (Providers)
            {
                return Rows(ProviderName).Where(r => Data.Contains(r[0])).ToArray<object>();
            }
        }

        public object AS_GetProviderNames()
        {
            Session();
            lock (Providers)
            {
                return Providers.Keys.OrderBy(n => n, StringComparer.Ordinal).ToArray<object>();
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Providers)
            {
                return Rows(ProviderName).Select(r => r[0]).ToArray();
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Providers)
            {
                return Rows(ProviderName).FirstOrDefault(r => Equals(r[0], Row));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object key = Params is object[] ? ((object[])Params)[0] : Params;
            lock (Providers)
            {
                List<object[]> rows = Rows(ProviderName);
                if (CommandText != "DELETE")
                {
                    throw new FaultException("Comando no soportado: " + CommandText);
                }
                rows.RemoveAll(r => Equals(r[0], key));
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || IsEmpty(pDataIN[0]) || IsEmpty(pDataIN[1]))
            {
                pStError = "Usuario o clave no valido";
                return 1;
            }
            user = pDataIN[0].ToString();
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Session();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Session();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Session();
            Console.WriteLine("salida " + user + " " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Session();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Session();
            Console.WriteLine("rmt " + string.Join(" ", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Session();
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Session();
            pDataOUT = null;
            if (IsEmpty(pDataIN[0]))
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0], user };
            pStError = "";
            return 0;
        }
    }

    // Mono ignores [ServiceKnownType(typeof(object[]))]: this serializer behavior adds it.
    class ArrayKnownSerializer : DataContractSerializerOperationBehavior
    {
        public ArrayKnownSerializer(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }
    }

    // Mono's fault reply has no RelatesTo and can't be written without a code: this handler builds one that can.
    class FaultReply : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (OperationContext.Current == null) return;
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Receiver"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string address = "net.tcp://127.0.0.1:" + args[0] + "/IKNmIcapoWCF";
            ServiceHost host = new ServiceHost(typeof(KactusService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmIcapoWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ArrayKnownSerializer(operation));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(new FaultReply());
            }
            Console.WriteLine("KactusServer escucha en " + address);
            Console.In.ReadToEnd();
            host.Close();
        }
    }
}
