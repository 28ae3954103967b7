// Stand-in for the host program's API: the external service registry with its built-in rebar
// update service, and the application interface a plug-in implements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExternalService
{
    public class ExternalServiceId : IEquatable<ExternalServiceId>
    {
        public ExternalServiceId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public bool Equals(ExternalServiceId other) => other != null && other.Guid == Guid;

        public override bool Equals(object obj) => Equals(obj as ExternalServiceId);

        public override int GetHashCode() => Guid.GetHashCode();
    }

    public interface IExternalServer
    {
        ExternalServiceId GetServiceId();

        Guid GetServerId();

        string GetDescription();

        string GetName();

        string GetVendorId();
    }

    /// <summary>Keeps the servers added to it, one for each server id.</summary>
    public class ExternalService
    {
        private readonly Dictionary<Guid, IExternalServer> servers = new Dictionary<Guid, IExternalServer>();

        public ExternalService(ExternalServiceId serviceId)
        {
            ServiceId = serviceId;
        }

        public ExternalServiceId ServiceId { get; }

        public void AddServer(IExternalServer server)
        {
            if (!server.GetServiceId().Equals(ServiceId))
            {
                throw new ArgumentException("The server belongs to another service.");
            }
            servers[server.GetServerId()] = server;
        }

        public IList<Guid> GetRegisteredServerIds() => servers.Keys.ToList();

        public IExternalServer GetServer(Guid serverId) => servers.TryGetValue(serverId, out IExternalServer server) ? server : null;
    }

    public static class ExternalServices
    {
        public static class BuiltInExternalServices
        {
            public static ExternalServiceId RebarUpdateService { get; } = new ExternalServiceId(new Guid("0D1E5A2B-7C3F-4E61-9B2A-5F8C1D4E7A90"));
        }
    }

    public static class ExternalServiceRegistry
    {
        /// <summary>
        /// This stub registers only the rebar update service, so any other id gives null, while
        /// Revit registers many built-in external services.
        /// </summary>
        private static readonly Dictionary<ExternalServiceId, ExternalService> services = new Dictionary<ExternalServiceId, ExternalService>
        {
            { ExternalServices.BuiltInExternalServices.RebarUpdateService, new ExternalService(ExternalServices.BuiltInExternalServices.RebarUpdateService) }
        };

        public static ExternalService GetService(ExternalServiceId serviceId)
        {
            lock (services)
            {
                return services.TryGetValue(serviceId, out ExternalService service) ? service : null;
            }
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Failed,
        Cancelled
    }

    /// <summary>The host's application handle at start-up; the plug-in reads nothing from it.</summary>
    public class UIControlledApplication
    {
    }

    public interface IExternalApplication
    {
        Result OnShutdown(UIControlledApplication application);

        Result OnStartup(UIControlledApplication application);
    }
}
