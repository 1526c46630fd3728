using System.ServiceModel;

namespace KactusDiscovery
{
    // Opens a session channel of contract T to the application server at net.tcp://host:port/NAME,
    // NAME being the contract's type name without its leading I.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            string name = typeof(T).Name.StartsWith("I") ? typeof(T).Name.Substring(1) : typeof(T).Name;
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + name));
            this.Channel = factory.CreateChannel();
        }
    }
}
