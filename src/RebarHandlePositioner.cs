using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    internal class RebarHandlePositioner
    {
        public void AddRebar(IList<Curve> bar)
        {
            throw new NotImplementedException();
        }

        public XYZ ReinforcedHandle { get; private set; }

        public XYZ AlignedHandleStart { get; private set; }

        public XYZ AlignedHandleEnd { get; private set; }

        public XYZ StartHandle { get; private set; }

        public XYZ EndHandle { get; private set; }
    }
}
