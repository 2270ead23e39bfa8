using System.ServiceModel;

namespace KactusDiscovery
{
  /// <summary>
  /// Opens the WCF channel of contract T to the service valueB of the server valueA ("host:port"),
  /// over net.tcp with no security.
  /// </summary>
  public class ServiceWrapper<T>
  {
    public T Channel { get; private set; }

    public ServiceWrapper(string valueA, string valueB)
    {
      Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
          new EndpointAddress("net.tcp://" + valueA + "/" + valueB)).CreateChannel();
    }
  }
}
