using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RebarMorphedServer
{
    /// <summary>
    /// Finds the faces a rebar's trim and extend work against.
    /// </summary>
    internal class RebarConstraintFinder
    {
        public RebarConstraintFinder(RebarTrimExtendData data, RebarCurveContainer container, List<int> barIndexes, bool wasSet)
        {
            throw new NotImplementedException();
        }

        public IList<DalbezaFace> HostFaces { get; }

        public static bool CurvesCanBeExtendedToACircle(IList<IList<Curve>> bars)
        {
            throw new NotImplementedException();
        }

        public static bool CurvesCanBeExtendedToACircle(RebarTrimExtendData data)
        {
            throw new NotImplementedException();
        }

        public static double CreateStartEndConstraintsForCircularStirrups(RebarTrimExtendData data, bool createConstraints)
        {
            throw new NotImplementedException();
        }

        public static void ExtendCurvesAlongCircle(RebarTrimExtendData data, double originalLength)
        {
            throw new NotImplementedException();
        }
    }
}
