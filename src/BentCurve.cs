using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    /// <summary>
    /// A bar curve with the bending radius used at its bends.
    /// </summary>
    public class BentCurve
    {
        public BentCurve(Curve curve, double bendingRadius)
        {
            Curve = curve;
            BendingRadius = bendingRadius;
        }

        public Curve Curve { get; }

        public double BendingRadius { get; }
    }
}
