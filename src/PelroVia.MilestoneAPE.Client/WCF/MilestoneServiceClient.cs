using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using PelroVia.MilestoneAPE.Client.Contracts;

namespace PelroVia.MilestoneAPE.Client.WCF
{
    /// <summary>
    /// Opens the channels to the services of an APE server over net.tcp.
    /// </summary>
    public class MilestoneServiceClient
    {
        private readonly string m_Address;
        private readonly int m_Port;
        private readonly NetworkCredential m_Credential;
        private readonly Dictionary<Type, ICommunicationObject> m_Channels = new Dictionary<Type, ICommunicationObject>();
        /// <summary>
        /// Factories are held as ICommunicationObject so a failed one can be aborted without
        /// knowing its contract type.
        /// </summary>
        private readonly Dictionary<Type, ICommunicationObject> m_Factories = new Dictionary<Type, ICommunicationObject>();

        public MilestoneServiceClient(string address, int port, string domain, string userName, string password)
        {
            m_Address = address;
            m_Port = port;
            m_Credential = new NetworkCredential(userName, password, domain);
        }

        /// <summary>
        /// Returns this machine's IPv4 address, or null where it has none.
        /// </summary>
        public static string GetHostIp()
        {
            try
            {
                // Takes the first IPv4 address in the order DNS lists the host's addresses; a host
                // with only IPv6 addresses gives null.
                IPAddress address = Dns.GetHostAddresses(Dns.GetHostName())
                                       .FirstOrDefault(e => e.AddressFamily == AddressFamily.InterNetwork);
                return address?.ToString();
            }
            catch (SocketException)
            {
                return null;
            }
        }

        public IAPEEventService GetEventService()
        {
            return GetService<IAPEEventService>("APEEventService");
        }

        public IAPEConfigService GetConfigService()
        {
            return GetService<IAPEConfigService>("APEConfigService");
        }

        public IAPEPersonService GetPersonService()
        {
            return GetService<IAPEPersonService>("APEPersonService");
        }

        public IAPECommandService GetCommandService()
        {
            return GetService<IAPECommandService>("APECommandService");
        }

        /// <summary>
        /// Returns the open channel to the service, a new one where there is none or it failed (the failed one's factory is aborted).
        /// </summary>
        private T GetService<T>(string serviceName)
        {
            lock (m_Channels)
            {
                ICommunicationObject channel;
                // CommunicationState is ordered Created, Opening, Opened, Closing, Closed,
                // Faulted. A channel that is Created, Opening or Opened is reused, while a
                // Closing, Closed or Faulted one, for example after a dropped connection, is
                // rebuilt below.
                if (m_Channels.TryGetValue(typeof(T), out channel) && channel.State <= CommunicationState.Opened)
                {
                    return (T)channel;
                }

                ICommunicationObject failedFactory;
                if (m_Factories.TryGetValue(typeof(T), out failedFactory))
                {
                    failedFactory.Abort();
                }

                var address = new EndpointAddress($"net.tcp://{m_Address}:{m_Port}/PelroVia/MilestoneAPE/{serviceName}");
                // The credential is set before CreateChannel. The channel is not opened here, so
                // WCF opens it on the first call, and until then the state check above still
                // reuses it.
                var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), address);
                factory.Credentials.Windows.ClientCredential = m_Credential;

                T service = factory.CreateChannel();
                // The cast holds because WCF channel proxies implement ICommunicationObject; that
                // is what lets the state check above read the channel's State.
                m_Channels[typeof(T)] = (ICommunicationObject)service;
                m_Factories[typeof(T)] = factory;
                return service;
            }
        }
    }
}
