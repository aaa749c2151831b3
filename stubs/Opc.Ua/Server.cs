// Stand-in for the OPC UA .NET stack's server part (not served here): only the members this program calls.
using System;
using System.Linq;

namespace Opc.Ua.Server
{
    public class ServerProperties
    {
        public string ManufacturerName { get; set; }
        public string ProductName { get; set; }
        public string ProductUri { get; set; }
        public string SoftwareVersion { get; set; }
        public string BuildNumber { get; set; }
        public DateTime BuildDate { get; set; }
    }

    public interface INodeManager { }

    public class CustomNodeManager2 : INodeManager
    {
        public CustomNodeManager2(IServerInternal server) { Server = server; }
        public IServerInternal Server { get; }
    }

    public class MasterNodeManager
    {
        /// <summary>
        /// Unlike the stack, this stub ignores the server, the configuration and the namespace, and
        /// creates no node managers of its own; it only keeps the ones passed in.
        /// </summary>
        public MasterNodeManager(IServerInternal server, ApplicationConfiguration configuration, string dynamicNamespaceUri, params INodeManager[] nodeManagers)
        {
            NodeManagers = nodeManagers;
        }
        public INodeManager[] NodeManagers { get; }
    }

    public interface IServerInternal
    {
        SessionManager SessionManager { get; }
    }

    public class Session { }

    public class ImpersonateEventArgs
    {
        public UserIdentityToken NewIdentity { get; set; }
        public UserTokenPolicy UserTokenPolicy { get; set; }
        public UserIdentity Identity { get; set; }
    }

    public delegate void ImpersonateEventHandler(Session session, ImpersonateEventArgs args);

    public class SessionManager
    {
        private readonly ApplicationConfiguration m_configuration;

        public SessionManager(ApplicationConfiguration configuration) { m_configuration = configuration; }

        public event ImpersonateEventHandler ImpersonateUser;

        /// <summary>Plays a client that activates a session with the given user identity token.</summary>
        public UserIdentity ActivateSession(UserIdentityToken token)
        {
            var type = token is X509IdentityToken ? UserTokenType.Certificate : UserTokenType.UserName;
            var policy = m_configuration.ServerConfiguration.UserTokenPolicies.FirstOrDefault(p => p.TokenType == type)
                ?? throw new ServiceResultException(StatusCodes.BadIdentityTokenInvalid, "No user token policy for " + type);
            var args = new ImpersonateEventArgs { NewIdentity = token, UserTokenPolicy = policy };
            ImpersonateUser?.Invoke(new Session(), args);
            return args.Identity;
        }
    }

    public class StandardServer
    {
        private class ServerInternal : IServerInternal
        {
            public SessionManager SessionManager { get; init; }
        }

        public IServerInternal CurrentInstance { get; private set; }
        public MasterNodeManager MasterNodeManager { get; private set; }
        public ServerProperties ServerProperties { get; private set; }

        /// <summary>
        /// This stub only calls the hooks in this order and opens no endpoints, so no client can
        /// connect, unlike the stack's Start.
        /// </summary>
        public void Start(ApplicationConfiguration configuration)
        {
            OnServerStarting(configuration);
            CurrentInstance = new ServerInternal { SessionManager = new SessionManager(configuration) };
            MasterNodeManager = CreateMasterNodeManager(CurrentInstance, configuration);
            OnNodeManagerStarted(CurrentInstance);
            ServerProperties = LoadServerProperties();
            OnServerStarted(CurrentInstance);
        }

        public void Stop() => OnServerStopping();

        protected virtual void OnServerStarting(ApplicationConfiguration configuration) { }
        protected virtual MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration) => new MasterNodeManager(server, configuration, null);
        protected virtual void OnNodeManagerStarted(IServerInternal server) { }
        protected virtual ServerProperties LoadServerProperties() => new ServerProperties();
        protected virtual void OnServerStarted(IServerInternal server) { }
        protected virtual void OnServerStopping() { }
    }
}
