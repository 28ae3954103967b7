/*
 * Grows an axis-aligned box one point at a time. The first point sets both corners, and later
 * points widen each coordinate on its own; both corners stay null until then.
 */
using System;
using Autodesk.Revit.DB;

namespace RebarMorphedLibrary
{
    internal class BoundingBox
    {
        public XYZ Min { get; private set; }

        public XYZ Max { get; private set; }

        public void AddPoint(XYZ point)
        {
            Min = (Min == null) ? point : new XYZ(Math.Min(Min.X, point.X), Math.Min(Min.Y, point.Y), Math.Min(Min.Z, point.Z));
            Max = (Max == null) ? point : new XYZ(Math.Max(Max.X, point.X), Math.Max(Max.Y, point.Y), Math.Max(Max.Z, point.Z));
        }
    }
}
