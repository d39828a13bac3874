namespace KactusDiscovery
{
  using System.ServiceModel;
  
  /// <summary>
  /// Opens a WCF channel of T to the app server: valueA is the server's host name, valueB its port.
  /// The service listens at net.tcp://{valueA}:{valueB}/{name of T}, without security.
  /// </summary>
  public class ServiceWrapper<T>
  {
    private T channel;
    
    public ServiceWrapper(string valueA, string valueB)
    {
      NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
      EndpointAddress address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name));
      this.channel = new ChannelFactory<T>(binding, address).CreateChannel();
    }
    
    public T Channel
    {
      get { return this.channel; }
    }
  }
}
