/*
 * Each test gets a fresh host on a free loopback port and a fresh KNmIctsa, and the fixture's
 * Dispose tears both down. Tests log in through Entrar and store packets through Paquete. Server
 * messages are expected to surface as COMException text. Provider packets live in a static
 * dictionary on the server, so they persist across host restarts and across tests in the same
 * process. CortarSesion restarts the host to cut a session, which lets the tests check how
 * KNmIctsa recovers.
 */
using AppServer;
using KNmIctsaBD;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace Tests
{
  /// <summary>
  /// Drives KNmIctsa as its COM client does, against the stand-in server hosted on a loopback port.
  /// </summary>
  public class KNmIctsaTests : IDisposable
  {
    private readonly int puerto;
    private ServiceHost host;
    private readonly KNmIctsa servidor = new KNmIctsa();
    /// <summary>
    /// datos, error, propietario and cantidad are shared out/ref targets that each call overwrites.
    /// </summary>
    private object datos;
    private string error;
    private object propietario;
    private int cantidad;

    public KNmIctsaTests()
    {
      // Port 0 makes the system pick a free port. The listener is stopped right away so the host
      // can bind that port.
      TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
      libre.Start();
      puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
      libre.Stop();
      host = ServidorAplicacion.Iniciar(puerto, "KNmIctsa");
    }

    public void Dispose()
    {
      servidor.Dispose();
      host.Abort();
    }

    /// <summary>
    /// The result is the login code, and datos and error hold the server's out values afterwards.
    /// </summary>
    private int Entrar(string usuario = "ana")
    {
      servidor.Set_Appserver("localhost:" + puerto, "KNmIctsa");
      return servidor.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
    }

    private void Paquete(string proveedor, params byte[] paquete)
    {
      // cantidad receives ErrorCount, which is 0 because a byte array is accepted.
      servidor.AS_ApplyUpdates(proveedor, paquete, 0, out cantidad, ref propietario);
    }

    /// <summary>
    /// Logs in as usuario on a new channel, then drops that session: the host is ended and a new one
    /// is opened at the same address.
    /// </summary>
    private void CortarSesion(string usuario)
    {
      // Aborting the host drops every session. The new host creates new per-session instances with
      // no logged-in user, but the static packets remain.
      Entrar(usuario);
      host.Abort();
      host = ServidorAplicacion.Iniciar(puerto, "KNmIctsa");
    }

    [Fact]
    public void Set_Appserver_lleva_las_llamadas_a_ese_servidor()
    {
      servidor.Set_Appserver("localhost:" + puerto, "KNmIctsa");
      // Without a login, the server's check throws, so this message shows the call reached this
      // host.
      COMException ex = Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
      Assert.Equal("BuscarFechaServidor: no se ha iniciado sesión", ex.Message);
    }

    [Fact]
    public void ProgramLogin_devuelve_el_codigo_los_datos_y_el_error_del_servidor()
    {
      Assert.Equal(0, Entrar());
      Assert.Equal("ana", ((object[])datos)[0]);
      Assert.Equal("", error);
      // A refused login comes back as code 1 with the error text, not as an exception.
      Assert.Equal(1, servidor.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
      Assert.Equal("Usuario vacío", error);
    }

    [Fact]
    public void AS_GetRecords_envia_Params_como_arreglo_y_lo_deja_vacio()
    {
      Entrar();
      Paquete("Registros", 1, 2);
      Paquete("Registros", 3);
      object parametros = DBNull.Value;
      // Packets {1,2} and {3} are joined into {1,2,3}, and RecsOut is 2. The null CommandText
      // arrives as '' and the DBNull Params as [''].
      Assert.Equal(new byte[] { 1, 2, 3 }, servidor.AS_GetRecords("Registros", -1, out cantidad, 0, null, ref parametros, ref propietario));
      Assert.Equal(2, cantidad);
      Assert.Equal("'' ['']", propietario);
      parametros = 5;
      servidor.AS_GetRecords("Registros", -1, out cantidad, 0, "SELECT", ref parametros, ref propietario);
      // A scalar Params of 5 arrives wrapped as [5], and KNmIctsa leaves the caller's Params as ""
      // afterwards.
      Assert.Equal("'SELECT' [5]", propietario);
      Assert.Equal("", parametros);
      parametros = new object[] { "a", 7 };
      servidor.AS_GetRecords("Registros", -1, out cantidad, 0, "SELECT", ref parametros, ref propietario);
      Assert.Equal("'SELECT' ['a', 7]", propietario);
    }

    [Fact]
    public void AS_ApplyUpdates_devuelve_DBNull_por_null_y_pasa_ErrorCount()
    {
      Entrar();
      // The server returns null for an accepted delta, and KNmIctsa hands it to the caller as
      // DBNull.
      Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("Cambios", new byte[] { 9 }, 0, out cantidad, ref propietario));
      Assert.Equal(0, cantidad);
      // A delta that is not a byte array is echoed back with ErrorCount 1.
      Assert.Equal("rechazado", servidor.AS_ApplyUpdates("Cambios", "rechazado", 0, out cantidad, ref propietario));
      Assert.Equal(1, cantidad);
    }

    [Fact]
    public void AS_DataRequest_envia_DBNull_como_arreglo_vacio()
    {
      Entrar();
      Paquete("Pedidos", 1);
      // The trailing 1 is the provider's packet count.
      Assert.Equal("Pedidos [''] 1", servidor.AS_DataRequest("Pedidos", DBNull.Value));
      Assert.Equal("Pedidos ['x', 2] 1", servidor.AS_DataRequest("Pedidos", new object[] { "x", 2 }));
    }

    [Fact]
    public void AS_GetProviderNames_devuelve_los_proveedores()
    {
      Entrar();
      Paquete("Nombres", 1);
      // Contains is used because the shared dictionary may also hold providers added by other
      // tests.
      Assert.Contains("Nombres", ((string)servidor.AS_GetProviderNames()).Split(','));
    }

    [Fact]
    public void AS_GetParams_devuelve_el_dato_del_proveedor()
    {
      Entrar();
      Paquete("Parametros", 1);
      Paquete("Parametros", 2);
      Assert.Equal(2, servidor.AS_GetParams("Parametros", ref propietario));
      Assert.Equal("Parametros", propietario);
    }

    [Fact]
    public void AS_RowRequest_devuelve_la_fila()
    {
      Entrar();
      Paquete("Filas", 1);
      Paquete("Filas", 2);
      // Row {2} matches the second packet, so the index is 1. OwnerData echoes RequestType 4.
      Assert.Equal(1, servidor.AS_RowRequest("Filas", new byte[] { 2 }, 4, ref propietario));
      Assert.Equal(4, propietario);
    }

    [Fact]
    public void AS_Execute_devuelve_Params_y_OwnerData()
    {
      Entrar();
      Paquete("Comandos", 1);
      object parametros = "p";
      servidor.AS_Execute("Comandos", "BORRAR", ref parametros, ref propietario);
      // Params comes back replaced by the packet count, 1.
      Assert.Equal(1, parametros);
      Assert.Equal("BORRAR Comandos", propietario);
    }

    [Fact]
    public void Generic_envia_DBNull_como_arreglo_vacio()
    {
      Entrar();
      // DBNull arrives as one empty string, so the echoed array has length 1.
      Assert.Equal(1, servidor.Generic(DBNull.Value, out datos));
      Assert.Equal(new object[] { "" }, datos);
      Assert.Equal(2, servidor.Generic(new object[] { "a", 3 }, out datos));
      Assert.Equal(new object[] { "a", 3 }, datos);
    }

    [Fact]
    public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
    {
      Entrar();
      Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_llega_al_servidor()
    {
      Entrar();
      servidor.ActualizarSalidas("NM001");
      servidor.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
      // The server keeps the program code in the session, and EjecutarSQL returns it as element 3.
      Assert.Equal("NM001", ((object[])datos)[3]);
    }

    [Fact]
    public void BuscarPathProgramaArreglo_devuelve_las_rutas()
    {
      Entrar();
      servidor.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "x=1", "A", "ana", out datos);
      // Each path is built as type/user/program?params.
      Assert.Equal(new object[] { "A/ana/NM001?x=1", "A/ana/NM002?x=1" }, datos);
    }

    [Fact]
    public void GenerarRMT_devuelve_el_codigo_del_servidor()
    {
      Entrar();
      Assert.Equal(3, servidor.GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void AsignaEmpresa_queda_en_la_sesion()
    {
      Entrar();
      servidor.AsignaEmpresa(new object[] { "01" });
      servidor.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
      Assert.Equal("01", ((object[])datos)[2]);
    }

    [Fact]
    public void EjecutarSQL_devuelve_el_resultado_y_el_error()
    {
      Entrar();
      Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
      // Company and program default to "" in a new session.
      Assert.Equal(new object[] { "SELECT 1", "ana", "", "" }, datos);
      Assert.Equal(1, servidor.EjecutarSQL(new object[] { "" }, out datos, out error));
      Assert.Equal("Sentencia vacía", error);
    }

    [Fact]
    public void Procesar_devuelve_el_resultado()
    {
      Entrar();
      // The per-session process counter starts at 0, so the first call reports 1.
      Assert.Equal(1, servidor.Procesar(new object[] { "nomina" }, out datos, out error));
      Assert.Equal(new object[] { "ana", "", 1 }, datos);
      Assert.Equal("", error);
    }

    [Fact]
    public void progreso_devuelve_el_avance()
    {
      Entrar();
      servidor.Procesar(new object[] { "nomina" }, out datos, out error);
      servidor.Procesar(new object[] { "nomina" }, out datos, out error);
      Assert.Equal(2, servidor.progreso(new object[] { "nomina" }, out datos, out error));
      Assert.Equal(new object[] { "nomina" }, datos);
    }

    [Fact]
    public void Dispose_cierra_el_canal()
    {
      Entrar();
      servidor.Dispose();
      Assert.Throws<COMException>(() => servidor.GenerarRMT(new object[] { "a" }));
    }

    [Fact]
    public void Un_fallo_del_servidor_llega_como_COMException_sin_reintento()
    {
      Entrar();
      object parametros = DBNull.Value;
      // The server's fault for the unknown provider reaches the caller as a COMException with the
      // same text.
      COMException ex = Assert.Throws<COMException>(() => servidor.AS_GetRecords("Ninguno", -1, out cantidad, 0, "", ref parametros, ref propietario));
      Assert.Equal("Proveedor desconocido: Ninguno", ex.Message);
    }

    [Fact]
    public void Tras_una_sesion_cortada_los_miembros_que_reintentan_entran_de_nuevo()
    {
      Entrar();
      Paquete("Reintento", 4);
      CortarSesion("ana");
      // Success with user "ana" after the cut shows that EjecutarSQL logged in again by itself.
      Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT 2" }, out datos, out error));
      Assert.Equal("ana", ((object[])datos)[1]);
      CortarSesion("ana");
      object parametros = DBNull.Value;
      // Packet 4 is still served because the packets outlive the restarted host.
      Assert.Equal(new byte[] { 4 }, servidor.AS_GetRecords("Reintento", -1, out cantidad, 0, "", ref parametros, ref propietario));
    }

    [Fact]
    public void Tras_una_sesion_cortada_los_demas_miembros_avisan_sin_reintentar()
    {
      CortarSesion("ana");
      // These members are expected to fail or report instead of logging in again. Generic throws
      // with the inactivity message.
      COMException ex = Assert.Throws<COMException>(() => servidor.Generic(DBNull.Value, out datos));
      Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
      CortarSesion("ana");
      object parametros = "";
      Assert.Throws<COMException>(() => servidor.AS_Execute("Comandos", "BORRAR", ref parametros, ref propietario));
      CortarSesion("ana");
      // Procesar returns 0 with a non-empty error instead of throwing.
      Assert.Equal(0, servidor.Procesar(new object[] { "nomina" }, out datos, out error));
      Assert.NotEqual("", error);
      CortarSesion("ana");
      // After a cut, even ProgramLogin returns 0 with a non-empty error.
      Assert.Equal(0, servidor.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
      Assert.NotEqual("", error);
      servidor.Dispose();
    }

    [Fact]
    public void Un_reingreso_rechazado_lanza_COMException_con_su_texto()
    {
      // The last login used an empty user. The test expects the automatic re-login to reuse it and
      // to surface the server's refusal as the exception text.
      CortarSesion("");
      COMException ex = Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] { "SELECT 3" }, out datos, out error));
      Assert.Equal("Usuario vacío", ex.Message);
    }
  }
}
