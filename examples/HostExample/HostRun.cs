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
        public int AddedBars;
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

        /// <summary>
        /// For a workshop-only scenario the host first generates the rebar, then makes the
        /// workshop-only update of it; beforeUpdate changes the scenario in between.
        /// </summary>
        public static HostRun Run(Scenario scenario, Action<Scenario> beforeUpdate = null)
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

            run.Update(scenario, false, scenario.GivenBars, null);
            if (scenario.WorkshopOnly && run.Generated)
            {
                beforeUpdate?.Invoke(scenario);
                run.Update(scenario, true, run.Bars, run.DistributionPath);
            }
            return run;
        }

        /// <summary>
        /// One update of the rebar, whose bars and distribution path are given: they are kept
        /// when the server adds no bars. Bars given by the scenario stand for the rebar's existing
        /// bars: the first update makes no generation then.
        /// </summary>
        private void Update(Scenario scenario, bool workshopOnly, List<IList<Curve>> bars, IList<Curve> path)
        {
            UpdateData = new RebarUpdateCurvesData(scenario.Document, scenario.CreateConstraints(StartHandle, EndHandle))
            {
                LayoutRule = scenario.Layout,
                BarsNumber = scenario.Bars,
                Spacing = scenario.Spacing,
                BarDiameter = scenario.Diameter,
                OnlyWorkshopInstructionsChanged = workshopOnly
            };
            if (bars.Count > 0)
            {
                UpdateData.SetBars(bars);
            }
            var curvesData = new RebarCurvesData(UpdateData);
            Generated = (scenario.GivenBars.Count > 0 && !workshopOnly) || Server.GenerateCurves(curvesData);
            if (!Generated)
            {
                return;
            }
            AddedBars = curvesData.GetNumberOfAddedBars();
            GeneratedBars = (AddedBars > 0) ? Enumerable.Range(0, AddedBars).Select(curvesData.GetAddedBarGeometry).ToList() : bars;
            DistributionPath = (AddedBars > 0) ? curvesData.GetDistributionPath() : path;
            if (AddedBars > 0)
            {
                UpdateData.SetBars(GeneratedBars);
            }
            Bars = GeneratedBars;

            var trimData = new RebarTrimExtendData(UpdateData);
            Trimmed = Server.TrimExtendCurves(trimData);
            if (Trimmed == true)
            {
                Bars = Enumerable.Range(0, trimData.GetNumberOfBars()).Select(trimData.GetCurvesForBar).ToList();
                UpdateData.SetBars(Bars);
            }

            var positionData = new RebarHandlePositionData(Bars, DistributionPath);
            PositionsSet = Server.GetHandlesPosition(positionData);
            Positions = positionData.GetPositions();
        }
    }
}
