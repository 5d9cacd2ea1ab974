/*
 * Exercises AppServerComClient end to end. Each test instance takes the next loopback port, hosts
 * AppServerService there and points its own client at it, and disposal tears both down. Most tests
 * log in as the one seeded user, seed a provider of their own and check what the client hands
 * back, including how faults, nulls and DBNull cross the bridge. AppServerService keeps users and
 * providers in static dictionaries shared by every host in the process, so provider names carry
 * the port, and a restarted host still knows the user.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using AppServer;
using Xunit;

namespace AppServerComBridge.Tests
{
    /// <summary>
    /// Each test calls AppServerComClient as an older COM client does, against the stand-in
    /// service hosted in this process on a loopback port of its own.
    /// </summary>
    public class AppServerComClientTests : IDisposable
    {
        private static int ultimoPuerto = 18700;
        /// <summary>
        /// Interlocked.Increment gives each new instance a distinct port even if instances are
        /// built concurrently; the first gets 18701.
        /// </summary>
        private readonly string puerto = Interlocked.Increment(ref ultimoPuerto).ToString();
        private ServiceHost host;
        private readonly AppServerComClient cliente = new AppServerComClient();
        private object ownerData = null;

        public AppServerComClientTests()
        {
            // Only ana:clave is registered, and because the user table is static it stays known to
            // later hosts opened with no pairs.
            host = AppServerService.Abrir("127.0.0.1", puerto, new[] { "ana:clave" });
            cliente.Set_Appserver("127.0.0.1", puerto);
        }

        public void Dispose()
        {
            cliente.Dispose();
            // Abort drops the host at once without waiting for the client's open session.
            host.Abort();
        }

        private int Login(string clave, out object datosOut, out string error)
        {
            return cliente.ProgramLogin(new object[] { "ana", clave }, out datosOut, out error);
        }

        private void Login()
        {
            object datosOut;
            string error;
            Assert.Equal(0, Login("clave", out datosOut, out error));
        }

        private static byte[] Paquete(params string[] filas)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", filas));
        }

        private static string Texto(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete);
        }

        // A provider of its own for each test, with the given rows.
        private string Proveedor(params string[] filas)
        {
            // The name is unique per test because the provider table outlives hosts. The call goes
            // through AS_ApplyUpdates, so a login must come first, and its error count is ignored.
            string proveedor = "P" + puerto;
            int errores;
            cliente.AS_ApplyUpdates(proveedor, Paquete(filas), 0, out errores, ref ownerData);
            return proveedor;
        }

        private string GetRecords(string proveedor, int cuenta, string comando, ref object parametros)
        {
            int registros;
            object paquete = cliente.AS_GetRecords(proveedor, cuenta, out registros, 0, comando, ref parametros, ref ownerData);
            // The record count must agree with the number of lines in the packet, for example 1
            // for "ana lopez".
            Assert.Equal(registros, Texto(paquete).Split('\n').Length);
            return Texto(paquete);
        }

        [Fact]
        public void ProgramLogin_answers_a_good_pair_with_0_and_a_wrong_password_with_1_and_the_reason()
        {
            object datosOut;
            string error;
            Assert.Equal(1, Login("mala", out datosOut, out error));
            Assert.Contains("ana", error);
            Assert.Equal(0, Login("clave", out datosOut, out error));
            Assert.Equal(new object[] { "ana" }, datosOut);
        }

        [Fact]
        public void Dispose_closes_the_channel_and_does_nothing_before_Set_Appserver()
        {
            new AppServerComClient().Dispose();
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }

        [Fact]
        public void A_service_fault_reaches_the_caller_as_a_COMException_with_its_text()
        {
            // Before login, the service's session check faults with a text naming ProgramLogin.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => cliente.ActualizarSalidas("P1")).Message + "\n");
            Login();
            object parametros = DBNull.Value;
            // An unknown provider faults with a text containing its name.
            Assert.Contains("NoExiste", Assert.Throws<COMException>(() => GetRecords("NoExiste", -1, "", ref parametros)).Message + "\n");
        }

        [Fact]
        public void AS_ApplyUpdates_stores_the_rows_and_turns_a_null_result_into_DBNull()
        {
            Login();
            int errores;
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Aplicar" + puerto, Paquete("uno", "dos"), 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
            // "tres" is stored, while the blank row " " counts as one error and comes back as the
            // packet " ", which trims to "".
            Assert.Equal("", Texto(cliente.AS_ApplyUpdates("Aplicar" + puerto, Paquete("tres", " "), 0, out errores, ref ownerData)).Trim());
            Assert.Equal(1, errores);
            object parametros = DBNull.Value;
            // The blank row was never stored, so the three good rows come back in insertion order.
            Assert.Equal("uno\ndos\ntres", GetRecords("Aplicar" + puerto, -1, "", ref parametros));
        }

        [Fact]
        public void AS_GetRecords_reads_the_records_and_hands_back_an_empty_Params()
        {
            Login();
            string proveedor = Proveedor("ana lopez", "luis", "ana ruiz");
            object parametros = DBNull.Value;
            // Two rows contain "ana", and a count of 1 keeps only the first.
            Assert.Equal("ana lopez", GetRecords(proveedor, 1, "ana", ref parametros));
            Assert.Equal("", parametros);
            parametros = 7;
            // A null command text is expected to match every row.
            Assert.Equal("ana lopez\nluis\nana ruiz", GetRecords(proveedor, -1, null, ref parametros));
            Assert.Equal("", parametros);
            parametros = new object[] { "a", 1 };
            Assert.Equal("ana ruiz", GetRecords(proveedor, -1, "ruiz", ref parametros));
        }

        [Fact]
        public void Provider_names_params_row_request_and_data_request_reach_the_provider()
        {
            Login();
            string proveedor = Proveedor("uno", "dos", "tres");
            Assert.Contains(proveedor, Texto(cliente.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("3", Texto(cliente.AS_GetParams(proveedor, ref ownerData)));
            // Only stored rows found in the request come back, in stored order, so "cuatro" is
            // dropped and "uno" precedes "tres".
            Assert.Equal("uno\ntres", Texto(cliente.AS_RowRequest(proveedor, Paquete("tres", "uno", "cuatro"), 0, ref ownerData)));
            Assert.Equal("a,1", cliente.AS_DataRequest(proveedor, new object[] { "a", 1 }));
            // The service joins the items with commas, so DBNull must arrive as items that join to
            // "", while a plain string is expected to fail with InvalidCastException.
            Assert.Equal("", cliente.AS_DataRequest(proveedor, DBNull.Value));
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => cliente.AS_DataRequest(proveedor, "a")).Message + "\n");
        }

        [Fact]
        public void AS_Execute_runs_the_command_and_returns_its_Params()
        {
            Login();
            string proveedor = Proveedor("borrar 1", "queda", "borrar 2");
            object parametros = null;
            cliente.AS_Execute(proveedor, "borrar", ref parametros, ref ownerData);
            // Two rows contain "borrar", so both are removed and the removed count comes back as
            // Params.
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void Generic_sends_its_input_and_DBNull_as_one_empty_item()
        {
            Login();
            object datosOut;
            Assert.Equal(2, cliente.Generic(new object[] { "x", 5 }, out datosOut));
            Assert.Equal(new object[] { "x", 5 }, datosOut);
            // The service echoes its input and returns its length, so DBNull arriving as one empty
            // string gives 1 and {""}.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datosOut));
            Assert.Equal(new object[] { "" }, datosOut);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_server_clock()
        {
            // The host runs in this process, so both clocks are the same one and the window only
            // absorbs the call's delay.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_ActualizarSalidas_and_GenerarRMT_act_for_the_session()
        {
            Login();
            System.IO.TextWriter consola = Console.Out;
            System.IO.StringWriter salida = new System.IO.StringWriter();
            // The service reports these calls on Console, which is process-wide, so output is
            // captured here, and finally restores the writer even if a call throws.
            Console.SetOut(salida);
            try
            {
                cliente.AsignaEmpresa(new object[] { "E01" });
                cliente.ActualizarSalidas("NM001");
                Assert.Equal(2, cliente.GenerarRMT(new object[] { "R1", "R2" }));
            }
            finally
            {
                Console.SetOut(consola);
            }
            // Each line ends with the session's user and company, so AsignaEmpresa must run first.
            Assert.Contains("NM001 (ana, E01)", salida.ToString());
            Assert.Contains("R1,R2 (ana, E01)", salida.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_a_path_for_each_program()
        {
            Login();
            object rutas;
            cliente.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "A", "ana", out rutas);
            // "NM001" plus ".exe " plus "/p" gives "NM001.exe /p".
            Assert.Equal(new object[] { "NM001.exe /p", "NM002.exe /p" }, rutas);
        }

        [Fact]
        public void EjecutarSQL_returns_the_server_answer_and_its_reason_on_failure()
        {
            Login();
            object datosOut;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select 1", 2 }, out datosOut, out error));
            Assert.Equal(new object[] { "select 1", 2 }, datosOut);
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out datosOut, out error));
            Assert.NotEmpty(error);
        }

        // Aborts the host and opens a new one on the same port: the client's channel is lost.
        private void Reiniciar()
        {
            host.Abort();
            // The new host starts sessions with no user logged in, but the static user and
            // provider tables keep their entries.
            host = AppServerService.Abrir("127.0.0.1", puerto, new string[0]);
        }

        [Fact]
        public void After_a_server_restart_retrying_calls_reconnect_and_log_in_again_and_the_others_fail()
        {
            Login();
            string proveedor = Proveedor("fila");
            object parametros = null, datosOut;
            string error;

            Reiniciar();
            // AS_Execute is expected to fail after a restart rather than retry, so the test
            // reconnects and logs in by hand.
            Assert.Throws<COMException>(() => cliente.AS_Execute(proveedor, "x", ref parametros, ref ownerData));
            cliente.Set_Appserver("127.0.0.1", puerto);
            Login();
            Reiniciar();
            Assert.Throws<COMException>(() => cliente.Generic(new object[] { "x" }, out datosOut));
            cliente.Set_Appserver("127.0.0.1", puerto);
            Login();

            Reiniciar();
            // GetRecords and EjecutarSQL are expected to reconnect and log in again on their own;
            // "fila" survives because the provider table is static.
            Assert.Equal("fila", GetRecords(proveedor, -1, "", ref parametros));
            Reiniciar();
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select 1" }, out datosOut, out error));
        }
    }
}
