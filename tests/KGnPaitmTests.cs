/*
 * Drives each KGnPaitm operation against an in-process application server and checks what comes
 * back through the client. Each test gets a new Servidor on a free loopback port, which is aborted
 * when the test is disposed. Helpers log in, pack rows as UTF-8 lines joined by newlines, and
 * write or read providers. The server keeps provider rows in a static table shared by every
 * session in the process, and each test here uses a provider name that no other test uses.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KGnPaitmBD;
using Xunit;

namespace KGnPaitmBD.Tests
{
    /// <summary>
    /// Starts the stand-in application server on a free port of this machine, with an idle time
    /// of two seconds. Each test gets its own: Mono's net.tcp listener loses a connection that
    /// arrives while another session of the same host is being closed, and that client then
    /// waits for ever.
    /// </summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// Kept as text because Set_Appserver takes the port as a string.
        /// </summary>
        public readonly string Puerto;
        private readonly ServiceHost host;

        public Servidor()
        {
            // Port 0 lets the system choose a free port. The listener is stopped right after
            // reading the port so the host can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            // The 2-second idle time lets the expiry test wait only 3.5 seconds.
            host = AppServer.Program.Iniciar(int.Parse(Puerto), 2);
        }

        public void Dispose()
        {
            // Abort ends the host at once, without waiting for open client sessions to close.
            host.Abort();
        }
    }

    public class KGnPaitmTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own server, and
        /// disposes it afterwards.
        /// </summary>
        private readonly Servidor servidor = new Servidor();

        public void Dispose()
        {
            servidor.Dispose();
        }

        /// <summary>
        /// The server echoes the user chosen here in Generic and EjecutarSQL answers, and puts it
        /// in front of SALIDAS rows.
        /// </summary>
        private KGnPaitm Conectar(string usuario = "ana")
        {
            KGnPaitm kg = new KGnPaitm();
            kg.Set_Appserver("localhost", servidor.Puerto);
            object salida;
            string error;
            Assert.Equal(0, kg.ProgramLogin(new object[] { usuario, "clave" }, out salida, out error));
            return kg;
        }

        private static byte[] Paquete(params string[] filas)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", filas));
        }

        private static string[] Filas(object paquete)
        {
            // Empty entries are dropped, so an empty packet yields no rows rather than one empty
            // row.
            return Encoding.UTF8.GetString((byte[])paquete).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static void Agregar(KGnPaitm kg, string proveedor, params string[] filas)
        {
            object dueño = null;
            int errores;
            // The server answers null, and the client hands this back as DBNull.Value.
            Assert.Equal(DBNull.Value, kg.AS_ApplyUpdates(proveedor, Paquete(filas), -1, out errores, ref dueño));
        }

        private static string[] Registros(KGnPaitm kg, string proveedor, int cuantos, object parametros)
        {
            object dueño = null;
            int leidos;
            // Keeps the sent value, because parametros is passed by ref and comes back as the
            // array the client sent.
            object enviado = parametros;
            string[] filas = Filas(kg.AS_GetRecords(proveedor, cuantos, out leidos, 0, null, ref parametros, ref dueño));
            Assert.Equal(filas.Length, leidos);
            // The client sends parameters as an array. DBNull becomes one empty string and a
            // single value becomes one item: for example, "luis" comes back as {"luis"}.
            Assert.Equal(new[] { enviado is DBNull ? "" : enviado }, parametros);
            return filas;
        }

        [Fact]
        public void Conecta_rechaza_o_acepta_el_login_y_cierra_el_canal()
        {
            KGnPaitm kg = new KGnPaitm();
            kg.Set_Appserver("localhost", servidor.Puerto);
            object salida;
            string error;
            Assert.Equal(1, kg.ProgramLogin(new object[] { "ana", "" }, out salida, out error));
            Assert.Equal("Usuario o clave vacíos", error);
            Assert.Equal(0, kg.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ana" }, salida);
            // Reads the private channel field com by reflection, to check that a second
            // Set_Appserver closes the earlier channel.
            IClientChannel anterior = (IClientChannel)typeof(KGnPaitm).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kg);
            kg.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(CommunicationState.Closed, anterior.State);
            kg.Dispose();
            // After Dispose, a call fails with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kg.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ApplyUpdates_y_GetRecords_con_parametros_DBNull_o_un_valor()
        {
            KGnPaitm kg = Conectar();
            Agregar(kg, "CLIENTES", "1 ana", "2 luis", "3 eva");
            // The empty-string parameter is contained in every row, so only Count limits the
            // result: 2 of 3 rows.
            Assert.Equal(new[] { "1 ana", "2 luis" }, Registros(kg, "CLIENTES", 2, DBNull.Value));
            // Count -1 means no limit, and only rows containing "luis" pass.
            Assert.Equal(new[] { "2 luis" }, Registros(kg, "CLIENTES", -1, "luis"));
        }

        [Fact]
        public void GetProviderNames_lista_los_proveedores()
        {
            KGnPaitm kg = Conectar();
            Agregar(kg, "NOMBRES", "x");
            // Names come sorted and joined by newlines. Providers from other tests may also be
            // listed, so the check uses Contains.
            Assert.Contains("NOMBRES", ((string)kg.AS_GetProviderNames()).Split('\n'));
        }

        [Fact]
        public void GetParams_devuelve_OwnerData_por_referencia()
        {
            KGnPaitm kg = Conectar();
            Agregar(kg, "PARAMS", "a", "b");
            object dueño = "dueño:";
            // 2 is the row count. The server appends the provider name to OwnerData, and the ref
            // carries it back.
            Assert.Equal(2, kg.AS_GetParams("PARAMS", ref dueño));
            Assert.Equal("dueño:PARAMS", dueño);
        }

        [Fact]
        public void RowRequest_devuelve_las_filas_pedidas()
        {
            KGnPaitm kg = Conectar();
            Agregar(kg, "FILAS", "10 a", "11 b", "20 c");
            object dueño = null;
            // The first row of the packet acts as a prefix: "1" matches "10 a" and "11 b" but not
            // "20 c".
            Assert.Equal(new[] { "10 a", "11 b" }, Filas(kg.AS_RowRequest("FILAS", Paquete("1"), 0, ref dueño)));
        }

        [Fact]
        public void DataRequest_envia_el_arreglo_y_DBNull_como_vacio()
        {
            KGnPaitm kg = Conectar();
            Assert.Equal("P:2:a,b", kg.AS_DataRequest("P", new object[] { "a", "b" }));
            // DBNull goes out as a one-item array holding an empty string, so the server reports
            // length 1 and an empty item.
            Assert.Equal("P:1:", kg.AS_DataRequest("P", DBNull.Value));
            // A plain string is not accepted as Data. The client raises InvalidCastException, not
            // COMException.
            Assert.Throws<InvalidCastException>(() => kg.AS_DataRequest("P", "a"));
        }

        [Fact]
        public void Execute_ejecuta_el_comando_en_el_proveedor()
        {
            KGnPaitm kg = Conectar();
            Agregar(kg, "EXEC", "x1", "y1", "x2");
            object parametros = null;
            object dueño = null;
            kg.AS_Execute("EXEC", "x", ref parametros, ref dueño);
            // The two rows containing "x" are removed, and that count comes back through Params.
            Assert.Equal(2, parametros);
            Assert.Equal(new[] { "y1" }, Registros(kg, "EXEC", -1, DBNull.Value));
        }

        [Fact]
        public void Generic_envia_el_arreglo_y_DBNull_como_vacio()
        {
            KGnPaitm kg = Conectar();
            object salida;
            Assert.Equal(2, kg.Generic(new object[] { "a", 5 }, out salida));
            // The answer starts with the session's user and company. The company is empty because
            // AsignaEmpresa was not called.
            Assert.Equal(new object[] { "ana", "", "a", 5 }, salida);
            Assert.Equal(1, kg.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "ana", "", "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_el_reloj_del_servidor()
        {
            KGnPaitm kg = Conectar();
            Assert.InRange(kg.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_registra_la_salida()
        {
            KGnPaitm kg = Conectar("luis");
            kg.ActualizarSalidas("PROG7");
            Assert.Equal(new[] { "luis PROG7" }, Registros(kg, "SALIDAS", -1, "PROG7"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_una_ruta_por_programa()
        {
            KGnPaitm kg = Conectar();
            object salida;
            kg.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x=1", "A", "ana", out salida);
            // The company is empty here, so each path has the form
            // company/type/user/program?params and begins with a slash.
            Assert.Equal(new object[] { "/A/ana/P1?x=1", "/A/ana/P2?x=1" }, salida);
        }

        [Fact]
        public void GenerarRMT_envia_el_arreglo()
        {
            Assert.Equal(2, Conectar().GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void AsignaEmpresa_fija_la_empresa_de_la_sesion()
        {
            KGnPaitm kg = Conectar();
            kg.AsignaEmpresa(new object[] { "E1" });
            object salida;
            kg.Generic(new object[0], out salida);
            // With no items sent, the answer is just the user and the company now fixed for this
            // session.
            Assert.Equal(new object[] { "ana", "E1" }, salida);
        }

        [Fact]
        public void EjecutarSQL_envia_la_sentencia_y_sus_valores()
        {
            object salida;
            string error;
            Assert.Equal(0, Conectar().EjecutarSQL(new object[] { "SELECT ?", 5 }, out salida, out error));
            Assert.Equal(new object[] { "ana", "", "SELECT ?", 5 }, salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void Una_falla_del_servicio_llega_como_COMException_con_su_mensaje()
        {
            object salida;
            string error;
            COMException e = Assert.Throws<COMException>(() => Conectar().EjecutarSQL(new object[] { "" }, out salida, out error));
            // The message the server put in the fault reaches the caller unchanged.
            Assert.Equal("Sentencia vacía", e.Message);
        }

        [Fact]
        public void Una_sesion_vencida_se_reconecta_o_se_informa()
        {
            KGnPaitm sql = Conectar("ana");
            KGnPaitm registros = Conectar("luis");
            KGnPaitm generic = Conectar("eva");
            Agregar(registros, "VENCIDA", "v1");
            // Waiting 3.5 seconds passes the 2-second idle limit, so the server aborts all three
            // sessions.
            Thread.Sleep(3500);
            object salida;
            string error;
            // The call succeeds and still carries "ana", so the client opened a new session and
            // logged in again as the same user.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "ana", "", "SELECT 1" }, salida);
            // AS_GetRecords recovers the same way. The row is still there because providers are
            // kept outside the session.
            Assert.Equal(new[] { "v1" }, Registros(registros, "VENCIDA", -1, DBNull.Value));
            // Generic does not reconnect, and the expiry arrives as a COMException with the
            // inactivity message.
            COMException e = Assert.Throws<COMException>(() => generic.Generic(DBNull.Value, out salida));
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }

        [Fact]
        public void Una_llamada_antes_de_Set_Appserver_da_COMException()
        {
            Assert.Throws<COMException>(() => new KGnPaitm().BuscarFechaServidor());
        }
    }
}
