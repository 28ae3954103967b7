using System;
using System.Collections.Generic;

namespace RebarMorphedServer
{
    internal static class TrimExtendUtils
    {
        public static bool Execute(List<TrimExtendBarInfo> bars, ComposedFace startFaces, ComposedFace endFaces)
        {
            throw new NotImplementedException();
        }

        public static bool ExecuteTrimExtend(RebarCurveContainer container, RebarConstraintFinder finder)
        {
            throw new NotImplementedException();
        }
    }
}
