using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using HostExample;
using Xunit;
using static RebarMorphedServer.Tests.Host;

namespace RebarMorphedServer.Tests
{
    public class TransversalStirrupTests
    {
        private const string Beam = "box 1 0 0 0 10 1 1.5\nserver Trim-extend mid bar (option)\nlayout FixedNumber\nbars 3\n";
        private const string ToCover = "target 1 1 zmin 0 cover\ntarget 2 1 ymin 0\n";

        // A closed rectangle 0.1 inside the beam's section, in the plane x = station.
        private static void AssertRectangle(IList<Curve> bar, double station)
        {
            List<XYZ> points = Points(bar);
            Assert.Equal(5, points.Count);
            AssertPoint(points[0].X, points[0].Y, points[0].Z, points[4]);
            Assert.All(points, p => Assert.Equal(station, p.X, 6));
            Assert.Equal(new[] { 0.1, 0.9 }, points.Select(p => Math.Round(p.Y, 6)).Distinct().OrderBy(y => y));
            Assert.Equal(new[] { 0.1, 1.4 }, points.Select(p => Math.Round(p.Z, 6)).Distinct().OrderBy(z => z));
            Assert.All(bar.Zip(bar.Skip(1)), pair => Assert.Equal(0, pair.First.ComputeDerivatives(1, true).BasisX.Normalize().DotProduct(pair.Second.ComputeDerivatives(0, true).BasisX.Normalize()), 6));
        }

        // One chain closed on itself: cut closed already (four host faces), closed where the line
        // on from one end meets the chain (a slab's underside running past the web, cut back), or
        // with ShouldCloseLoops by a straight piece across its ends; without it a U stays open.
        [Theory]
        [InlineData("", "target 0 1 ymin -0.1\ntarget 0 1 zmax -0.1\ntarget 0 1 ymax -0.1\ntarget 0 1 zmin -0.1\n", true)]
        [InlineData("Triangulation 0", "target 0 1 ymin -0.1\ntarget 0 1 zmax -0.1\ntarget 0 1 ymax -0.1\ntarget 0 1 zmin -0.1\n", true)]
        [InlineData("", "box 2 0 0 1.5 10 2 2\ntarget 0 1 ymin -0.1\ntarget 0 1 zmin -0.1\ntarget 0 1 ymax -0.1\ntarget 0 2 zmin -0.1\n", true)]
        [InlineData("ShouldCloseLoops 1", "target 0 1 ymin -0.1\ntarget 0 1 zmax -0.1\ntarget 0 1 ymax -0.1\n", true)]
        [InlineData("", "target 0 1 ymin -0.1\ntarget 0 1 zmax -0.1\ntarget 0 1 ymax -0.1\n", false)]
        public void OneChainIsClosedIntoAStirrup(string settings, string host, bool closed)
        {
            HostRun run = Run(Beam + host + ToCover, settings);

            Assert.True(run.Generated, run.UpdateData.ErrorMessage);
            Assert.Equal(3, run.Bars.Count);
            foreach (IList<Curve> bar in run.Bars)
            {
                double station = bar[0].GetEndPoint(0).X;
                Assert.Contains(Math.Round(station, 6), new[] { 0.0, 5, 10 });
                if (closed)
                {
                    AssertRectangle(bar, station);
                    continue;
                }
                List<XYZ> points = Points(bar);
                Assert.Equal(new[] { 0.0, 1.4, 1.4, 0 }, points.Select(p => Math.Round(p.Z, 6)));
            }
        }

        // Two chains of one plane made one stirrup: the two side faces alone, or, where the plane
        // crosses the untrimmed closed path round the beam's bottom twice, the two chains there
        // (a third, a slab's underside off the path, left out). More than two chains off the
        // path are left alone, with a message.
        [Theory]
        [InlineData(ToCover, 3, true)]
        [InlineData("box 2 0 -0.5 1.6 10 1.5 2\ntarget 0 2 zmin -0.1\ntarget 1 1 zmin 0 cover\ntarget 2 1 xmin 0\ntarget 2 1 ymin 0\ntarget 2 1 xmax 0\ntarget 2 1 ymax 0\ntarget 3 1 xmax -3\nlayout Single\n", 1, true)]
        [InlineData("box 2 0 -0.5 1.6 10 1.5 2\ntarget 0 2 zmin -0.1\nlayout Single\n" + ToCover, 1, false)]
        public void ChainsOfOnePlaneAreStitched(string targets, int bars, bool stitched)
        {
            HostRun run = Run(Beam + "target 0 1 ymin -0.1\ntarget 0 1 ymax -0.1\n" + targets);

            Assert.True(run.Generated, run.UpdateData.ErrorMessage);
            Assert.Equal(bars, run.Bars.Count);
            if (!stitched)
            {
                Assert.Equal(Properties.Resources.string_more_loops_for_rebar, run.UpdateData.ErrorMessage);
                Assert.Single(run.Bars[0]);
                AssertPoint(5, 0.1, 0.75, run.Bars[0][0].Evaluate(0.5, true));
                return;
            }
            double[] stations = (bars == 3) ? new[] { 0.0, 5, 10 } : new[] { 0.5 };
            for (int i = 0; i < bars; i++)
            {
                AssertRectangle(run.Bars[i], stations[i]);
                Assert.Equal(1, Math.Abs(run.UpdateData.GetHookPlaneNormalForBarIdx(0, i).X), 6);
            }
        }

