/*
 * Starts RebarUpdateApp against a new UIControlledApplication and checks that it registers the
 * longitudinal and transversal servers with the rebar update service. It then checks that each
 * server reports its name, description, vendor and service id, and how each declares and names its
 * handles. StartAndFind repeats the startup in every test that needs a server, so no test relies
 * on another having run first.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using HostExample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RebarMorphedServer.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// These are the server ids startup must register. The same values appear as strings in the
        /// handle theory, because attribute data cannot hold a Guid.
        /// </summary>
        private static readonly Guid LongitudinalId = new Guid("88E37C6B-3AD6-4DE3-A610-FCADCBB3021C");
        private static readonly Guid TransversalId = new Guid("78CE2A95-71E7-4FE2-96EE-A38554320EA6");

        /// <summary>
        /// Fails the test unless startup succeeds, then looks the server up by id in the rebar
        /// update service and casts it to the rebar server interface.
        /// </summary>
        private static IRebarUpdateServer StartAndFind(Guid id)
        {
            Assert.Equal(Result.Succeeded, new RebarUpdateApp().OnStartup(new UIControlledApplication()));
            return (IRebarUpdateServer)ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.RebarUpdateService).GetServer(id);
        }

        [Fact]
        public void StartupRegistersBothServersAndShutdownSucceeds()
        {
            var app = new RebarUpdateApp();
            Assert.Equal(Result.Succeeded, app.OnStartup(new UIControlledApplication()));
            ExternalService service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.RebarUpdateService);
            Assert.Contains(LongitudinalId, service.GetRegisteredServerIds());
            Assert.Contains(TransversalId, service.GetRegisteredServerIds());
            // Shutdown is called on the same app instance that started, after the registrations
            // have been checked.
            Assert.Equal(Result.Succeeded, app.OnShutdown(new UIControlledApplication()));
        }

        [Fact]
        public void ServersTellTheirIdentityFromTheResources()
        {
            IRebarUpdateServer longitudinal = StartAndFind(LongitudinalId);
            Assert.Equal("Morphed bars", longitudinal.GetName());
            Assert.Equal("Interpolate two existing planar bar positions along two boundaries of a host surfaces.", longitudinal.GetDescription());
            Assert.Equal("ADSK", longitudinal.GetVendorId());
            Assert.Equal(ExternalServices.BuiltInExternalServices.RebarUpdateService, longitudinal.GetServiceId());

            IRebarUpdateServer transversal = StartAndFind(TransversalId);
            Assert.Equal("Trim-extend mid bar (option)", transversal.GetName());
            Assert.StartsWith("Trim/extend morphing bar (option).", transversal.GetDescription());
            Assert.Equal("ADSK", transversal.GetVendorId());
            Assert.Equal(ExternalServices.BuiltInExternalServices.RebarUpdateService, transversal.GetServiceId());
        }

        [Theory]
        [InlineData("88E37C6B-3AD6-4DE3-A610-FCADCBB3021C", new[] { 0, 1, 2 }, 3, 4, new[] { "Host face.", "Start face.", "End face." })]
        [InlineData("78CE2A95-71E7-4FE2-96EE-A38554320EA6", new[] { 0, 1, 2, 3, 4, 5 }, 6, 7, new[] { "Host face.", "To select the second distribution path, please select all the faces of the host and set the parameter 'Second distribution path' to false.", "This parameter is set to false. If you want to use it as the second distribution path, please select all the faces of the host.", "First start distribution path should be a straight line.", "First end distribution path should be a straight line.", "Orientation face." })]
        public void ServersDeclareAndNameTheirHandles(string id, int[] custom, int start, int end, string[] names)
        {
            IRebarUpdateServer server = StartAndFind(new Guid(id));
            var handles = new RebarHandlesData();
            Assert.True(server.GetCustomHandles(handles));
            Assert.Equal(custom, handles.GetCustomHandles());
            Assert.Equal(start, handles.StartHandle);
            Assert.Equal(end, handles.EndHandle);
            // Every custom tag must yield its name, in tag order. The start handle has no custom
            // name, so asking for it must return false.
            Assert.Equal(names, custom.Select(tag =>
            {
                var nameData = new RebarHandleNameData(tag);
                Assert.True(server.GetCustomHandleName(nameData));
                return nameData.Name;
            }));
            Assert.False(server.GetCustomHandleName(new RebarHandleNameData(start)));
        }
    }
}
