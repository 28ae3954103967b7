/*
 * Orders curve pieces into connected chains. SplitIntoContinousCurveLoops takes face-intersection
 * pieces and grows each chain from a seed piece at its tail or head, reversing pieces in place
 * where they run the wrong way. It ends a chain once the chain closes or nothing more attaches.
 * ConnectCurves does the same for point segments, merging their shared end points, and returns the
 * curves built from each point chain. Both return null for null or empty input.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    internal static class CurveCalculations
    {
        /// <summary>
        /// Orders the pieces into connected chains, each curve ending where the next starts;
        /// pieces are reversed where needed. Null for null or empty input.
        /// </summary>
        public static List<List<IntersectionInfo>> SplitIntoContinousCurveLoops(List<IntersectionInfo> intersections)
        {
            if (intersections == null || intersections.Count == 0)
            {
                return null;
            }
            // Null entries and pieces without a curve are dropped, so every end-point lookup below
            // has a curve to read.
            List<IntersectionInfo> pieces = intersections.Where(info => info != null && info.CurveTrf != null).ToList();
            IntersectionInfoUtils.removeDuplicateCurves(ref pieces);
            List<List<IntersectionInfo>> loops = new List<List<IntersectionInfo>>();
            while (pieces.Count > 0)
            {
                // Each outer pass seeds a new chain with the first remaining piece; a piece that
                // touches nothing stays a chain of one.
                List<IntersectionInfo> chain = new List<IntersectionInfo> { pieces[0] };
                pieces.RemoveAt(0);
                bool found = true;
                while (found && pieces.Count > 0)
                {
                    found = false;
                    XYZ head = chain[0].CurveTrf.GetEndPoint(0);
                    XYZ tail = chain[chain.Count - 1].CurveTrf.GetEndPoint(1);
                    // A closed chain takes no more pieces, even if a remaining piece touches its
                    // ends; such pieces start chains of their own.
                    if (head.IsAlmostEqualTo(tail))
                    {
                        break;
                    }
                    for (int i = 0; i < pieces.Count && !found; i++)
                    {
                        XYZ start = pieces[i].CurveTrf.GetEndPoint(0);
                        XYZ end = pieces[i].CurveTrf.GetEndPoint(1);
                        // The tail is tried before the head, so a piece touching both is appended.
                        // A piece is reversed where needed so that each curve ends where the next
                        // starts.
                        if (tail.IsAlmostEqualTo(start) || tail.IsAlmostEqualTo(end))
                        {
                            chain.Add(tail.IsAlmostEqualTo(start) ? pieces[i] : Reverse(pieces[i]));
                            found = true;
                        }
                        else if (head.IsAlmostEqualTo(end) || head.IsAlmostEqualTo(start))
                        {
                            chain.Insert(0, head.IsAlmostEqualTo(end) ? pieces[i] : Reverse(pieces[i]));
                            found = true;
                        }
                        if (found)
                        {
                            // Found is now true, so the for loop stops right after this removal
                            // and never reads the shifted indices.
                            pieces.RemoveAt(i);
                        }
                    }
                }
                loops.Add(chain);
            }
            return loops;
        }

        /// <summary>
        /// Changes the given info itself rather than a new one, so the caller's object is reversed
        /// too; the raw intersection curve is flipped with it so both run the same way.
        /// </summary>
        private static IntersectionInfo Reverse(IntersectionInfo info)
        {
            info.CurveTrf = info.CurveTrf.CreateReversed();
            if (info.OriginalIntersectionTrf != null)
            {
                info.OriginalIntersectionTrf = info.OriginalIntersectionTrf.CreateReversed();
            }
            return info;
        }

        /// <summary>
        /// Joins the small segments of a mesh intersection, end to nearest end, into chains and
        /// turns each chain into lines. Null when there are no segments.
        /// </summary>
        public static List<Curve> ConnectCurves(List<DalbezaCurve> curves)
        {
            if (curves == null || curves.Count == 0)
            {
                return null;
            }
            // Segments with fewer than two points have no two ends to join, so they are left out.
            List<DalbezaCurve> segments = curves.Where(c => c != null && c.ControlPoints.Count >= 2).ToList();
            List<Curve> result = new List<Curve>();
            while (segments.Count > 0)
            {
                List<XYZ> chain = new List<XYZ>(segments[0].ControlPoints);
                segments.RemoveAt(0);
                bool found = true;
                while (found)
                {
                    found = false;
                    for (int i = 0; i < segments.Count; i++)
                    {
                        ShortestDistance join = GetJoin(chain, segments[i]);
                        if (join == ShortestDistance.FailedToCalculate)
                        {
                            continue;
                        }
                        List<XYZ> points = new List<XYZ>(segments[i].ControlPoints);
                        // Example: for chain A,B,C, segment D,C meets as LastLast, is reversed to
                        // C,D and adds only D, skipping the shared C. Segment A,Z is FirstFirst,
                        // is reversed to Z,A, and Z goes before A.
                        if (join == ShortestDistance.FirstFirst || join == ShortestDistance.LastLast)
                        {
                            points.Reverse();
                        }
                        if (join == ShortestDistance.LastFirst || join == ShortestDistance.LastLast)
                        {
                            chain.AddRange(points.Skip(1));
                        }
                        else
                        {
                            chain.InsertRange(0, points.Take(points.Count - 1));
                        }
                        segments.RemoveAt(i);
                        found = true;
                        // The scan restarts after each join so the grown chain can meet segments
                        // it passed before, and no index is used after RemoveAt.
                        break;
                    }
                }
                List<Curve> lines = DalbezaCurve.Create(chain).GetCurves();
                if (lines != null)
                {
                    result.AddRange(lines);
                }
            }
            return (result.Count == 0) ? null : result;
        }

        /// <summary>
        /// Which end of the chain (first letter) meets which end of the segment (second letter).
        /// </summary>
        private static ShortestDistance GetJoin(List<XYZ> chain, DalbezaCurve segment)
        {
            // The checks run in this order, so when a segment touches both ends of the chain, the
            // chain's last point wins.
            XYZ first = chain[0], last = chain[chain.Count - 1];
            XYZ start = segment.GetEndPoint(0), end = segment.GetEndPoint(1);
            if (last.IsAlmostEqualTo(start))
            {
                return ShortestDistance.LastFirst;
            }
            if (last.IsAlmostEqualTo(end))
            {
                return ShortestDistance.LastLast;
            }
            if (first.IsAlmostEqualTo(end))
            {
                return ShortestDistance.FirstLast;
            }
            if (first.IsAlmostEqualTo(start))
            {
                return ShortestDistance.FirstFirst;
            }
            return ShortestDistance.FailedToCalculate;
        }
    }
}
