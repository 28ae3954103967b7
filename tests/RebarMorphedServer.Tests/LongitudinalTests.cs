/*
 * Checks one- and two-bar runs of the Morphed bars server on a beam, the error message given for
 * each incomplete or inconsistent set of targets, and where the handles are placed. AssertBar,
 * also used by LongitudinalSetTests, compares each bar's corner points with the expected triples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using HostExample;
using Xunit;
using static RebarMorphedServer.Tests.Host;

namespace RebarMorphedServer.Tests
{
    public class LongitudinalTests
    {
        /// <summary>
        /// The asserted bars lie 0.1 inside the top and the ymin side of element 1, at z 1.4 and y
        /// 0.1. Element 2 exists so that targets can name a second element.
        /// </summary>
        private const string Beam = "box 1 0 0 0 10 1 1.5\nbox 2 0 5 0 10 6 1.5\nserver Morphed bars\n";

        /// <summary>
        /// The bar's curves are connected and pass through the points given as x, y, z triples:
        /// the start of each curve, then the end of the last.
        /// </summary>
        internal static void AssertBar(IList<Curve> bar, params double[] points)
        {
            List<XYZ> ends = Points(bar);
            // A bar of n curves yields n + 1 points, so a missing or extra bend fails here before
            // any coordinate is compared.
            Assert.Equal(points.Length / 3, ends.Count);
            for (int i = 0; i < ends.Count; i++)
            {
                Assert.True(ends[i].IsAlmostEqualTo(new XYZ(points[3 * i], points[3 * i + 1], points[3 * i + 2]), 1e-4), "point " + i + " is " + ends[i]);
            }
        }

        [Theory]
        [InlineData("layout Single", null)]
        [InlineData("layout Single", "Triangulation 0")]
        [InlineData("layout FixedNumber;bars 1;target 2 1 ymax -0.1", null)]
        public void OneBarLiesOnTheTopAtTheCoverDepth(string layout, string settings)
        {
            HostRun run = Run(Beam + layout + ";target 0 1 zmax -0.1;target 1 1 ymin -0.1", settings);

            Assert.True(run.Generated);
            AssertBar(Assert.Single(run.GeneratedBars), 0, 0.1, 1.4, 10, 0.1, 1.4);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("Triangulation 0")]
        public void OneBarBendsOverTheEdgeOfTwoHostFaces(string settings)
        {
            HostRun run = Run(Beam + "target 0 1 zmax -0.1;target 0 1 xmax -0.1;target 1 1 ymin -0.1", settings);

            Assert.True(run.Generated);
            AssertBar(Assert.Single(run.GeneratedBars), 0, 0.1, 1.4, 9.9, 0.1, 1.4, 9.9, 0.1, 0);
        }

        [Fact]
        public void TwoBarsLieAlongTheStartAndEndFacesTheSameWay()
        {
            // The end face at ymax -0.2 puts the second bar at y 0.8 rather than 0.9.
            HostRun run = Run(Beam + "layout FixedNumber;bars 2;target 0 1 zmax -0.1;target 1 1 ymin -0.1;target 2 1 ymax -0.2");

            Assert.True(run.Generated);
            Assert.Equal(2, run.GeneratedBars.Count);
            AssertBar(run.GeneratedBars[0], 0, 0.1, 1.4, 10, 0.1, 1.4);
            AssertBar(run.GeneratedBars[1], 0, 0.8, 1.4, 10, 0.8, 1.4);
        }

        /// <summary>
        /// Between y 0.1 and 0.9 the span is 0.8. Three bars 0.5 apart would need 1.0, hence the
        /// spacing error. A maximum spacing of 0.0005 would need 1600 gaps, hence too many bars.
        /// </summary>
        [Theory]
        [InlineData("target 1 1 ymin -0.1", "No Host Face(s) selected.")]
        [InlineData("target 0 1 zmax -0.1", "No start surface selected")]
        [InlineData("layout FixedNumber;bars 2;target 0 1 zmax -0.1;target 1 1 ymin -0.1", "No end surface selected")]
        [InlineData("target 0 1 zmax -0.1;target 0 2 zmax -0.1;target 1 1 ymin -0.1", "Host surfaces should be from the same element.")]
        [InlineData("target 0 1 zmax -0.1;target 1 1 zmin -0.1", "Doesn't intersect")]
        [InlineData("target 0 1 zmax -0.1;target 1 2 ymin -0.1", "Doesn't intersect")]
        [InlineData("layout FixedNumber;bars 2;target 0 1 zmax -0.1;target 1 1 ymin -0.1;target 2 1 zmin 0", "Doesn't intersect")]
        [InlineData("layout NumberWithSpacing;bars 3;spacing 0.5;target 0 1 zmax -0.1;target 1 1 ymin -0.1;target 2 1 ymax -0.1", "The number of bars will be incorrect with the input spacing. Please modify the spacing or revert to manual mode.")]
        [InlineData("layout MaximumSpacing;spacing 0.0005;target 0 1 zmax -0.1;target 1 1 ymin -0.1;target 2 1 ymax -0.1", "Too many bars, please change the distribution parameters or manually select the number of bars.")]
        public void GenerationFailsWithTheReason(string targets, string message)
        {
            HostRun run = Run(Beam + targets);

            Assert.False(run.Generated);
            Assert.Equal(message, run.UpdateData.ErrorMessage);
        }

        [Fact]
        public void HandlesSitOnTheBars()
        {
            // Each bar runs 9.9 along the top and 1.4 down the end, 11.3 in all. Handles 1 and 2
            // sit at half that, x 5.65 on the top, on the start and end bars. Handles 3 and 4, the
            // start and end handles that StartupTests expects, sit at the ends of the start bar.
            HostRun run = Run(Beam + "layout FixedNumber;bars 2;target 0 1 zmax -0.1;target 0 1 xmax -0.1;target 1 1 ymin -0.1;target 2 1 ymax -0.1");

            Assert.True(run.PositionsSet);
            var expected = new Dictionary<int, XYZ>
            {
                { 0, new XYZ(4.95, 0.9, 0.7) },
                { 1, new XYZ(5.65, 0.1, 1.4) },
                { 2, new XYZ(5.65, 0.9, 1.4) },
                { 3, new XYZ(0, 0.1, 1.4) },
                { 4, new XYZ(9.9, 0.1, 0) }
            };
            // The keys must match exactly, so the run may set no other handle.
            Assert.Equal(expected.Keys, run.Positions.Keys);
            Assert.All(expected, pair => Assert.True(pair.Value.IsAlmostEqualTo(run.Positions[pair.Key], 1e-4), pair.Key + ": " + run.Positions[pair.Key]));
        }
    }
}
