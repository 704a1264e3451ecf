using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of the contract T to the application server. The contract is
    /// served at net.tcp://servidor:puerto/ followed by its name without the leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <summary>
        /// servidor is the application server's host name, puerto its port.
        /// </summary>
        public ServiceWrapper(string servidor, string puerto)
        {
            string nombre = typeof(T).Name;
            if (nombre.StartsWith("I"))
            {
                nombre = nombre.Substring(1);
            }
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + nombre));
            Channel = factory.CreateChannel();
        }
    }
}
