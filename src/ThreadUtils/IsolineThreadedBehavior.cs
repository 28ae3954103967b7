/*
 * Abstract threaded behaviour for isoline work whose Execute receives the computation data by ref.
 * Its protected helpers forward each call unchanged to the RebarSetsUtils instance passed in, so
 * subclasses supply that instance on every call and nothing is stored here.
 */
#region Namespaces
using System.Collections.Generic;
using Autodesk.Revit.DB;
#endregion

namespace RebarMorphedServer.ThreadUtils
{
  public abstract class IsolineThreadedBehavior : ThreadedBehavior
  {
    public abstract void Execute(ref ThreadedComputationData data);

    protected Curve GetCorespondingEdgeForIntersectionCurve(RebarSetsUtils instance, DalbezaFace face, Curve curve)
    {
      return instance.GetCorespondingEdgeForIntersectionCurve(face, curve);
    }   

    protected XYZ GetDirectionTowardsTheFace(RebarSetsUtils instance, Curve edgeTrf, XYZ pointTrf, DalbezaFace face)
    {
      return instance.GetDirectionTowardsTheFace(edgeTrf, pointTrf, face);
    }
    protected DalbezaCurve CreateIsoline(RebarSetsUtils instance, PointOnBar startPointOnBar, PointOnBar endPointOnBar,
        List<DalbezaFace> facesOrig, double offset, XYZ faceDirection, Curve originatingBarSegmentTrf = null)
    {
      return instance.CreateIsoline(startPointOnBar, endPointOnBar, facesOrig, offset, faceDirection, originatingBarSegmentTrf);
    }
    /// <summary>
    /// Both out lists are filled by the instance for isoline number isolineNb.
    /// </summary>
    protected void GenerateIsolineEnds(RebarSetsUtils instance, List<IntersectionInfo> startCurves, List<IntersectionInfo> endCurves,
        out List<PointOnBar> startRebarGeometryControlPoints, out List<PointOnBar> endRebarGeometryControlPoints, int isolineNb)
    {
      instance.GenerateIsolineEnds(startCurves, endCurves, out startRebarGeometryControlPoints,
          out endRebarGeometryControlPoints, isolineNb);
    }
  }
}
