using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using HostExample;
using Xunit;

namespace RebarMorphedServer.Tests
{
    public class WorkshopInstructionsTests
    {
        private const string Longitudinal = "box 1 0 0 0 10 1 1.5;server Morphed bars;layout FixedNumber;bars 2;target 0 1 zmax -0.1;target 1 1 ymin -0.1;target 2 1 ymax -0.1";
        private const string Transversal = "box 1 0 0 0 10 1 1.5;server Trim-extend mid bar (option);layout FixedNumber;bars 4;target 0 1 ymax -0.1;target 0 1 zmax -0.1;target 0 1 ymin -0.1;target 1 1 zmin 0;target 2 1 ymin 0";

        /// <summary>
        /// After a generation, the host reports that only the workshop instructions changed, with
        /// constraints that would now trim the bars: nothing is regenerated or trimmed.
        /// </summary>
        [Theory]
        [InlineData(Longitudinal, ";target 3 1 xmin -0.5")]
        [InlineData(Transversal, ";target 7 1 zmin -0.5")]
        public void OnlyWorkshopInstructionsChangedKeepsTheBars(string scenario, string trimTarget)
        {
            HostRun run = HostRun.Run(Scenario.Parse(scenario.Replace(";", "\n")));
            Assert.True(run.Generated);
            Assert.NotEmpty(run.Bars);

            Scenario changed = Scenario.Parse((scenario + trimTarget + ";workshop-only").Replace(";", "\n"));
            var updateData = new RebarUpdateCurvesData(changed.Document, changed.CreateConstraints(run.StartHandle, run.EndHandle))
            {
                LayoutRule = changed.Layout,
                BarsNumber = changed.Bars,
                OnlyWorkshopInstructionsChanged = changed.WorkshopOnly
            };
            updateData.SetBars(run.Bars);
            var curvesData = new RebarCurvesData(updateData);
            var trimData = new RebarTrimExtendData(updateData);

            Assert.True(run.Server.GenerateCurves(curvesData));
            Assert.Equal(0, curvesData.GetNumberOfAddedBars());
            Assert.True(run.Server.TrimExtendCurves(trimData));
            Assert.Equal(run.Bars.SelectMany(bar => bar), Enumerable.Range(0, trimData.GetNumberOfBars()).SelectMany(trimData.GetCurvesForBar));
        }
    }
}
