using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at host and port,
    /// over net.tcp, which gives the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            EndpointAddress address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, typeof(T).Name));
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            Channel = factory.CreateChannel();
        }
    }
}
