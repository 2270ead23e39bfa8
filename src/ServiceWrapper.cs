using System.ServiceModel;

namespace KactusDiscovery
{
  /// <summary>
  /// Opens the WCF channel of contract T to the service servicio of the server servidor
  /// ("host:port"), over net.tcp with no security.
  /// </summary>
  public class ServiceWrapper<T>
  {
    public T Channel { get; private set; }

    public ServiceWrapper(string servidor, string servicio)
    {
      Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
          new EndpointAddress("net.tcp://" + servidor + "/" + servicio)).CreateChannel();
    }
  }
}
