using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RebarMorphedServer.ThreadUtils;

namespace RebarMorphedServer
{
    /// <summary>
    /// Builds a set of bars between a start bar and an end bar over the host faces.
    /// </summary>
    public class RebarSetsUtils
    {
        private readonly int barsNumber;
        private readonly RebarCurvesData data;
        private readonly RebarLayoutRule layoutRule;

        public RebarSetsUtils(int barsNumber, RebarCurvesData data, List<IntersectionInfo> startCurves, List<IntersectionInfo> endCurves, RebarLayoutRule layoutRule, List<DalbezaFace> reinforcedFaces, double reinforcementOffset)
        {
            this.barsNumber = barsNumber;
            this.data = data;
            this.layoutRule = layoutRule;
            StartRebarCurves = startCurves;
            EndRebarCurves = endCurves;
            ReinforcedFaces = reinforcedFaces;
            ReinforcementOffset = reinforcementOffset;
        }

        public List<IntersectionInfo> StartRebarCurves { get; private set; }

        public List<IntersectionInfo> EndRebarCurves { get; private set; }

        public List<DalbezaFace> ReinforcedFaces { get; }

        public double ReinforcementOffset { get; }

        /// <summary>
        /// Reverses the end bar when it runs against the start bar, so that their starts pair up.
        /// </summary>
        public void AllignStartEndRebars()
        {
            XYZ startStart = StartRebarCurves[0].CurveTrf.GetEndPoint(0);
            XYZ startEnd = StartRebarCurves[StartRebarCurves.Count - 1].CurveTrf.GetEndPoint(1);
            XYZ endStart = EndRebarCurves[0].CurveTrf.GetEndPoint(0);
            XYZ endEnd = EndRebarCurves[EndRebarCurves.Count - 1].CurveTrf.GetEndPoint(1);
            if (startStart.DistanceTo(endEnd) + startEnd.DistanceTo(endStart) < startStart.DistanceTo(endStart) + startEnd.DistanceTo(endEnd))
            {
                EndRebarCurves = EndRebarCurves.GetReversedCurves();
            }
        }

        public bool GenerateInterpolatingLines(ThreadedBehavior behavior)
        {
            throw new NotImplementedException();
        }

        public bool CreateBarGeometrySet(ThreadedBehavior behavior)
        {
            throw new NotImplementedException();
        }

        public Curve GetCorespondingEdgeForIntersectionCurve(DalbezaFace face, Curve curve)
        {
            throw new NotImplementedException();
        }

        public XYZ GetDirectionTowardsTheFace(Curve edgeTrf, XYZ pointTrf, DalbezaFace face)
        {
            throw new NotImplementedException();
        }

        public DalbezaCurve CreateIsoline(PointOnBar startPointOnBar, PointOnBar endPointOnBar, List<DalbezaFace> facesOrig, double offset, XYZ faceDirection, Curve originatingBarSegmentTrf)
        {
            throw new NotImplementedException();
        }

        public void GenerateIsolineEnds(List<IntersectionInfo> startCurves, List<IntersectionInfo> endCurves, out List<PointOnBar> startRebarGeometryControlPoints, out List<PointOnBar> endRebarGeometryControlPoints, int isolineNb)
        {
            throw new NotImplementedException();
        }
    }
}
