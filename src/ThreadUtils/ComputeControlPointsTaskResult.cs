/*
 * Holds the start and end control points computed for one index, with their originating edge.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace RebarMorphedServer.ThreadUtils
{
  public class ComputeControlPointsTaskResult
  {
    public int index;
    public List<PointOnBar> startControlPoints;
    public List<PointOnBar> endControlPoints;
    public Curve originatingEdge;

  }
}
