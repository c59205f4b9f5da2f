using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF client channel of T to the application server at net.tcp://host:port/T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
