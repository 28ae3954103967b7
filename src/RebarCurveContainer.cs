using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RebarMorphedServer
{
    /// <summary>
    /// The bars of a rebar being trimmed or extended, with their hook plane normals.
    /// </summary>
    internal class RebarCurveContainer
    {
        private readonly RebarTrimExtendData data;

        /// <summary>
        /// Takes the bars from the trim/extend data in bar order and the hook plane normals the
        /// rebar has now.
        /// </summary>
        public RebarCurveContainer(RebarTrimExtendData data)
        {
            this.data = data;
            CurvesData = data.GetRebarUpdateCurvesData();
            BarCurves = new List<TrimExtendBarInfo>();
            Hooks = new List<BarHooks>();
            for (int i = 0; i < data.GetNumberOfBars(); i++)
            {
                BarCurves.Add(new TrimExtendBarInfo
                {
                    Bar = data.GetCurvesForBar(i),
                    Status = TrimExtendBarStatus.NoneResolved,
                    barDiameter = CurvesData.BarDiameter
                });
                BarHooks hooks = new BarHooks();
                hooks.SetHook(CurvesData.GetHookPlaneNormalForBarIdx(0, i), 0);
                hooks.SetHook(CurvesData.GetHookPlaneNormalForBarIdx(1, i), 1);
                Hooks.Add(hooks);
            }
        }

        public RebarUpdateCurvesData CurvesData { get; }

        public List<TrimExtendBarInfo> BarCurves { get; }

        public IList<BarHooks> Hooks { get; set; }

        /// <summary>
        /// Reverses every bar when the first bar runs against the previous first bar, or, without
        /// one, when its ends lie nearer the opposite start/end-of-bar faces. The hook normals follow
        /// their bar ends. True when it reversed the bars.
        /// </summary>
        public bool FlipCurveDirectionForMirror(RebarConstraintFinder finder, IList<Curve> oldBar)
        {
            if (BarCurves.Count == 0)
            {
                return false;
            }
            IList<Curve> bar = BarCurves[0].Bar;
            bool flip;
            if (oldBar != null && oldBar.Count > 0)
            {
                flip = Direction(bar).DotProduct(Direction(oldBar)) < 0.0;
            }
            else
            {
                XYZ start = bar.First().GetEndPoint(0), end = bar.Last().GetEndPoint(1);
                double kept = TrimExtendUtils.DistanceToFaces(finder.StartFaces, start) + TrimExtendUtils.DistanceToFaces(finder.EndFaces, end);
                double swapped = TrimExtendUtils.DistanceToFaces(finder.StartFaces, end) + TrimExtendUtils.DistanceToFaces(finder.EndFaces, start);
                flip = DoubleUtils.IsLessThan(swapped, kept);
            }
            if (!flip)
            {
                return false;
            }
            for (int i = 0; i < BarCurves.Count; i++)
            {
                BarCurves[i].Bar = BarCurves[i].Bar.Reverse().Select(curve => curve.CreateReversed()).ToList();
                XYZ startHook = Hooks[i].GetHook(0), endHook = Hooks[i].GetHook(1);
                Hooks[i].SetHook(endHook?.Negate(), 0);
                Hooks[i].SetHook(startHook?.Negate(), 1);
            }
            return true;
        }

        public void SetBarHooks(RebarUpdateCurvesData data)
        {
            for (int i = 0; i < Hooks.Count; i++)
            {
                for (int end = 0; end < 2; end++)
                {
                    if (Hooks[i] != null && Hooks[i].GetHook(end) != null)
                    {
                        data.SetHookPlaneNormalForBarIdx(end, i, Hooks[i].GetHook(end));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the bars back to the trim/extend data.
        /// </summary>
        public void SetCurvesForBars()
        {
            for (int i = 0; i < BarCurves.Count; i++)
            {
                data.SetCurvesForBar(i, BarCurves[i].Bar);
            }
        }

        /// <summary>
        /// From the bar's start to its end, or, for a closed bar, the normal its winding gives.
        /// </summary>
        private static XYZ Direction(IList<Curve> bar)
        {
            XYZ start = bar.First().GetEndPoint(0);
            XYZ chord = bar.Last().GetEndPoint(1) - start;
            if (chord.GetLength() > DoubleUtils.GetTolerance())
            {
                return chord;
            }
            List<XYZ> points = bar.SelectMany(curve => curve.Tessellate()).ToList();
            XYZ normal = XYZ.Zero;
            for (int i = 1; i < points.Count; i++)
            {
                normal = normal + (points[i - 1] - start).CrossProduct(points[i] - start);
            }
            return normal;
        }
    }
}
