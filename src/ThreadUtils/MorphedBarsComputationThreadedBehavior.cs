#region Namespaces
using System.Collections.Generic;
using Autodesk.Revit.DB;

#endregion

namespace RebarMorphedServer.ThreadUtils
{
  public abstract class MorphedBarsComputationThreadedBehavior : ThreadedBehavior
  {
    public abstract void Execute(ref ThreadedComputationData data);

    /// <summary>
    /// Takes the index-th control point from every helper curve in helper order, so three helpers
    /// give a three-point curve; each helper needs more than index points.
    /// </summary>
    protected List<Curve> ComputeBarAtIndex(MorphedBarThreadedComputationData mbtcData,int index)
    {
      DalbezaCurve currentBarCP = new DalbezaCurve();
      foreach (var curve in mbtcData.HelperCurves)
      {
        currentBarCP.ControlPoints.Add(curve.ControlPoints[index]);
      }
      return DalbezaCurveUtils.GetSmartCurves(currentBarCP, mbtcData.BendingRadius);
      
    }

  }
}
