/*
 * Computes face/face intersection curves, memoizing them per ordered pair of face references in a
 * static concurrent dictionary while the SolidIntersection debug mode is on;
 * InitSolidIntersectionCache empties it, and faces without a reference always compute afresh.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    /// <summary>
    /// Exact face/face intersections, kept for the current regeneration when the SolidIntersection
    /// setting is on.
    /// </summary>
    internal static class SolidIntersections
    {
        private static readonly ConcurrentDictionary<string, List<Curve>> cache = new ConcurrentDictionary<string, List<Curve>>();

        public static void InitSolidIntersectionCache()
        {
            cache.Clear();
        }

        public static List<Curve> GetIntersection(DalbezaFace first, DalbezaFace second)
        {
            if (!DebugModes.isSolidIntersectionEnabled() || first.Reference == null || second.Reference == null)
            {
                return first.Face.Intersect(second.Face).ToList();
            }
            string key = first.Reference.ElementId + "/" + first.Reference.FaceName + "|" + second.Reference.ElementId + "/" + second.Reference.FaceName;
            // A fresh list per call keeps callers from altering the cached one; (a, b) and (b, a)
            // cache separately.
            return cache.GetOrAdd(key, k => first.Face.Intersect(second.Face).ToList()).ToList();
        }
    }
}
