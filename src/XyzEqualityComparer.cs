using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    /// <summary>
    /// Points are equal when they are almost equal. All points share one hash code, because
    /// equality within a tolerance cannot be hashed.
    /// </summary>
    internal class XyzEqualityComparer : IEqualityComparer<XYZ>
    {
        public bool Equals(XYZ x, XYZ y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }
            return x.IsAlmostEqualTo(y);
        }

        public int GetHashCode(XYZ obj)
        {
            return 0;
        }
    }
}
