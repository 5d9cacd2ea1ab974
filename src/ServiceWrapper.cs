using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at valueA (host) and
    /// valueB (port), on net.tcp://valueA:valueB/T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
