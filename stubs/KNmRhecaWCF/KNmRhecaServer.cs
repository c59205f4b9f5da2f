// Stand-in for the Kactus application server: a small WCF service of the IKNmRhecaWCF contract,
// hosted on net.tcp://localhost:{port}/IKNmRhecaWCF, that answers each call from its input and
// from the session's state. No database, no configuration file.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmRhecaBD.ServiceReference;

namespace KNmRhecaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)] // Mono passes a FaultException's reason on only with this
    public class KNmRhecaServer : IKNmRhecaWCF
    {
        private static readonly ConcurrentDictionary<string, object> providers = new ConcurrentDictionary<string, object>();
        private string g_usuario = "";
        private string g_empresa = "";

        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmRhecaServer));
            host.AddServiceEndpoint(typeof(IKNmRhecaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmRhecaWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Start(int.Parse(args[0]));
            Console.WriteLine("KNmRhecaWCF stand-in listening on net.tcp://localhost:" + args[0] + "/IKNmRhecaWCF; Enter stops it");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Close();
        }

        private static object Provider(string ProviderName)
        {
            object data;
            if (!providers.TryGetValue(ProviderName, out data))
                throw new FaultException("Proveedor sin datos: " + ProviderName);
            return data;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            providers[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object data = Provider(ProviderName);
            if (CommandText != "")
                throw new FaultException("CommandText no permitido en " + ProviderName);
            RecsOut = 1;
            return data;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Provider(ProviderName);
            return Data.Length + ":" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", providers.Keys.OrderBy(name => name));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Provider(ProviderName);
            return ProviderName + "(" + OwnerData + ")";
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Provider(ProviderName);
            return RequestType + ":" + Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider(ProviderName);
            Params = ProviderName + ": " + CommandText + "(" + Params + ")";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = Convert.ToString(pDataIN[0]);
            if (usuario == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario no valido";
                return 1;
            }
            g_usuario = usuario;
            pDataOUT = new object[] { "Bienvenido " + usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { g_empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas " + g_usuario + " " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => (object)(string.Join("/", g_empresa, pStTipUsua, pStCodUsua, programa) + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Console.WriteLine("GenerarRMT " + g_empresa + " " + string.Join(",", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            g_empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (g_usuario == "")
            {
                pDataOUT = new object[0];
                pStError = "Sesion sin login";
                return 1;
            }
            pDataOUT = new object[] { g_empresa + ": " + pDataIN[0] };
            pStError = "";
            return 0;
        }
    }
}
