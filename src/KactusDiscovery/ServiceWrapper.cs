using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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
            Channel = (T)new LostConnection(factory.CreateChannel()).GetTransparentProxy();
        }

        /// <summary>
        /// Mono's net.tcp transport reports a session that the server has closed as a TimeoutException
        /// long before the operation timeout, and a broken socket as a raw IOException or
        /// SocketException. Each is raised as the CommunicationException that WCF gives for a lost
        /// connection, so that callers can tell it from a timeout.
        /// </summary>
        class LostConnection : RealProxy, IRemotingTypeInfo
        {
            readonly object channel;

            public LostConnection(T channel) : base(typeof(T)) { this.channel = channel; }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o) { return fromType.IsInstanceOfType(channel); }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                DateTime start = DateTime.UtcNow;
                try
                {
                    object result = call.MethodBase.Invoke(channel, args);
                    return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    Exception error = ex.InnerException;
                    if ((error is TimeoutException && DateTime.UtcNow - start < ((IContextChannel)channel).OperationTimeout)
                        || error is IOException || error is SocketException)
                        error = new CommunicationException(error.Message, error);
                    return new ReturnMessage(error, call);
                }
            }
        }
    }
}
