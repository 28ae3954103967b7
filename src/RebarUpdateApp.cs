/*
 * Registers the longitudinal and transversal rebar servers with the rebar update service at
 * startup; shutdown does nothing.
 */
namespace RebarMorphedServer
{
    using Autodesk.Revit.DB.ExternalService;
    using Autodesk.Revit.UI;

    public class RebarUpdateApp : IExternalApplication
    {
        /// <summary>
        /// Field initializers build both servers with the application object, so the longitudinal
        /// server reads its threading switch then.
        /// </summary>
        private LongitudinalReinfServer m_LongitudinalServer = new LongitudinalReinfServer();
        private RebarTransversalServer m_TransversalServer = new RebarTransversalServer();

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        public Result OnStartup(UIControlledApplication application)
        {
            // If the service is not found, no server is added and startup still succeeds.
            ExternalService service = ExternalServiceRegistry.GetService(this.m_LongitudinalServer.GetServiceId());
            if (service != null)
            {
                service.AddServer(this.m_LongitudinalServer);
                service.AddServer(this.m_TransversalServer);
            }
            return Result.Succeeded;
        }
    }
}
