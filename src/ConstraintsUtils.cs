using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RebarMorphedLibrary;
using RebarMorphedServer.Properties;

namespace RebarMorphedServer
{
    internal static class ConstraintsUtils
    {
        /// <summary>
        /// True when the host reports that only the workshop instructions of the rebar changed.
        /// </summary>
        public static bool areOnlyWorkshopInstructionsChanged(RebarUpdateCurvesData data)
        {
            return data.OnlyWorkshopInstructionsChanged;
        }

        /// <summary>
        /// The signed distance from the target face to the bar, along the face's outward normal:
        /// negative is inside the host. False when it cannot be read.
        /// </summary>
        public static bool getOffsetFromConstraintAtTarget(RebarUpdateCurvesData data, RebarConstraint constraint, int targetIndex, out double offset)
        {
            offset = 0.0;
            try
            {
                offset = constraint.GetDistanceToTargetHostFace(targetIndex);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The bar's centre line, where the first faces moved by their offset meet the second faces
        /// moved by theirs: one ordered chain, FirstFace the first face, OriginalIntersectionTrf
        /// where the faces themselves meet. Null, with the error message set, when there is no
        /// such chain.
        /// </summary>
        public static List<IntersectionInfo> GetOffsettedIntersectionBetweenFaces(RebarCurvesData data, ComposedFace first, ComposedFace second)
        {
            RebarUpdateCurvesData updateData = data.GetRebarUpdateCurvesData();
            Document document = updateData.GetDocument();
            List<IntersectionInfo> raw = new List<IntersectionInfo>();
            List<IntersectionInfo> moved = new List<IntersectionInfo>();
            XYZ normal = null;
            foreach (DalbezaFace firstFace in first.Faces)
            {
                foreach (DalbezaFace secondFace in second.Faces)
                {
                    List<IntersectionInfo> pieces = LongEnough(firstFace.IntersectWith(secondFace, document));
                    if (pieces.Count == 0)
                    {
                        continue;
                    }
                    // The second face moved by its offset, as the plane touching it where the
                    // faces meet.
                    XYZ middle = pieces[0].CurveTrf.Evaluate(0.5, true);
                    XYZ secondNormal;
                    secondFace.ProjectPointOnSurface(middle, out secondNormal);
                    normal = normal ?? secondNormal;
                    DalbezaFace cut = firstFace.getCuttingFace(Plane.CreateByNormalAndOrigin(secondNormal, middle + secondNormal * second.Offset));
                    raw.AddRange(pieces);
                    if (cut != null)
                    {
                        moved.AddRange(LongEnough(firstFace.IntersectWith(cut, document))
                            .Select(info => ClipToSpan(info.CurveTrf, pieces))
                            .Where(curve => curve != null)
                            .Select(curve => new IntersectionInfo(firstFace, secondFace, curve)));
                    }
                }
            }
            List<List<IntersectionInfo>> chains = CurveCalculations.SplitIntoContinousCurveLoops(moved);
            if (chains == null || chains.Count != 1)
            {
                updateData.ErrorMessage = Resources.string_doesnt_intersect;
                return null;
            }
            List<IntersectionInfo> chain = JoinStraightPieces(chains[0]);
            // Within the moved second face, each piece moves off its first face by the first
            // offset.
            CurveLoop loop = new CurveLoop();
            List<double> distances = new List<double>();
            foreach (IntersectionInfo info in chain)
            {
                XYZ firstNormal;
                info.FirstFace.ProjectPointOnSurface(info.CurveTrf.Evaluate(0.5, true), out firstNormal);
                double sine = info.CurveTrf.ComputeDerivatives(0.5, true).BasisX.Normalize().CrossProduct(normal).DotProduct(firstNormal);
                if (Math.Abs(sine) < DoubleUtils.GetRevitAngleEps())
                {
                    updateData.ErrorMessage = Resources.string_partially_tangent_faces;
                    return null;
                }
                loop.Append(info.CurveTrf);
                distances.Add(first.Offset / sine);
            }
            List<Curve> offsetCurves = CurveLoop.CreateViaOffset(loop, distances, normal).ToList();
            if (loop.IsOpen())
            {
                // The ends move along the bar to where the first faces end, not square to the end
                // pieces, so that the chords of a curved face stop at its edges.
                offsetCurves[0] = MoveEndAcross(offsetCurves[0], 0, chain[0], normal);
                offsetCurves[chain.Count - 1] = MoveEndAcross(offsetCurves[chain.Count - 1], 1, chain[chain.Count - 1], normal);
            }
            List<IntersectionInfo> result = new List<IntersectionInfo>();
            for (int i = 0; i < chain.Count; i++)
            {
                if (offsetCurves[i].Length < DoubleUtils.ShortCurveLenghtTollerance)
                {
                    continue;
                }
                IntersectionInfo info = new IntersectionInfo(chain[i].FirstFace, chain[i].SecondFace, offsetCurves[i]);
                info.OriginalIntersectionTrf = GetOriginalCurve(raw, info);
                result.Add(info);
            }
            if (result.Count == 0)
            {
                updateData.ErrorMessage = Resources.string_doesnt_intersect;
                return null;
            }
            return OrientChain(result);
        }

        /// <summary>
        /// Starts an open chain at its smaller end, and a closed one at its smallest joint running
        /// towards its smaller side, so that a regeneration keeps the direction and the start and
        /// end bars pair up.
        /// </summary>
        private static List<IntersectionInfo> OrientChain(List<IntersectionInfo> chain)
        {
            if (!chain[chain.Count - 1].CurveTrf.GetEndPoint(1).IsAlmostEqualTo(chain[0].CurveTrf.GetEndPoint(0)))
            {
                return GeomUtils.isSmallerThen(chain[chain.Count - 1].CurveTrf.GetEndPoint(1), chain[0].CurveTrf.GetEndPoint(0)) ? chain.GetReversedCurves() : chain;
            }
            int first = 0;
            for (int i = 1; i < chain.Count; i++)
            {
                if (GeomUtils.isSmallerThen(chain[i].CurveTrf.GetEndPoint(0), chain[first].CurveTrf.GetEndPoint(0)))
                {
                    first = i;
                }
            }
            chain = chain.Skip(first).Concat(chain.Take(first)).ToList();
            return GeomUtils.isSmallerThen(chain[chain.Count - 1].CurveTrf.Evaluate(0.5, true), chain[0].CurveTrf.Evaluate(0.5, true)) ? chain.GetReversedCurves() : chain;
        }

        /// <summary>
        /// The line with its end moved along it onto the plane through the piece's end that holds
        /// both faces' normals there; other curves as they are.
        /// </summary>
        private static Curve MoveEndAcross(Curve curve, int end, IntersectionInfo piece, XYZ secondNormal)
        {
            Line line = curve as Line;
            XYZ point = piece.CurveTrf.GetEndPoint(end);
            XYZ firstNormal;
            piece.FirstFace.ProjectPointOnSurface(point, out firstNormal);
            XYZ across = firstNormal.CrossProduct(secondNormal);
            if (line == null || Math.Abs(line.Direction.DotProduct(across)) < DoubleUtils.GetRevitAngleEps())
            {
                return curve;
            }
            XYZ moved = line.GetEndPoint(end) + line.Direction * ((point - line.GetEndPoint(end)).DotProduct(across) / line.Direction.DotProduct(across));
            return (end == 0) ? Line.CreateBound(moved, line.GetEndPoint(1)) : Line.CreateBound(line.GetEndPoint(0), moved);
        }

        private static List<IntersectionInfo> LongEnough(List<IntersectionInfo> pieces)
        {
            return (pieces == null) ? new List<IntersectionInfo>() : pieces.Where(info => info.CurveTrf != null && info.CurveTrf.Length >= DoubleUtils.ShortCurveLenghtTollerance).ToList();
        }

        /// <summary>
        /// The part of the curve alongside the raw pieces, so that a second face smaller than the
        /// first bounds the bar; null when too short.
        /// </summary>
        private static Curve ClipToSpan(Curve curve, List<IntersectionInfo> pieces)
        {
            List<double> parameters = pieces.SelectMany(info => new[] { info.CurveTrf.GetEndPoint(0), info.CurveTrf.GetEndPoint(1) })
                .Select(point => curve.Project(point).Parameter)
                .ToList();
            double start = parameters.Min(), end = parameters.Max();
            if ((end - start) * curve.Length / (curve.GetEndParameter(1) - curve.GetEndParameter(0)) < DoubleUtils.ShortCurveLenghtTollerance)
            {
                return null;
            }
            return curve.MakeBound(start, end);
        }

        /// <summary>
        /// Joins neighbouring lines of one face pair that run on in the same direction, across the
        /// closing joint too when the chain is closed.
        /// </summary>
        private static List<IntersectionInfo> JoinStraightPieces(List<IntersectionInfo> chain)
        {
            List<IntersectionInfo> joined = new List<IntersectionInfo> { chain[0] };
            for (int i = 1; i < chain.Count; i++)
            {
                IntersectionInfo both = JoinLines(joined[joined.Count - 1], chain[i]);
                if (both != null)
                {
                    joined[joined.Count - 1] = both;
                    continue;
                }
                joined.Add(chain[i]);
            }
            IntersectionInfo closing = (joined.Count > 1 && joined[joined.Count - 1].CurveTrf.GetEndPoint(1).IsAlmostEqualTo(joined[0].CurveTrf.GetEndPoint(0))) ? JoinLines(joined[joined.Count - 1], joined[0]) : null;
            if (closing != null)
            {
                joined[0] = closing;
                joined.RemoveAt(joined.Count - 1);
            }
            return joined;
        }

        /// <summary>
        /// One line for two lines of one face pair, the second running on from the first in the
        /// same direction, or null.
        /// </summary>
        private static IntersectionInfo JoinLines(IntersectionInfo first, IntersectionInfo second)
        {
            if (first.FirstFace != second.FirstFace || first.SecondFace != second.SecondFace)
            {
                return null;
            }
            Line both = CurveUtils.JoinLines(first.CurveTrf, second.CurveTrf);
            return (both == null) ? null : new IntersectionInfo(first.FirstFace, first.SecondFace, both);
        }

        /// <summary>
        /// The raw intersection of the piece's faces nearest to the piece, running the same way.
        /// </summary>
        private static Curve GetOriginalCurve(List<IntersectionInfo> raw, IntersectionInfo info)
        {
            XYZ middle = info.CurveTrf.Evaluate(0.5, true);
            Curve original = raw.Where(r => r.FirstFace == info.FirstFace && r.SecondFace == info.SecondFace)
                .OrderBy(r => r.CurveTrf.Evaluate(0.5, true).DistanceTo(middle))
                .First().CurveTrf;
            XYZ start = info.CurveTrf.GetEndPoint(0);
            return (original.GetEndPoint(1).DistanceTo(start) < original.GetEndPoint(0).DistanceTo(start)) ? original.CreateReversed() : original;
        }
    }
}
