using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RebarMorphedServer
{
    /// <summary>
    /// The bars of a rebar being trimmed or extended, with their hook plane normals.
    /// </summary>
    internal class RebarCurveContainer
    {
        public RebarCurveContainer(RebarTrimExtendData data)
        {
            throw new NotImplementedException();
        }

        public RebarUpdateCurvesData CurvesData { get; }

        public List<TrimExtendBarInfo> BarCurves { get; }

        public IList<BarHooks> Hooks { get; set; }

        public bool FlipCurveDirectionForMirror(RebarConstraintFinder finder, IList<Curve> oldBar)
        {
            throw new NotImplementedException();
        }

        public void SetBarHooks(RebarUpdateCurvesData data)
        {
            throw new NotImplementedException();
        }
    }
}
