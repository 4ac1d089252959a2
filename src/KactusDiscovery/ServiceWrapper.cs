using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a sessionful channel of contract T to the application server at host valueA, TCP port
    /// valueB. The binding is built in code, since a COM library has no configuration file of its own.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String valueA, String valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(String.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name)));
            Channel = factory.CreateChannel();
        }
    }
}
