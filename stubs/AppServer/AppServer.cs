// Stand-in for the application server, a whole server of its own that is not rebuilt here. It hosts
// IKNmPcertWCF over net.tcp so that KNmPcert has something to talk to. Its answers are computed from
// what it is sent; there is no database behind it, and provider records live in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPcertBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmPcertWCF
    {
        /// <summary>One line for each call received, in order.</summary>
        public static readonly List<string> Calls = new List<string>();
        static readonly Dictionary<string, List<object>> Records = new Dictionary<string, List<object>>();

        string user;
        object company;

        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on net.tcp://localhost:" + args[0] + "/" + nameof(IKNmPcertWCF));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Hosts the service at the address ServiceWrapper builds for localhost and port.</summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmPcertWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + nameof(IKNmPcertWCF));
            KnownTypesBehavior.Apply(host.Description.Endpoints[0].Contract);
            host.Open();
            return host;
        }

        static string Show(object value)
        {
            var items = value as object[];
            if (items != null)
                return "{" + string.Join(", ", items.Select(Show)) + "}";
            return value is string ? "\"" + value + "\"" : Convert.ToString(value);
        }

        void Log(string operation, bool needsLogin, params object[] args)
        {
            string line = operation + " user=" + user + " company=" + Show(company) + " " + string.Join(" ", args.Select(Show));
            lock (Calls) Calls.Add(line);
            Console.WriteLine(line);
            if (needsLogin && user == null)
                throw new FaultException("The session has not logged in");
        }

        static List<object> Provider(string name)
        {
            List<object> records;
            if (!Records.TryGetValue(name, out records))
                Records[name] = records = new List<object>();
            return records;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", false, (object)pDataIN);
            string name = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            pDataOUT = new object[0];
            if (name == "" || password == "")
            {
                pStError = "User and password are required";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", true, (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor", true);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", true, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", true, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)Path.Combine(pStParams, Convert.ToString(code))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", true, (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", true, (object)pDataIN);
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", true, (object)pDataIN);
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "The statement is empty";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", true, ProviderName, Delta, MaxErrors, OwnerData);
            lock (Records) Provider(ProviderName).AddRange(Delta as object[] ?? new[] { Delta });
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", true, ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] records;
            lock (Records) records = Provider(ProviderName).Take(Count == -1 ? int.MaxValue : Count).ToArray();
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", true, ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames", true);
            lock (Records) return string.Join(",", Records.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", true, ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", true, ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", true, ProviderName, CommandText, Params, OwnerData);
            OwnerData = CommandText;
        }
    }
}
