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

        public static XYZ findHookAlongBar(IList<Curve> bar, IList<DalbezaFace> faces, int end, double hostOffset)
        {
            throw new NotImplementedException();
        }
    }
}
