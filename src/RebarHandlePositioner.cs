using System.Collections.Generic;
using Autodesk.Revit.DB;
using RebarMorphedLibrary;

namespace RebarMorphedServer
{
    /// <summary>
    /// Places the longitudinal server's handles on the bars added in bar-index order: the host
    /// handle on the middle bar, the start and end face handles on the first and last bars, and
    /// the start and end of bar handles on the ends of the first bar.
    /// </summary>
    internal class RebarHandlePositioner
    {
        private readonly List<IList<Curve>> bars = new List<IList<Curve>>();

        public void AddRebar(IList<Curve> bar)
        {
            bars.Add(bar);
        }

        /// <summary>
        /// The middle of the bounding box of the middle bar.
        /// </summary>
        public XYZ ReinforcedHandle
        {
            get
            {
                BoundingBox box = new BoundingBox();
                foreach (Curve curve in bars[bars.Count / 2])
                {
                    box.AddPoint(curve.Evaluate(0.0, true));
                    box.AddPoint(curve.Evaluate(0.5, true));
                    box.AddPoint(curve.Evaluate(1.0, true));
                }
                return box.Min + (box.Max - box.Min) / 2.0;
            }
        }

        public XYZ AlignedHandleStart
        {
            get { return DalbezaCurveUtils.Evaluate(bars[0], 0.5); }
        }

        public XYZ AlignedHandleEnd
        {
            get { return DalbezaCurveUtils.Evaluate(bars[bars.Count - 1], 0.5); }
        }

        public XYZ StartHandle
        {
            get { return bars[0][0].GetEndPoint(0); }
        }

        public XYZ EndHandle
        {
            get { return bars[0][bars[0].Count - 1].GetEndPoint(1); }
        }
    }
}
