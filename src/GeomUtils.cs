using Autodesk.Revit.DB;
using RebarMorphedServer;

namespace RebarMorphedLibrary
{
    internal static class GeomUtils
    {
        /// <summary>
        /// Compares by X, then Y, then Z, each within the tolerance; equal points are not smaller.
        /// </summary>
        public static bool isSmallerThen(XYZ first, XYZ second)
        {
            double tolerance = DoubleUtils.GetTolerance();
            if (!DoubleUtils.AreEqual(first.X, second.X, tolerance))
            {
                return first.X < second.X;
            }
            if (!DoubleUtils.AreEqual(first.Y, second.Y, tolerance))
            {
                return first.Y < second.Y;
            }
            if (!DoubleUtils.AreEqual(first.Z, second.Z, tolerance))
            {
                return first.Z < second.Z;
            }
            return false;
        }
    }
}
