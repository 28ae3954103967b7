/*
 * Computation data for morphed bars: helper curves, bar count and bending radius in, one curve
 * list per bar out.
 */
#region Namespaces

using System.Collections.Generic;
using Autodesk.Revit.DB;

#endregion

namespace RebarMorphedServer.ThreadUtils
{
  public class MorphedBarThreadedComputationData : ThreadedComputationData
  {
    public MorphedBarThreadedComputationData()
    {
      BarGeometries = new List<List<Curve>>();
    }
    public List<List<Curve>> BarGeometries { get; set; }
    public int NumberOfbars { get; set; }

    public IEnumerable<DalbezaCurve>HelperCurves { get; set; }

    public double BendingRadius { get; set; }


  }
}
