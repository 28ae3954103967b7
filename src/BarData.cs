/*
 * Holds one bar's plane frame (origin, normal and two axes), its intersection segments, its
 * ordered curve loop and its hook normal.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    public struct BarData
    {
        public XYZ planeOrigin;
        public XYZ planeNormal;
        public XYZ planeXaxis;
        public XYZ planeYaxis;
        public List<IntersectionInfo> barSegments;
        public CurveLoop orderedLoop;
        public XYZ hookNormal;
    }
}
