/*
 * Computation data for isoline threads: holds a RebarSetsUtils instance, the inputs read from it
 * and an initially empty isoline list.
 */
using System.Collections.Generic;

namespace RebarMorphedServer.ThreadUtils
{
  class IsolineThreadedComputationData : ThreadedComputationData
  {
    RebarSetsUtils _utilitiesInstance;
    
    public IsolineThreadedComputationData(RebarSetsUtils rebarSetsUtils)
    {
      Isolines = new List<DalbezaCurve>();
      UtilitiesInstance = rebarSetsUtils;
    }
    public List<IntersectionInfo> StartRebarCurves { get; private set; }

    public List<IntersectionInfo> EndRebarCurves { get; private set; }

    public List<DalbezaCurve> Isolines { get; set; }
    
    public string ErrorMessage { get; set; }

    public double Offset { get; private set; }
    public List<DalbezaFace> ReinforcedFaces { get; private set; }
    public RebarSetsUtils UtilitiesInstance {
      get
      {
        return this._utilitiesInstance;
      }
      // Reads curves, offset and faces from the instance once, at assignment; reassigning those
      // properties on the instance later does not update them here.
      private set
      {
        this._utilitiesInstance = value;
        this.StartRebarCurves = value.StartRebarCurves;
        this.EndRebarCurves = value.EndRebarCurves;
        this.Offset = value.ReinforcementOffset;
        this.ReinforcedFaces = value.ReinforcedFaces;
      }
    }
  }
}
