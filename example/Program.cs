/*
 * Drives one KNmIctsa object from the command line. It sets the server address and logs in, then
 * calls the same object as Midas.IAppServer and as IKNmIctsa, printing each result. A COMException
 * from any call is printed, and the object is disposed whatever happens.
 */
using KNmIctsaBD;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Example
{
  /// <summary>
  /// Plays the COM client: creates KNmIctsa, points it at the server, logs in and uses it both as
  /// Midas.IAppServer and as IKNmIctsa. Run as: Example.exe HOST:PORT SERVICE USER PASSWORD
  /// </summary>
  public static class Program
  {
    public static void Main(string[] args)
    {
      KNmIctsa servidor = new KNmIctsa();
      try
      {
        object datos;
        string error;
        // The address is set before ProgramLogin so that the login and every later call go to
        // args[0] and service args[1].
        servidor.Set_Appserver(args[0], args[1]);
        int codigo = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
        Console.WriteLine("ProgramLogin: " + codigo + " [" + Texto(datos) + "] '" + error + "'");

        Midas.IAppServer proveedor = servidor;
        int errores;
        int registros;
        object propietario = null;
        // The tests expect KNmIctsa to send a DBNull Params as an array holding one empty string.
        object parametros = DBNull.Value;
        object resultado = proveedor.AS_ApplyUpdates("Clientes", new byte[] { 1, 2, 3 }, 0, out errores, ref propietario);
        Console.WriteLine("AS_ApplyUpdates: " + resultado.GetType().Name + ", errores " + errores);
        // With the server in this project, Count -1 asks for every stored packet, and they come
        // back joined into one byte array.
        resultado = proveedor.AS_GetRecords("Clientes", -1, out registros, 0, "SELECT * FROM CLIENTES", ref parametros, ref propietario);
        Console.WriteLine("AS_GetRecords: [" + Texto(resultado) + "], " + registros + " paquetes, " + propietario);
        Console.WriteLine("AS_GetProviderNames: " + proveedor.AS_GetProviderNames());

        IKNmIctsa aplicacion = servidor;
        aplicacion.AsignaEmpresa(new object[] { "01" });
        codigo = aplicacion.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM EMPLEADOS" }, out datos, out error);
        Console.WriteLine("EjecutarSQL: " + codigo + " [" + Texto(datos) + "] '" + error + "'");
        Console.WriteLine("BuscarFechaServidor: " + aplicacion.BuscarFechaServidor());
      }
      catch (COMException ex)
      {
        Console.WriteLine("COMException: " + ex.Message);
      }
      finally
      {
        // Disposing in finally closes the channel even after a COMException; the tests expect any
        // call made after Dispose to throw.
        servidor.Dispose();
      }
    }

    private static string Texto(object valor)
    {
      // Arrays, byte arrays included, are listed element by element, so {1, 2} prints as "1, 2";
      // other values go through Convert.ToString.
      return valor is Array ? string.Join(", ", ((Array)valor).Cast<object>()) : Convert.ToString(valor);
    }
  }
}
