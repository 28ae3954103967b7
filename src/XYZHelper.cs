using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    public struct XYZHelper
    {
        public XYZ PointTrf;
        // true - head ; false - foot
        public bool Side;
    }
}
