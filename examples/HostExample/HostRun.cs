using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using RebarMorphedServer;

namespace HostExample
{
    /// <summary>
    /// Plays the host: starts the plug-in, takes the chosen server from the rebar update service
    /// and makes the host's calls in the host's order.
    /// </summary>
    public class HostRun
    {
        public IRebarUpdateServer Server;
        public Result Startup;
        public List<int> CustomHandles = new List<int>();
        public Dictionary<int, string> HandleNames = new Dictionary<int, string>();
        public int StartHandle;
        public int EndHandle;
        public RebarUpdateCurvesData UpdateData;
        public bool Generated;
        public List<IList<Curve>> GeneratedBars = new List<IList<Curve>>();
        public IList<Curve> DistributionPath;
        public bool? Trimmed;
        public List<IList<Curve>> Bars = new List<IList<Curve>>();
        public bool PositionsSet;
        public IDictionary<int, XYZ> Positions = new Dictionary<int, XYZ>();

        /// <summary>The server whose name or id matches, from the rebar update service.</summary>
        public static IRebarUpdateServer FindServer(string nameOrId)
        {
            ExternalService service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.RebarUpdateService);
            return service.GetRegisteredServerIds()
                .Select(id => service.GetServer(id) as IRebarUpdateServer)
                .FirstOrDefault(s => s != null && (s.GetName() == nameOrId || s.GetServerId().ToString().Equals(nameOrId, StringComparison.OrdinalIgnoreCase)));
        }

        public static HostRun Run(Scenario scenario)
        {
            var run = new HostRun();
            var app = new RebarUpdateApp();
            run.Startup = app.OnStartup(new UIControlledApplication());
            run.Server = FindServer(scenario.Server);
            if (run.Server == null)
            {
                throw new ArgumentException("No server " + scenario.Server + " is registered.");
            }

            var handles = new RebarHandlesData();
            run.Server.GetCustomHandles(handles);
            run.CustomHandles = handles.GetCustomHandles().ToList();
            run.StartHandle = handles.StartHandle;
            run.EndHandle = handles.EndHandle;
            foreach (int tag in run.CustomHandles)
            {
                var nameData = new RebarHandleNameData(tag);
                if (run.Server.GetCustomHandleName(nameData))
                {
                    run.HandleNames[tag] = nameData.Name;
                }
            }

            run.UpdateData = new RebarUpdateCurvesData(scenario.Document, scenario.CreateConstraints(run.StartHandle, run.EndHandle))
            {
                LayoutRule = scenario.Layout,
                BarsNumber = scenario.Bars,
                Spacing = scenario.Spacing,
                BarDiameter = scenario.Diameter,
                OnlyWorkshopInstructionsChanged = scenario.WorkshopOnly
            };
            var curvesData = new RebarCurvesData(run.UpdateData);
            // Bars given by the scenario stand for the rebar's existing bars: no generation.
            run.Generated = scenario.GivenBars.Count > 0 || run.Server.GenerateCurves(curvesData);
            if (!run.Generated)
            {
                return run;
            }
            run.GeneratedBars = scenario.GivenBars.Count > 0 ? scenario.GivenBars.ToList() : Enumerable.Range(0, curvesData.GetNumberOfAddedBars()).Select(curvesData.GetAddedBarGeometry).ToList();
            run.DistributionPath = curvesData.GetDistributionPath();
            if (run.GeneratedBars.Count > 0)
            {
                run.UpdateData.SetBars(run.GeneratedBars);
            }
            run.Bars = run.GeneratedBars;

            var trimData = new RebarTrimExtendData(run.UpdateData);
            run.Trimmed = run.Server.TrimExtendCurves(trimData);
            if (run.Trimmed == true)
            {
                run.Bars = Enumerable.Range(0, trimData.GetNumberOfBars()).Select(trimData.GetCurvesForBar).ToList();
                run.UpdateData.SetBars(run.Bars);
            }

            var positionData = new RebarHandlePositionData(run.Bars, run.DistributionPath);
            run.PositionsSet = run.Server.GetHandlesPosition(positionData);
            run.Positions = positionData.GetPositions();
            return run;
        }
    }
}
