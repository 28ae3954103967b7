using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    /// <summary>
    /// Describes the relationship between two 3D mathematical objects.
    /// </summary>
    public enum IntersectionResult3D
    {
        /// <summary>
        /// First is entirely on one side of the second. (ex. the lines on the opposite parallel sides of a plane do not intersect)
        /// </summary>
        Disjoint,

        /// <summary>
        /// First and second lie in the same plane. (ex. two planes that are the same)
        /// </summary>
        Coincide,

        /// <summary>
        /// First and second meet at one or more locations. (ex. two lines that intersect at a point)
        /// </summary>
        Intersect
    }
}
