using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    internal static class CurveUtils
    {
        /// <summary>
        /// Same geometry whatever the direction: the ends match in either order and the mid points
        /// match.
        /// </summary>
        public static bool IsTheSameAs(Curve first, Curve second)
        {
            XYZ a0 = first.GetEndPoint(0), a1 = first.GetEndPoint(1);
            XYZ b0 = second.GetEndPoint(0), b1 = second.GetEndPoint(1);
            bool sameEnds = (a0.IsAlmostEqualTo(b0) && a1.IsAlmostEqualTo(b1)) || (a0.IsAlmostEqualTo(b1) && a1.IsAlmostEqualTo(b0));
            return sameEnds && first.Evaluate(0.5, true).IsAlmostEqualTo(second.Evaluate(0.5, true));
        }

        /// <summary>
        /// Walks from the bar end (0 start, 1 end) into the bar and returns, normalised, the first
        /// hook direction a face gives at the host offset, not parallel to the bar; null when none.
        /// </summary>
        /// <summary>
        /// One line for two lines, the second running on from the first in the same direction, or
        /// null.
        /// </summary>
        public static Line JoinLines(Curve first, Curve second)
        {
            Line previous = first as Line;
            Line next = second as Line;
            if (previous == null || next == null || BarGeomUtil.vecsAreParallel(previous.Direction, next.Direction) != 1)
            {
                return null;
            }
            return Line.CreateBound(previous.GetEndPoint(0), next.GetEndPoint(1));
        }

        public static XYZ findHookAlongBar(IList<Curve> bar, IList<DalbezaFace> faces, int end, double hostOffset)
        {
            const int samples = 20;
            for (int k = 0; k < bar.Count; k++)
            {
                Curve curve = bar[(end == 0) ? k : bar.Count - 1 - k];
                for (int j = 0; j <= samples; j++)
                {
                    double u = (end == 0) ? (double)j / samples : 1.0 - (double)j / samples;
                    XYZ tangent = curve.ComputeDerivatives(u, true).BasisX.Normalize();
                    foreach (DalbezaFace face in faces)
                    {
                        XYZ hook = LongitudinalHookGenerator.computeHookDirection(curve.Evaluate(u, true), face, tangent, out double distance);
                        if (hook != null && !hook.IsZeroLength() && DoubleUtils.AreEqual(distance, Math.Abs(hostOffset), face.CoverDistance) && BarGeomUtil.vecsAreParallel(hook, tangent) == 0)
                        {
                            return hook.Normalize();
                        }
                    }
                }
            }
            return null;
        }
    }
}
