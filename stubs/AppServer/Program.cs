// Stand-in for the application server that KGnPaitm talks to: a plain, in-memory implementation
// of IKGnPaitmWCF over net.tcp, one instance per session. The real server is another program and
// is not to be had here. Usage: mono AppServer.exe <port> <idle seconds>
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KGnPaitmBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        /// <summary>
        /// Seconds after which an idle session is ended, as the real server's inactivity timeout.
        /// </summary>
        public static int SegundosInactividad;

        public static void Main(string[] args)
        {
            ServiceHost host = Iniciar(int.Parse(args[0]), int.Parse(args[1]));
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Iniciar(int puerto, int segundosInactividad)
        {
            SegundosInactividad = segundosInactividad;
            ServiceHost host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IKGnPaitmWCF), new NetTcpBinding(SecurityMode.None),
                                    "net.tcp://localhost:" + puerto + "/KGnPaitmWCF");
            host.Open();
            return host;
        }
    }

    /// <summary>
    /// Mono sends a fault's own message only when exception details are included.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession,
        IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKGnPaitmWCF
    {
        /// <summary>
        /// Providers by name, each a list of text rows, shared by every session.
        /// </summary>
        private static readonly Dictionary<string, List<string>> proveedores =
            new Dictionary<string, List<string>>();
        private string usuario = "";
        private string empresa = "";
        private Timer reloj;

        /// <summary>
        /// Restarts the idle count of this session; when it runs out the session's channel is
        /// aborted.
        /// </summary>
        private void Actividad()
        {
            if (reloj == null)
            {
                IContextChannel canal = OperationContext.Current.Channel;
                reloj = new Timer(estado => canal.Abort());
            }
            reloj.Change(Program.SegundosInactividad * 1000, Timeout.Infinite);
        }

        private static string Texto(object[] datos, int indice)
        {
            return datos != null && datos.Length > indice ? Convert.ToString(datos[indice]) : "";
        }

        private static List<string> Filas(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete)
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static byte[] Paquete(IEnumerable<string> filas)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", filas));
        }

        private static List<string> Proveedor(string nombre)
        {
            List<string> filas;
            if (!proveedores.TryGetValue(nombre ?? "", out filas))
            {
                throw new FaultException("Proveedor desconocido: " + nombre);
            }
            return filas;
        }

        private static void Agregar(string nombre, IEnumerable<string> filas)
        {
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(nombre))
                {
                    proveedores[nombre] = new List<string>();
                }
                proveedores[nombre].AddRange(filas);
            }
        }

        /// <summary>
        /// The session's user and company followed by the items that arrived.
        /// </summary>
        private object[] Eco(object[] datos)
        {
            return new object[] { usuario, empresa }.Concat(datos ?? new object[0]).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
                                      out int ErrorCount, ref object OwnerData)
        {
            Actividad();
            Agregar(ProviderName, Filas(Delta));
            ErrorCount = 0;
            return null;
        }

        /// <summary>
        /// Up to Count rows (all for -1) that contain the text of every parameter.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
                                    string CommandText, ref object[] Params, ref object OwnerData)
        {
            Actividad();
            object[] ps = Params;
            lock (proveedores)
            {
                List<string> filas = Proveedor(ProviderName)
                    .Where(f => ps.All(p => f.Contains(Convert.ToString(p))))
                    .Take(Count == -1 ? int.MaxValue : Count).ToList();
                RecsOut = filas.Count;
                return Paquete(filas);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Actividad();
            return ProviderName + ":" + Data.Length + ":" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Actividad();
            lock (proveedores)
            {
                return string.Join("\n", proveedores.Keys.OrderBy(n => n));
            }
        }

        /// <summary>
        /// The number of rows of the provider; OwnerData comes back with the provider's name.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Actividad();
            lock (proveedores)
            {
                OwnerData = OwnerData + ProviderName;
                return Proveedor(ProviderName).Count;
            }
        }

        /// <summary>
        /// The rows of the provider that begin with the row asked for.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType,
                                    ref object OwnerData)
        {
            Actividad();
            string clave = Filas(Row).FirstOrDefault() ?? "";
            lock (proveedores)
            {
                return Paquete(Proveedor(ProviderName).Where(f => f.StartsWith(clave)));
            }
        }

        /// <summary>
        /// Removes the rows of the provider that contain CommandText; Params comes back with how
        /// many were removed.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params,
                               ref object OwnerData)
        {
            Actividad();
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("Comando vacío");
            }
            lock (proveedores)
            {
                Params = Proveedor(ProviderName).RemoveAll(f => f.Contains(CommandText));
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Actividad();
            string user = Texto(pDataIN, 0);
            if (user == "" || Texto(pDataIN, 1) == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Actividad();
            pDataOUT = Eco(pDataIN);
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Actividad();
            return DateTime.Now;
        }

        /// <summary>
        /// Records the exit of the program as a row "user program" of the provider SALIDAS.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            Actividad();
            Agregar("SALIDAS", new[] { usuario + " " + pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams,
                                              string pStTipUsua, string pStCodUsua,
                                              out object[] pDataOUT)
        {
            Actividad();
            pDataOUT = pArrPrograma.Select(p => (object)(empresa + "/" + pStTipUsua + "/" + pStCodUsua
                                                         + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Actividad();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Actividad();
            empresa = Texto(pDataIN, 0);
        }

        /// <summary>
        /// Answers with the session's user and company and the statement with its values.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Actividad();
            if (Texto(pDataIN, 0) == "")
            {
                throw new FaultException("Sentencia vacía");
            }
            pDataOUT = Eco(pDataIN);
            pStError = "";
            return 0;
        }
    }
}
