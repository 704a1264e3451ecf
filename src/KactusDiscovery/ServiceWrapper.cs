using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of the contract T to the application server. The contract is
    /// served at net.tcp://valueA:valueB/ followed by its name without the leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <summary>
        /// valueA is the application server's host name, valueB its port.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            string nombre = typeof(T).Name;
            if (nombre.StartsWith("I"))
            {
                nombre = nombre.Substring(1);
            }
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + nombre));
            Channel = factory.CreateChannel();
        }
    }
}
