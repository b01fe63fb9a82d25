using System;

namespace Utilities.Networking
{
    /// <summary>
    /// Properties that can be used by NetworkTransportManager to enable a specific state
    /// </summary>
    public struct NetworkTransportManagerConfiguration
    {
        /// <summary>
        /// The loopback address and default port together define what localHost recognises.
        /// </summary>
        private const string _localIp = "127.0.0.1";
        private const int _localPort = 7777;

        /// <summary>
        /// State of the NetworkTransportManager
        /// </summary>
        public NetworkTransportManagerState state;
        /// <summary>
        /// Port the server will run/client will expect the server to run on
        /// </summary>
        public int port;
        /// <summary>
        /// Ipv4 address that client will pass to server
        /// </summary>
        public string ipV4;
        /// <summary>
        /// future support for ipv6 address
        /// </summary>
        public string ipV6;
        /// <summary>
        /// Future support for DNS
        /// </summary>
        public string dns;
        /// <summary>
        /// Ticket the client can pass to the server
        /// </summary>
        public string ticket;

        /// <summary>
        /// Creates a NetworkTransportManagerConfiguration that sets state to host, and sets ipV4 to _localIp and port to _localPort
        /// </summary>
        /// <returns>The static local host configuration.</returns>
        public static NetworkTransportManagerConfiguration GetLocalHostConfiguration()
        {
            // Host mode with the loopback address and default port, so localHost is true for the
            // result.
            return(new NetworkTransportManagerConfiguration(NetworkTransportManagerState.Host,
                NetworkTransportManagerConfiguration._localPort, NetworkTransportManagerConfiguration._localIp));
        }

        /// <summary>
        /// Creates a NetworkTransportManagerConfiguration that sets state to client, and sets ipV4 to _localIp and port to _localPort
        /// </summary>
        /// <returns>The static local client configuration.</returns>
        public static NetworkTransportManagerConfiguration GetLocalClientConfiguration()
        {
            return(new NetworkTransportManagerConfiguration(NetworkTransportManagerState.Client, 
                NetworkTransportManagerConfiguration._localPort, NetworkTransportManagerConfiguration._localIp));
        }

        /// <summary>
        /// Creates a NetworkTransportManagerConfiguration that sets state to client, and sets ipV4 to ip and port to _localPort
        /// </summary>
        /// <returns>The local client configuration.</returns>
        public static NetworkTransportManagerConfiguration GetLocalClientConfiguration(string ip)
        {
            // Keeps the default port and takes the caller's address, which may be empty and then
            // fails the client validity check.
            return(new NetworkTransportManagerConfiguration(NetworkTransportManagerState.Client, 
                NetworkTransportManagerConfiguration._localPort, ip));
        }

        /// <summary>
        /// Creates a NetworkTransportManagerConfiguration that sets state to host, and sets port
        /// </summary>
        /// <returns>The host configuration.</returns>
        public static NetworkTransportManagerConfiguration GetHostConfiguration(int port)
        {
            // Host and server configurations carry no address; validity for them depends only on
            // the state.
            return(new NetworkTransportManagerConfiguration(NetworkTransportManagerState.Host, port));
        }

        /// <summary>
        /// Creates a NetworkTransportManagerConfiguration that sets state to server, and sets port
        /// </summary>
        /// <returns>The server configuration.</returns>
        public static NetworkTransportManagerConfiguration GetServerConfiguration(int port)
        {
            return(new NetworkTransportManagerConfiguration(NetworkTransportManagerState.Server, port));
        }

        /// <summary>
        /// Creates a NetworkTransportManagerConfiguration that sets state to client, and sets port, ipV4, ipV6, dns and ticket
        /// </summary>
        /// <returns>The client configuration.</returns>
        public static NetworkTransportManagerConfiguration GetClientConfiguration(int port, string ipV4,
            string ipV6, string dns, string ticket)
        {
            // All fields are stored as given, so null strings pass straight through; hasTicket
            // treats null and empty alike.
            return (new NetworkTransportManagerConfiguration(NetworkTransportManagerState.Client,
                port, ipV4, ipV6, dns, ticket));
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="NetworkTransportManagerConfiguration"/> is valid
        /// </summary>
        public bool valid { get { return (state == NetworkTransportManagerState.Client ?
                (port >= 0 && !String.IsNullOrEmpty(ipV4)) :
                state != NetworkTransportManagerState.Unknown); } }

        /// <summary>
        /// Gets a value indicating whether this <see cref="NetworkTransportManagerConfiguration"/> is local host.
        /// </summary>
        /// <value><c>true</c> if local host; otherwise, <c>false</c>.</value>
        public bool localHost { get { return(this.ipV4 == NetworkTransportManagerConfiguration._localIp &&
            this.port == NetworkTransportManagerConfiguration._localPort); } }
        /// <summary>
        /// Gets a value indicating whether this <see cref="NetworkTransportManagerConfiguration"/> has a ticket.
        /// </summary>
        /// <value><c>true</c> if has ticket; otherwise, <c>false</c>.</value>
        public bool hasTicket { get { return(!String.IsNullOrEmpty(this.ticket)); } }

        /// <summary>
        /// Unused strings are set to empty rather than left null, so string checks on them never
        /// meet null from these constructors.
        /// </summary>
        public NetworkTransportManagerConfiguration(NetworkTransportManagerState state, int port)
        {
            this.state = state;
            this.port = port;
            this.ipV4 = "";
            this.ipV6 = "";
            this.dns = "";
            this.ticket = "";
        }
        public NetworkTransportManagerConfiguration(NetworkTransportManagerState state, int port, string ip)
        {
            this.state = state;
            this.port = port;
            this.ipV4 = ip;
            this.ipV6 = "";
            this.dns = "";
            this.ticket = "";
        }
        public NetworkTransportManagerConfiguration(NetworkTransportManagerState state, int port,
            string ipV4, string ipV6, string dns, string ticket)
        {
            this.state = state;
            this.port = port;
            this.ipV4 = ipV4;
            this.ipV6 = ipV6;
            this.dns = dns;
            this.ticket = ticket;
        }
    }
}
