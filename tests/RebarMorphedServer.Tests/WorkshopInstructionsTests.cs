using System.Linq;
using HostExample;
using Xunit;
using static RebarMorphedServer.Tests.Host;

namespace RebarMorphedServer.Tests
{
    public class WorkshopInstructionsTests
    {
        private const string Longitudinal = "box 1 0 0 0 10 1 1.5;server Morphed bars;layout FixedNumber;bars 2;target 0 1 zmax -0.1;target 1 1 ymin -0.1;target 2 1 ymax -0.1";
        private const string Transversal = "box 1 0 0 0 10 1 1.5;server Trim-extend mid bar (option);layout FixedNumber;bars 4;target 0 1 ymax -0.1;target 0 1 zmax -0.1;target 0 1 ymin -0.1;target 1 1 zmin 0;target 2 1 ymin 0";

        /// <summary>
        /// After a generation, the host reports that only the workshop instructions changed, with
        /// a constraint that would now trim the bars: nothing is regenerated or trimmed.
        /// </summary>
        [Theory]
        [InlineData(Longitudinal, 3, "xmin")]
        [InlineData(Transversal, 7, "zmin")]
        public void OnlyWorkshopInstructionsChangedKeepsTheBars(string scenario, int trimHandle, string trimFace)
        {
            HostRun run = Run(scenario + ";workshop-only", null, null, changed => changed.Targets.Add(new ScenarioTarget { Tag = trimHandle, ElementId = 1, Face = trimFace, Offset = -0.5 }));

            Assert.True(run.Generated);
            Assert.Equal(0, run.AddedBars);
            Assert.NotEmpty(run.GeneratedBars);
            Assert.True(run.Trimmed);
            Assert.Equal(run.GeneratedBars.SelectMany(bar => bar), run.Bars.SelectMany(bar => bar));
            Assert.True(run.PositionsSet);
        }
    }
}
