/*
 * Runs the Morphed bars server on a two-element slab and on a cylinder through Host.Run, with an
 * optional settings string, then compares the generated bars point by point using AssertBar from
 * LongitudinalTests or AssertOnCylinder. Most cases run once with default settings and once with
 * the Multithreaded setting against the same expected points, so both runs must give the same
 * bars. Each test appends its end face, layout and bar count to the shared Slab or Cylinder
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using HostExample;
using Xunit;
using static RebarMorphedServer.Tests.Host;
using static RebarMorphedServer.Tests.LongitudinalTests;

namespace RebarMorphedServer.Tests
{
    public class LongitudinalSetTests
    {
        /// <summary>
        /// Slab supplies the host top at zmax -0.1 and the start face at ymin -0.1 on element 1, so
        /// the asserted bars lie at z 0.9 and start at y 0.1; element 2 takes part only where a
        /// target names it.
        /// </summary>
        private const string Slab = "box 1 0 0 0 10 6 1;box 2 0 6 0 9 7 1;server Morphed bars;target 0 1 zmax -0.1;target 1 1 ymin -0.1;";
        private const string Multithreaded = "MultithreadedMorphedServer 1";
        /// <summary>
        /// Each bar is checked at 1.8 from the vertical axis through (1, 1), and the bottom and top
        /// targets at -0.3 bound the bar heights to 0.3 and 5.7.
        /// </summary>
        private const string Cylinder = "cylinder 3 1 1 0 6 2;server Morphed bars;layout FixedNumber;target 0 3 side1 -0.2;target 1 3 bottom -0.3;target 2 3 top -0.3;";

        /// <summary>
        /// The start and end bars sit at y 0.1 and 5.9, a span of 5.8. Five fixed bars are 5.8 / 4
        /// = 1.45 apart. A maximum spacing of 1 needs 6 gaps, so seven bars 0.9667 apart. A minimum
        /// clear spacing of 1 gives six bars 1.16 apart. NumberWithSpacing steps from the start bar
        /// by the spacing and stops at the count, short of the end bar.
        /// </summary>
        [Theory]
        [InlineData("layout FixedNumber;bars 5", null, new[] { 0.1, 1.55, 3.0, 4.45, 5.9 })]
        [InlineData("layout FixedNumber;bars 5", "TesselateSamplePoints 0", new[] { 0.1, 1.55, 3.0, 4.45, 5.9 })]
        [InlineData("layout MaximumSpacing;spacing 1", null, new[] { 0.1, 1.0667, 2.0333, 3.0, 3.9667, 4.9333, 5.9 })]
        [InlineData("layout MaximumSpacing;spacing 1.45", null, new[] { 0.1, 1.55, 3.0, 4.45, 5.9 })]
        [InlineData("layout MinimumClearSpacing;spacing 1", null, new[] { 0.1, 1.26, 2.42, 3.58, 4.74, 5.9 })]
        [InlineData("layout MinimumClearSpacing;spacing 1.45", null, new[] { 0.1, 1.55, 3.0, 4.45, 5.9 })]
        [InlineData("layout NumberWithSpacing;bars 3;spacing 1.5", null, new[] { 0.1, 1.6, 3.1 })]
        [InlineData("layout NumberWithSpacing;bars 5;spacing 1.4", null, new[] { 0.1, 1.5, 2.9, 4.3, 5.7 })]
        public void LayoutRulesGiveParallelBarsOnTheTop(string layout, string settings, double[] ys)
        {
            HostRun run = Run(Slab + "target 2 1 ymax -0.1;" + layout, settings);

            Assert.True(run.Generated);
            // The count is checked before indexing, so a missing bar fails as a count mismatch
            // rather than an index error.
            Assert.Equal(ys.Length, run.GeneratedBars.Count);
            for (int i = 0; i < ys.Length; i++)
            {
                AssertBar(run.GeneratedBars[i], 0, ys[i], 0.9, 10, ys[i], 0.9);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData(Multithreaded)]
        public void BarsBendOverTheEdgeLikeTheStartAndEndBars(string settings)
        {
            // Adding the xmax face to the host bends the start bar down over the slab's end at x
            // 9.9. All three bars copy that bend at y 0.1, 3.0 and 5.9, each ending at z 0.
            HostRun run = Run(Slab + "target 0 1 xmax -0.1;target 2 1 ymax -0.1;layout FixedNumber;bars 3", settings);

            Assert.True(run.Generated);
            Assert.Equal(3, run.GeneratedBars.Count);
            double[] ys = { 0.1, 3.0, 5.9 };
            for (int i = 0; i < 3; i++)
            {
                AssertBar(run.GeneratedBars[i], 0, ys[i], 0.9, 9.9, ys[i], 0.9, 9.9, ys[i], 0);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData(Multithreaded)]
        public void IsolinesCrossTheEdgeBetweenHostFaces(string settings)
        {
            // With the top and the ymax side as host and the underside as end face, the path from
            // the start bar (y 0.1, z 0.9) to the end bar (y 5.9, z 0.1) runs 5.8 across the top
            // and 0.8 down the side, 6.6 in all. The middle bar, at half of that (3.3), lands at y
            // 3.4, still on the top.
            HostRun run = Run(Slab + "target 0 1 ymax -0.1;target 2 1 zmin -0.1;layout FixedNumber;bars 3", settings);

            Assert.True(run.Generated);
            Assert.Equal(3, run.GeneratedBars.Count);
            AssertBar(run.GeneratedBars[0], 0, 0.1, 0.9, 10, 0.1, 0.9);
            AssertBar(run.GeneratedBars[1], 0, 3.4, 0.9, 10, 3.4, 0.9);
            AssertBar(run.GeneratedBars[2], 0, 5.9, 0.1, 10, 5.9, 0.1);
        }

        [Theory]
        [InlineData(null)]
        [InlineData(Multithreaded)]
        public void StartAndEndBarsOfUnequalSegmentCountsAreMorphed(string settings)
        {
            // The start bar has two pieces, bent over the xmax edge, while the end bar on element
            // 2 is one straight piece ending at x 9. The middle bar between them is checked only
            // at its ends, the far end with a looser 1e-3 tolerance.
            HostRun run = Run(Slab + "target 0 1 xmax -0.1;target 2 2 ymin 0.1;layout FixedNumber;bars 3", settings);

            Assert.True(run.Generated);
            Assert.Equal(3, run.GeneratedBars.Count);
            AssertBar(run.GeneratedBars[0], 0, 0.1, 0.9, 9.9, 0.1, 0.9, 9.9, 0.1, 0);
            AssertBar(run.GeneratedBars[2], 0, 5.9, 0.9, 9, 5.9, 0.9);
            var middle = run.GeneratedBars[1];
            Assert.True(middle[0].GetEndPoint(0).IsAlmostEqualTo(new Autodesk.Revit.DB.XYZ(0, 3, 0.9), 1e-4));
            Assert.True(middle.Last().GetEndPoint(1).IsAlmostEqualTo(new Autodesk.Revit.DB.XYZ(9.9, 3.4453, 0.5768), 1e-3), middle.Last().GetEndPoint(1).ToString());
        }

        [Theory]
        [InlineData("SameStartEndPointIsolineTolerance 0")]
        [InlineData("SameStartEndPointIsolineTolerance 0;" + Multithreaded)]
        public void AnIsolineErrorReachesTheHost(string settings)
        {
            // This is the scenario that succeeds in BarsBendOverTheEdgeLikeTheStartAndEndBars.
            // With the isoline tolerance set to 0 it fails, and the server's message must reach
            // UpdateData.ErrorMessage unchanged.
            HostRun run = Run(Slab + "target 0 1 xmax -0.1;target 2 1 ymax -0.1;layout FixedNumber;bars 3", settings);

            Assert.False(run.Generated);
            Assert.Equal("We couldn't find a valid direction when flipping the face... Try running the command again with a modified host or a different hook position", run.UpdateData.ErrorMessage);
        }
    
        [Theory]
        [InlineData(null)]
        [InlineData("Triangulation 0")]
        [InlineData(Multithreaded)]
        public void BarsOverHalfACylinderEndAtItsEdges(string settings)
        {
            // Four bars between z 0.3 and 5.7 are 5.4 / 3 = 1.8 apart.
            HostRun run = Run(Cylinder + "bars 4", settings);

            Assert.True(run.Generated, run.UpdateData.ErrorMessage);
            double[] zs = { 0.3, 2.1, 3.9, 5.7 };
            Assert.Equal(zs.Length, run.GeneratedBars.Count);
            for (int i = 0; i < zs.Length; i++)
            {
                List<XYZ> points = AssertOnCylinder(run.GeneratedBars[i], zs[i]);
                // The half circle of radius 1.8 about (1, 1) ends at x 1 - 1.8 = -0.8 and 1 + 1.8
                // = 2.8, both at y 1.
                AssertPoint(-0.8, 1, zs[i], points[0], DoubleUtils.ShortCurveLenghtTollerance);
                AssertPoint(2.8, 1, zs[i], points[points.Count - 1], DoubleUtils.ShortCurveLenghtTollerance);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("Triangulation 0")]
        [InlineData(Multithreaded)]
        public void BarsRoundACylinderClose(string settings)
        {
            // Adding side2 to the host closes the circle, so each bar must return to its start
            // point and be about 2π·1.8 ≈ 11.31 long, within 1%.
            HostRun run = Run(Cylinder + "target 0 3 side2 -0.2;bars 3", settings);

            Assert.True(run.Generated, run.UpdateData.ErrorMessage);
            double[] zs = { 0.3, 3.0, 5.7 };
            Assert.Equal(zs.Length, run.GeneratedBars.Count);
            for (int i = 0; i < zs.Length; i++)
            {
                List<XYZ> points = AssertOnCylinder(run.GeneratedBars[i], zs[i]);
                Assert.True(points[0].IsAlmostEqualTo(points[points.Count - 1], DoubleUtils.ShortCurveLenghtTollerance), points[0] + " " + points[points.Count - 1]);
                Assert.InRange(run.GeneratedBars[i].Sum(curve => curve.Length), 0.99 * 2 * Math.PI * 1.8, 1.01 * 2 * Math.PI * 1.8);
            }
        }

        /// <summary>
        /// The bar's points lie at the cover depth of the cylinder's side, at the height given.
        /// </summary>
        private static List<XYZ> AssertOnCylinder(IList<Curve> bar, double z)
        {
            List<XYZ> points = Points(bar);
            // The radial distance drops Z by zeroing it, and Z is compared with the bar's height
            // separately; both use the short-curve tolerance.
            Assert.All(points, point => Assert.True(Math.Abs(new XYZ(point.X - 1, point.Y - 1, 0).GetLength() - 1.8) < DoubleUtils.ShortCurveLenghtTollerance && Math.Abs(point.Z - z) < DoubleUtils.ShortCurveLenghtTollerance, point.ToString()));
            return points;
        }
    }
}

