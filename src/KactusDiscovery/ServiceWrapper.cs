namespace KactusDiscovery
{
  using System.ServiceModel;
  
  /// <summary>
  /// Opens a WCF channel of T to the app server on the given host name and port.
  /// The service listens at net.tcp://{host}:{port}/{name of T}, without security.
  /// </summary>
  public class ServiceWrapper<T>
  {
    private T channel;
    
    public ServiceWrapper(string host, string port)
    {
      NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
      EndpointAddress address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, typeof(T).Name));
      this.channel = new ChannelFactory<T>(binding, address).CreateChannel();
    }
    
    public T Channel
    {
      get { return this.channel; }
    }
  }
}
