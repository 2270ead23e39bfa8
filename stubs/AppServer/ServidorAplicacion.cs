// Stand-in for the application server (the real one is a whole server with a database behind it).
// It hosts the project's own IAppServerService over net.tcp, one instance per session, and
// computes every answer from what it was sent and the session's state. It prints one line per call.
// Started as: mono AppServer.exe PORT NAME
using KNmIctsaBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
  // Under Mono a FaultException reaches the client with its own text only when exception details
  // are included in faults.
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
  public class ServidorAplicacion : IAppServerService
  {
    /// <summary>
    /// Data packets (byte arrays) kept in memory per provider name, shared by every session.
    /// </summary>
    private static readonly Dictionary<string, List<byte[]>> proveedores = new Dictionary<string, List<byte[]>>();
    private string usuario;
    private string empresa = "";
    private string programa = "";
    private int procesos;

    public static ServiceHost Iniciar(int puerto, string nombre)
    {
      ServiceHost host = new ServiceHost(typeof(ServidorAplicacion));
      host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
          "net.tcp://localhost:" + puerto + "/" + nombre);
      host.Open();
      return host;
    }

    public static void Main(string[] args)
    {
      Iniciar(int.Parse(args[0]), args[1]);
      Console.WriteLine("Servidor de aplicación en net.tcp://localhost:" + args[0] + "/" + args[1]);
      Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Prints the call and refuses it while the session has not logged in.
    /// </summary>
    private void Llamada(string operacion, params object[] datos)
    {
      Console.WriteLine(operacion + " " + usuario + ": " + Texto(datos));
      if (usuario == null)
      {
        throw new FaultException(operacion + ": no se ha iniciado sesión");
      }
    }

    private static string Texto(object dato)
    {
      if (dato is object[])
      {
        return "[" + string.Join(", ", ((object[])dato).Select(Texto)) + "]";
      }
      return dato is string ? "'" + dato + "'" : dato == null ? "null" : dato.ToString();
    }

    private static List<byte[]> Paquetes(string proveedor)
    {
      lock (proveedores)
      {
        if (!proveedores.ContainsKey(proveedor))
        {
          throw new FaultException("Proveedor desconocido: " + proveedor);
        }
        return proveedores[proveedor];
      }
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
      // A delta that is not a data packet is an error and comes back as it was sent.
      ErrorCount = Delta is byte[] ? 0 : 1;
      if (ErrorCount > 0)
      {
        return Delta;
      }
      lock (proveedores)
      {
        if (!proveedores.ContainsKey(ProviderName))
        {
          proveedores[ProviderName] = new List<byte[]>();
        }
        proveedores[ProviderName].Add((byte[])Delta);
      }
      return null;
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
      Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
      // Count -1 asks for every packet; the packets go back joined in one.
      List<byte[]> paquetes = Paquetes(ProviderName);
      byte[][] enviados = paquetes.Take(Count < 0 ? paquetes.Count : Count).ToArray();
      RecsOut = enviados.Length;
      OwnerData = Texto(CommandText) + " " + Texto(Params);
      return enviados.SelectMany(p => p).ToArray();
    }

    public object AS_DataRequest(string ProviderName, object[] Data)
    {
      Llamada("AS_DataRequest", ProviderName, Data);
      return ProviderName + " " + Texto(Data) + " " + Paquetes(ProviderName).Count;
    }

    public object AS_GetProviderNames()
    {
      Llamada("AS_GetProviderNames");
      lock (proveedores)
      {
        return string.Join(",", proveedores.Keys.OrderBy(p => p));
      }
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      Llamada("AS_GetParams", ProviderName, OwnerData);
      OwnerData = ProviderName;
      return Paquetes(ProviderName).Count;
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      Llamada("AS_RowRequest", ProviderName, Row, RequestType);
      // The row is looked up among the provider's packets: the answer is its position, or -1.
      OwnerData = RequestType;
      return Paquetes(ProviderName).FindIndex(p => Row is byte[] && p.SequenceEqual((byte[])Row));
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      Llamada("AS_Execute", ProviderName, CommandText, Params);
      Params = Paquetes(ProviderName).Count;
      OwnerData = CommandText + " " + ProviderName;
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      Console.WriteLine("ProgramLogin: " + Texto(pDataIN));
      string nombre = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
      if (nombre == "")
      {
        pDataOUT = new object[0];
        pStError = "Usuario vacío";
        return 1;
      }
      usuario = nombre;
      pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
      pStError = "";
      return 0;
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
      Llamada("Generic", pDataIN);
      pDataOUT = pDataIN;
      return pDataIN.Length;
    }

    public DateTime BuscarFechaServidor()
    {
      Llamada("BuscarFechaServidor");
      return DateTime.Now;
    }

    public void ActualizarSalidas(string pStCodProg)
    {
      Llamada("ActualizarSalidas", pStCodProg);
      programa = pStCodProg;
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
      Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
      pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
    }

    public int GenerarRMT(object[] pDataIN)
    {
      Llamada("GenerarRMT", pDataIN);
      return pDataIN.Length;
    }

    public void AsignaEmpresa(object[] pDataIN)
    {
      Llamada("AsignaEmpresa", pDataIN);
      empresa = Convert.ToString(pDataIN[0]);
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      Llamada("EjecutarSQL", pDataIN);
      string sentencia = Convert.ToString(pDataIN[0]);
      pDataOUT = sentencia == "" ? new object[0] : new object[] { sentencia, usuario, empresa, programa };
      pStError = sentencia == "" ? "Sentencia vacía" : "";
      return sentencia == "" ? 1 : 0;
    }

    public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
    {
      Llamada("Procesar", pDataIn);
      procesos++;
      pDataOut = new object[] { usuario, empresa, procesos };
      pStError = "";
      return pDataIn.Length;
    }

    public int progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
    {
      Llamada("progreso", pDataIn);
      pDataOut = pDataIn;
      pStError = "";
      return procesos;
    }
  }
}
