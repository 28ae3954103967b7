using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    /// <summary>
    /// One bar, an ordered chain of curves from start to end, being trimmed or extended.
    /// </summary>
    internal class TrimExtendBarInfo
    {
        public IList<Curve> Bar { get; set; }

        public TrimExtendBarStatus Status { get; set; }

        public double barDiameter { get; set; }
    }
}
