/*
 * Geometry helpers for mesh triangles: CanIntersectTriangle is a quick rejection test that
 * compares two triangles' axis-aligned bounding boxes, using GetMinCoordinate and GetMaxCoordinate
 * to take each triangle's extent along X, Y and Z from its three vertices. GetDalbezaLine wraps a
 * Revit Line as a bounded DalbezaCurve.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using RebarMorphedServer;

namespace RebarMorphedServer
{
    public static class MeshTriangleUtils
    {
        /// <summary>
        /// 将Revit的Line转换为Alten的Line
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static DalbezaCurve GetDalbezaLine(this Line line)
        {
            return DalbezaCurve.CreateBound(line);
        }
        public static bool CanIntersectTriangle(this MeshTriangle triangle, MeshTriangle triangle1)
        {
            // Returns false as soon as the extents are disjoint on one axis; ranges that only
            // touch count as overlapping, e.g. X ranges [0,1] and [1,2]: 0 > 2 and 1 < 1 are both
            // false, so this axis passes.
            if (triangle.GetMinCoordinate(Axis.X) > triangle1.GetMaxCoordinate(Axis.X) || triangle.GetMaxCoordinate(Axis.X) < triangle1.GetMinCoordinate(Axis.X))
            {
                return false;
            }
            if (triangle.GetMinCoordinate(Axis.Y) > triangle1.GetMaxCoordinate(Axis.Y) || triangle.GetMaxCoordinate(Axis.Y) < triangle1.GetMinCoordinate(Axis.Y))
            {
                return false;
            }
            if (triangle.GetMinCoordinate(Axis.Z) > triangle1.GetMaxCoordinate(Axis.Z) || triangle.GetMaxCoordinate(Axis.Z) < triangle1.GetMinCoordinate(Axis.Z))
            {
                return false;
            }
            // True only means the bounding boxes overlap; the triangles themselves may still not
            // meet.
            return true;
        }

        public static double GetMinCoordinate(this MeshTriangle triangle, Axis axis)
        {
            switch (axis)
            {
                case Axis.X:
                    return Math.Min(Math.Min(triangle.get_Vertex(0).X, triangle.get_Vertex(1).X), triangle.get_Vertex(2).X);
                case Axis.Y:
                    return Math.Min(Math.Min(triangle.get_Vertex(0).Y, triangle.get_Vertex(1).Y), triangle.get_Vertex(2).Y);
                case Axis.Z:
                    return Math.Min(Math.Min(triangle.get_Vertex(0).Z, triangle.get_Vertex(1).Z), triangle.get_Vertex(2).Z);
            }
            // Reached for any Axis value other than X, Y or Z, which returns 0 instead of a vertex
            // coordinate.
            return 0;
        }

        public static double GetMaxCoordinate(this MeshTriangle triangle, Axis axis)
        {
            switch (axis)
            {
                case Axis.X:
                    return Math.Max(Math.Max(triangle.get_Vertex(0).X, triangle.get_Vertex(1).X), triangle.get_Vertex(2).X);
                case Axis.Y:
                    return Math.Max(Math.Max(triangle.get_Vertex(0).Y, triangle.get_Vertex(1).Y), triangle.get_Vertex(2).Y);
                case Axis.Z:
                    return Math.Max(Math.Max(triangle.get_Vertex(0).Z, triangle.get_Vertex(1).Z), triangle.get_Vertex(2).Z);
            }
            // Same fallback as the minimum: any other Axis value returns 0.
            return 0;
        }

    }

}