        // Planes across a round column cut circles of radius 0.9; trim/extend runs each stirrup
        // from its start once round its circle and on by one bar diameter. A half circle (one half
        // as host, left open) is run round the same way.
        [Theory]
        [InlineData("", true)]
        [InlineData("Triangulation 0", true)]
        [InlineData("", false)]
        public void CircularStirrupsRunRoundTheirCircleAndLap(string settings, bool bothHalves)
        {
            HostRun run = Run("cylinder 1 0 0 0 10 1\nserver Trim-extend mid bar (option)\nlayout FixedNumber\nbars 3\ntarget 0 1 side1 -0.1\n"
                + (bothHalves ? "target 0 1 side2 -0.1\n" : "") + "target 1 1 side1 0 cover\ntarget 2 1 side2 0\n", settings);

            Assert.True(run.Generated, run.UpdateData.ErrorMessage);
            AssertPoint(-1, 0, 0, run.DistributionPath[0].GetEndPoint(0));
            Assert.Equal(Math.PI * 0.9 * (bothHalves ? 2 : 1), run.GeneratedBars[1].Sum(c => c.Length), 6);
            Assert.True(run.Trimmed);
            double lap = 0.0417 / 0.9;
            for (int i = 0; i < 3; i++)
            {
                IList<Curve> bar = run.Bars[i];
                Assert.All(bar, c => Assert.True(c is Arc arc && arc.Center.IsAlmostEqualTo(new XYZ(0, 0, 5 * i)) && Math.Abs(arc.Radius - 0.9) < 1e-9));
                Assert.Equal(2 * Math.PI * 0.9 + 0.0417, bar.Sum(c => c.Length), 6);
                AssertPoint(-0.9, 0, 5 * i, bar[0].GetEndPoint(0));
                double turn = Math.Sign(bar[0].ComputeDerivatives(0, true).BasisX.Y);
                AssertPoint(-0.9 * Math.Cos(lap), turn * 0.9 * Math.Sin(lap), 5 * i, bar.Last().GetEndPoint(1));
                Assert.Equal(1, Math.Abs(run.UpdateData.GetHookPlaneNormalForBarIdx(1, i).Z), 6);
            }
        }

        // The start-of-bar and end-of-bar faces trim or extend the open U bars at their offsets
        // (whichever way the path runs); a host face there cannot be trimmed to.
        [Theory]
        [InlineData("", 0.3, -0.5, null)]
        [InlineData("Triangulation 0", -0.2, 0.2, null)]
        [InlineData("", -0.2, 0.0, "string_trim_extend_invalid_faces")]
        public void StartAndEndOfBarFacesTrimOpenBars(string settings, double startOffset, double endOffset, string message)
        {
            string ends = "target 6 1 zmin " + startOffset + "\ntarget 7 1 " + (message == null ? "zmin " : "zmax ") + endOffset + "\n";
            HostRun run = Run(Beam + "target 0 1 ymax -0.1\ntarget 0 1 zmax -0.1\ntarget 0 1 ymin -0.1\ntarget 1 1 zmin 0\ntarget 2 1 ymin 0\n" + ends, settings);

            Assert.True(run.Generated, run.UpdateData.ErrorMessage);
            if (message != null)
            {
                Assert.False(run.Trimmed);
                Assert.Equal(Properties.Resources.string_trim_extend_invalid_faces, run.UpdateData.ErrorMessage);
                return;
            }
            Assert.True(run.Trimmed);
            for (int i = 0; i < 3; i++)
            {
                List<XYZ> points = Points(run.Bars[i]);
                double station = points[0].X;
                AssertPoint(station, 0.1, -startOffset, points[0]);
                AssertPoint(station, 0.1, 1.4, points[1]);
                AssertPoint(station, 0.9, 1.4, points[2]);
                AssertPoint(station, 0.9, -endOffset, points[3]);
                AssertPoint(1, 0, 0, run.UpdateData.GetHookPlaneNormalForBarIdx(1, i));
            }
        }
    }
}
