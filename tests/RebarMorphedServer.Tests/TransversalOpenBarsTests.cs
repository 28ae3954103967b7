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
    public class TransversalOpenBarsTests
    {
        // A beam along X; the path is the edge between its bottom and its ymin side; the bars are
        // cut from the other three long faces 0.1 inside.
        private const string Beam = @"box 1 0 0 0 10 1 1.5
server Trim-extend mid bar (option)
target 0 1 ymax -0.1
target 0 1 zmax -0.1
target 0 1 ymin -0.1
target 1 1 zmin 0
target 2 1 ymin 0
";

        // A U at cover depth in the plane x = station, from the ymin side over the top to the ymax
        // side, with hook normals along the beam.
        private static void AssertU(HostRun run, int bar, double station)
        {
            List<XYZ> points = Points(run.GeneratedBars[bar]);
            Assert.Equal(4, points.Count);
            AssertPoint(station, 0.1, 0, points[0]);
            AssertPoint(station, 0.1, 1.4, points[1]);
            AssertPoint(station, 0.9, 1.4, points[2]);
            AssertPoint(station, 0.9, 0, points[3]);
            AssertPoint(1, 0, 0, run.UpdateData.GetHookPlaneNormalForBarIdx(0, bar));
            AssertPoint(1, 0, 0, run.UpdateData.GetHookPlaneNormalForBarIdx(1, bar));
        }

        // Bars in order along the path; the exact face intersection gives the path the other way.
        private static List<int> AlongX(HostRun run)
        {
            return Enumerable.Range(0, run.GeneratedBars.Count).OrderBy(i => run.GeneratedBars[i][0].GetEndPoint(0).X).ToList();
        }

        [Theory]
        [InlineData("", "FixedNumber", 4, 0.0, new[] { 0, 10 / 3.0, 20 / 3.0, 10 })]
        [InlineData("", "FixedNumber", 1, 0.0, new[] { 5.0 })]
        [InlineData("Triangulation 0", "FixedNumber", 4, 0.0, new[] { 0, 10 / 3.0, 20 / 3.0, 10 })]
        [InlineData("", "Single", 1, 0.0, new[] { 5.0 })]
        [InlineData("", "MaximumSpacing", 1, 3.0, new[] { 0, 2.5, 5, 7.5, 10 })]
        [InlineData("", "MinimumClearSpacing", 1, 3.0, new[] { 0, 10 / 3.0, 20 / 3.0, 10 })]
        [InlineData("", "MinimumClearSpacing", 1, 2.0, new[] { 0.0, 2, 4, 6, 8, 10 })]
        [InlineData("", "MinimumClearSpacing", 1, 20.0, new[] { 5.0 })]
        [InlineData("", "NumberWithSpacing", 3, 3.0, new[] { 0.0, 3, 6 })]
        [InlineData("", "NumberWithSpacing", 4, 3.0, new[] { 0.0, 3, 6, 9 })]
        [InlineData("Triangulation 0", "NumberWithSpacing", 3, 3.0, new[] { 4.0, 7, 10 })]
        public void PlanesAcrossThePathFollowTheLayoutRule(string settings, string layout, int bars, double spacing, double[] stations)
        {
            HostRun run = Run(Beam + "layout " + layout + "\nbars " + bars + "\nspacing " + spacing + "\n", settings);

            Assert.True(run.Generated, run.UpdateData.ErrorMessage);
            Assert.Single(run.DistributionPath);
            Assert.Equal(10, run.DistributionPath[0].Length, 6);
            Assert.Equal(stations.Length, run.GeneratedBars.Count);
            List<int> order = AlongX(run);
            for (int i = 0; i < stations.Length; i++)
            {
                AssertU(run, order[i], stations[i]);
            }
        }

        // The cover: each piece is offset by its face's offset (zmax 0.2 here), none with
        // OffsetIntersection off, and pieces meeting within TangentFacesAngle take the largest.
        [Theory]
        [InlineData("", 0.1, 0.2)]
        [InlineData("OffsetIntersection 0", 0.0, 0.0)]
        [InlineData("TangentFacesAngle 2", 0.2, 0.2)]
        public void SettingsDecideTheCover(string settings, double side, double top)
        {
            HostRun run = Run(Beam.Replace("zmax -0.1", "zmax -0.2") + "layout Single\n", settings);

            Assert.True(run.Generated, run.UpdateData.ErrorMessage);
            List<XYZ> points = Points(run.GeneratedBars[0]);
            AssertPoint(5, side, 0, points[0]);
            AssertPoint(5, side, 1.5 - top, points[1]);
            AssertPoint(5, 1 - side, 1.5 - top, points[2]);
            AssertPoint(5, 1 - side, 0, points[3]);
        }

        // Start and end path faces cut an open path back to their offsets (tried the other way
        // round when the path runs from the end face); on a closed path, the loop round the beam's
        // bottom, negative offsets cut that length off both ends.
        [Theory]
        [InlineData("", false)]
        [InlineData("Triangulation 0", false)]
        [InlineData("", true)]
        public void StartAndEndOfPathCutThePath(string settings, bool closed)
        {
            string scenario = closed
                ? "box 1 0 0 0 10 1 1.5\nserver Trim-extend mid bar (option)\ntarget 0 1 zmax -0.1\ntarget 1 1 zmin 0\ntarget 2 1 xmin 0\ntarget 2 1 ymin 0\ntarget 2 1 xmax 0\ntarget 2 1 ymax 0\n"
                : Beam;
            HostRun run = Run(scenario + "layout FixedNumber\nbars 4\ntarget 3 1 xmin -0.5\ntarget 4 1 xmax -1\n", settings);

            Assert.True(run.Generated, run.UpdateData.ErrorMessage);
            IList<Curve> path = run.DistributionPath;
            if (!closed)
            {
                AssertPoint(0.5, 0, 0, path[0].GetEndPoint(0));
                AssertPoint(9, 0, 0, path.Last().GetEndPoint(1));
                List<int> order = AlongX(run);
                double[] stations = { 0.5, 0.5 + 8.5 / 3, 0.5 + 17 / 3.0, 9 };
                for (int i = 0; i < 4; i++)
                {
                    AssertU(run, order[i], stations[i]);
                }
                return;
            }
            // 22 round, less 0.5 and 1: bars every 20.5 / 3 from the new start, across the top 0.1 down.
            Assert.Equal(20.5, path.Sum(c => c.Length), 6);
            AssertPoint(10, 0.5, 0, path[0].GetEndPoint(0));
            AssertPoint(9, 1, 0, path.Last().GetEndPoint(1));
            double[][] middles = { new[] { 5, 0.5, 10 }, new[] { 10 - (20.5 / 3 - 0.5), 0.5, 1 }, new[] { 2 * 20.5 / 3 - 11.5, 0.5, 1 }, new[] { 9, 0.5, 1 } };
            Assert.Equal(4, run.GeneratedBars.Count);
            for (int i = 0; i < 4; i++)
            {
                AssertPoint(middles[i][0], middles[i][1], 1.4, DalbezaCurveUtils.Evaluate(run.GeneratedBars[i], 0.5));
                Assert.Equal(middles[i][2], run.GeneratedBars[i].Sum(c => c.Length), 6);
            }
        }
        // An orientation face turned 30 degrees about Z: the planes lie parallel to it, spaced along
        // the straight line from the path start to the plane through the path end, so they still
        // cross the path at the thirds; the hook normals follow the face normal.
        [Fact]
        public void OrientationFaceMakesThePlanesParallelToIt()
        {
            XYZ n = new XYZ(Math.Cos(Math.PI / 6), Math.Sin(Math.PI / 6), 0);
            HostRun run = Run(Beam + "layout FixedNumber\nbars 4\n", "", scenario =>
            {
                XYZ o = new XYZ(20, 0, 0), v = XYZ.BasisZ.CrossProduct(n);
                var element = new Element(new ElementId(9));
                element.AddFace("tilted", PlanarFace.CreatePolygon(new[] { o, o + XYZ.BasisZ, o + XYZ.BasisZ + v, o + v }));
                scenario.Document.AddElement(element);
                scenario.Targets.Add(new ScenarioTarget { Tag = 5, ElementId = 9, Face = "tilted" });
            });

            Assert.True(run.Generated, run.UpdateData.ErrorMessage);
            Assert.Equal(4, run.GeneratedBars.Count);
            for (int i = 1; i < 4; i++)
            {
                List<XYZ> points = Points(run.GeneratedBars[i]);
                Assert.Equal(4, points.Count);
                Assert.All(points, p => Assert.Equal(10 * i / 3.0 * n.X, p.DotProduct(n), 6));
                // The cover is taken across the bar in its plane, so 0.1 there is 0.1 cos 30 from ymax.
                Assert.Equal(1 - 0.1 * n.X, points.Max(p => p.Y), 6);
                Assert.Equal(1.4, points.Max(p => p.Z), 6);
                Assert.Equal(1, Math.Abs(run.UpdateData.GetHookPlaneNormalForBarIdx(0, i).DotProduct(n)), 6);
            }
        }

        [Theory]
        [InlineData("target 1 1 zmin 0\ntarget 2 1 ymin 0\n", "string_no_host_faces_selected")]
        [InlineData("target 0 1 zmax -0.1\n", "string_NoFacesForDistribPath")]
        [InlineData("target 0 1 zmax -0.1\ntarget 1 1 zmin 0\ntarget 2 1 zmin 0\n", "string_DistribPathMultipleIntersections")]
        [InlineData("target 0 2 zmax -0.1\ntarget 1 1 zmin 0\ntarget 2 1 ymin 0\n", "string_NoIntersectionWithHostSurfaces")]
        [InlineData("target 0 1 zmax -0.1\ntarget 1 1 zmin 0\ntarget 2 1 ymin 0\ntarget 5 3 side1 0\n", "string_orientation_face_not_planar")]
        [InlineData("target 0 1 zmax -0.1\ntarget 1 1 zmin 0\ntarget 2 1 ymin 0\ntarget 5 1 xmin 0\ntarget 5 1 xmax 0\n", "string_MultipleOrientationFacesOrNotPlanar")]
        [InlineData("target 0 1 zmax -0.1\ntarget 1 1 zmin 0\ntarget 2 1 ymin 0\ntarget 5 1 ymax 0\n", "string_bar_planes_too_close")]
        [InlineData("target 0 1 zmax -0.1\ntarget 1 1 zmin 0\ntarget 2 1 ymin 0\nlayout NumberWithSpacing\nbars 5\nspacing 3\n", "string_incorrect_number_with_spacing")]
        [InlineData("target 0 1 zmax -0.1\ntarget 1 1 zmin 0\ntarget 2 1 ymin 0\nlayout MaximumSpacing\nspacing 0.005\n", "string_too_many_bars")]
        public void FailuresSayWhy(string targets, string message)
        {
            HostRun run = Run("box 1 0 0 0 10 1 1.5\nbox 2 20 0 0 30 1 1.5\ncylinder 3 40 0 0 1 1\nserver Trim-extend mid bar (option)\nlayout FixedNumber\nbars 4\n" + targets);

            Assert.False(run.Generated);
            Assert.Equal(typeof(Properties.Resources).GetProperty(message, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null), run.UpdateData.ErrorMessage);
        }

        // The host handle sits in the middle of the middle bar, the path handles at 0.45, 0.55, 0.5
        // and the ends of the path, the bar start and end handles at the ends of bar 0.
        [Fact]
        public void HandlesSitOnTheMiddleBarAndAlongThePath()
        {
            HostRun run = Run(Beam + "layout FixedNumber\nbars 5\n");

            Assert.True(run.PositionsSet);
            double[][] expected = { new[] { 5, 0.5, 0.7 }, new[] { 4.5, 0, 0 }, new[] { 5.5, 0, 0 }, new[] { 0.0, 0, 0 }, new[] { 10.0, 0, 0 }, new[] { 5.0, 0, 0 }, new[] { 0, 0.1, 0 }, new[] { 0, 0.9, 0 } };
            Assert.Equal(Enumerable.Range(0, 8), run.Positions.Keys);
            for (int tag = 0; tag < 8; tag++)
            {
                AssertPoint(expected[tag][0], expected[tag][1], expected[tag][2], run.Positions[tag]);
            }
        }
    }
}
