using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RebarMorphedServer
{
    internal static class BarGeomUtil
    {
        /// <summary>
        /// Stores the rebar's bars as they were before this regeneration, or null for a new rebar.
        /// </summary>
        public static void KeepDirectionForFirstBar(RebarCurvesData data, ref IList<IList<Curve>> oldBar)
        {
            RebarUpdateCurvesData updateData = data.GetRebarUpdateCurvesData();
            int count = updateData.GetNumberOfBars();
            if (count == 0)
            {
                oldBar = null;
                return;
            }
            oldBar = new List<IList<Curve>>();
            for (int i = 0; i < count; i++)
            {
                oldBar.Add(updateData.GetBarGeometry(i));
            }
        }

        /// <summary>
        /// Returns 1 for parallel, -1 for antiparallel, and 0 otherwise or when either vector is
        /// near zero length.
        /// </summary>
        public static int vecsAreParallel(XYZ a, XYZ b)
        {
            double minLength = DoubleUtils.GetTolerance() * DoubleUtils.GetTolerance();
            double aa = a.DotProduct(a);
            double bb = b.DotProduct(b);
            if (aa < minLength || bb < minLength)
            {
                return 0;
            }
            double ab = a.DotProduct(b);
            if ((ab / aa) * (ab / bb) < 1.0 - DoubleUtils.GetRevitAngleEps() * DoubleUtils.GetRevitAngleEps())
            {
                return 0;
            }
            return (ab > 0.0) ? 1 : -1;
        }

        /// <summary>
        /// Reverses the bar when it runs against the reference: against its end points for an open
        /// reference, against its tangent at the nearest point for a closed one. True when the bar
        /// was reversed.
        /// </summary>
        public static bool AlignBars(List<IntersectionInfo> reference, ref List<IntersectionInfo> bar)
        {
            bool reverse;
            if (isClosedLoop(reference))
            {
                XYZ tangent = null;
                XYZ middle = DalbezaCurveUtils.Evaluate(bar.GetCurves(), 0.5, ref tangent);
                IntersectionResult nearest = null;
                Curve nearestCurve = null;
                foreach (IntersectionInfo info in reference)
                {
                    IntersectionResult result = info.CurveTrf.Project(middle);
                    if (nearest == null || result.Distance < nearest.Distance)
                    {
                        nearest = result;
                        nearestCurve = info.CurveTrf;
                    }
                }
                reverse = nearestCurve.ComputeDerivatives(nearest.Parameter, false).BasisX.DotProduct(tangent) < 0;
            }
            else
            {
                XYZ refStart = reference[0].CurveTrf.GetEndPoint(0);
                XYZ refEnd = reference[reference.Count - 1].CurveTrf.GetEndPoint(1);
                XYZ start = bar[0].CurveTrf.GetEndPoint(0);
                XYZ end = bar[bar.Count - 1].CurveTrf.GetEndPoint(1);
                reverse = start.DistanceTo(refEnd) + end.DistanceTo(refStart) < start.DistanceTo(refStart) + end.DistanceTo(refEnd);
            }
            if (reverse)
            {
                bar = bar.GetReversedCurves();
            }
            return reverse;
        }

        public static bool isClosedLoop(List<IntersectionInfo> loop)
        {
            return loop[0].CurveTrf.GetEndPoint(0).IsAlmostEqualTo(loop[loop.Count - 1].CurveTrf.GetEndPoint(1));
        }

        public static List<IntersectionInfo> GetAproximatedCurves(RebarCurvesData data, List<IntersectionInfo> curves)
        {
            throw new NotImplementedException();
        }

        public static bool MultiplePathIntersections(Plane cuttingPlane, List<Curve> path, List<List<IntersectionInfo>> loops, int mainIndex, out List<int> loopsIntersectingPath, out int closestIntersectingIndex)
        {
            throw new NotImplementedException();
        }

        public static bool StitchMultipleLoops(RebarCurvesData data, ref BarData barData, List<List<IntersectionInfo>> loops, int mainIndex)
        {
            throw new NotImplementedException();
        }

        public static bool StitchSingleLoop(RebarCurvesData data, ref BarData barData, List<IntersectionInfo> loop)
        {
            throw new NotImplementedException();
        }

        public static bool FindSelfIntersection(List<IntersectionInfo> bar, int iEnd, Curve ray, bool excludeNeighbours, out XYZ ptSelfInt, out int iCurveSeg)
        {
            throw new NotImplementedException();
        }

        public static bool DoExtend(List<IntersectionInfo> bar, Curve curve, XYZ point, int iEnd, double barDiam, ref int iCurveSeg)
        {
            throw new NotImplementedException();
        }

        public static void RemoveToIdx(List<IntersectionInfo> bar, int idx, int iEnd)
        {
            throw new NotImplementedException();
        }

        public static bool DoTrim(List<IntersectionInfo> bar, Curve curve, XYZ point, int iEnd, double barDiam)
        {
            throw new NotImplementedException();
        }

        public static bool IsStirrupConvex(List<IntersectionInfo> bar)
        {
            throw new NotImplementedException();
        }
    }
}
