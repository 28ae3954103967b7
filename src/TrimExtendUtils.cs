using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    /// <summary>
    /// Trims or extends bar ends to groups of faces. An end lands at the group's offset from a
    /// face, measured along the face's outward normal, so a negative offset stops inside the host.
    /// </summary>
    internal static class TrimExtendUtils
    {
        private const int SamplesPerCurve = 64;
        private const double OnTargetTolerance = 1e-10;

        /// <summary>
        /// Moves each bar's start to the start faces and its end to the end faces: an end beyond its
        /// target is trimmed back along the bar, any other end is extended along its end curve (a
        /// line straight on, an arc along its circle, another curve by a tangent line), but only when
        /// its direction is within the ExtendAngleTol setting of the face normal. When several faces
        /// can be reached, the one nearest the end wins. An empty group leaves that end alone.
        /// Sets each bar's Status and returns true when every end that has faces was resolved.
        /// </summary>
        public static bool Execute(List<TrimExtendBarInfo> bars, ComposedFace startFaces, ComposedFace endFaces)
        {
            bool hasStart = startFaces != null && startFaces.Faces.Count > 0;
            bool hasEnd = endFaces != null && endFaces.Faces.Count > 0;
            bool allResolved = true;
            foreach (TrimExtendBarInfo info in bars)
            {
                bool start = hasStart && ResolveEnd(info, startFaces, 0);
                bool end = hasEnd && ResolveEnd(info, endFaces, 1);
                info.Status = start ? (end ? TrimExtendBarStatus.BothResolved : TrimExtendBarStatus.StartResolved) : (end ? TrimExtendBarStatus.EndResolved : TrimExtendBarStatus.NoneResolved);
                allResolved &= (start || !hasStart) && (end || !hasEnd);
            }
            return allResolved;
        }

        /// <summary>
        /// Trims or extends every bar of the container to the finder's start-of-bar and end-of-bar
        /// faces and writes the bars back to the host. True when a bar's geometry changed.
        /// </summary>
        public static bool ExecuteTrimExtend(RebarCurveContainer container, RebarConstraintFinder finder)
        {
            List<IList<Curve>> before = container.BarCurves.Select(info => info.Bar).ToList();
            if (!Execute(container.BarCurves, finder.StartFaces, finder.EndFaces))
            {
                throw new InvalidTrimExtendFaceException();
            }
            container.SetCurvesForBars();
            return container.BarCurves.Where((info, i) => !ReferenceEquals(info.Bar, before[i])).Any();
        }

        /// <summary>
        /// How far the point is from the nearest target of the group, 0 for an empty group.
        /// </summary>
        public static double DistanceToFaces(ComposedFace faces, XYZ point)
        {
            List<double> distances = faces.Faces.Where(face => face != null && face.Face != null)
                .Select(face => Math.Abs(SignedDistance(face, faces.Offset, point, out XYZ normal)))
                .Where(distance => !double.IsNaN(distance))
                .ToList();
            return (distances.Count == 0) ? 0.0 : distances.Min();
        }

        private static bool ResolveEnd(TrimExtendBarInfo info, ComposedFace faces, int end)
        {
            Curve curve = (end == 0) ? info.Bar.First() : info.Bar.Last();
            XYZ point = curve.GetEndPoint(end);
            XYZ outward = curve.ComputeDerivatives(end, true).BasisX.Normalize() * ((end == 0) ? -1.0 : 1.0);
            IList<Curve> best = null;
            double bestMoved = double.MaxValue;
            foreach (DalbezaFace face in faces.Faces.Where(face => face != null && face.Face != null))
            {
                double distance = SignedDistance(face, faces.Offset, point, out XYZ normal);
                if (normal == null)
                {
                    continue;
                }
                IList<Curve> result = null;
                double moved = 0.0;
                if (Math.Abs(distance) <= OnTargetTolerance)
                {
                    result = IsOverFace(face, point) ? info.Bar : null;
                }
                else if (distance > 0.0)
                {
                    result = Trim(info.Bar, face, faces.Offset, end, out moved);
                }
                else if (outward.AngleTo(normal) <= DebugModes.GetExtendAngleTolerance())
                {
                    result = Extend(info.Bar, face, faces.Offset, end, outward, out moved);
                }
                if (result != null && moved < bestMoved)
                {
                    best = result;
                    bestMoved = moved;
                }
            }
            if (best == null)
            {
                return false;
            }
            info.Bar = best;
            return true;
        }

        /// <summary>
        /// Signed distance from the face's surface moved by the offset, along the outward normal;
        /// NaN, with a null normal, where the surface has no normal.
        /// </summary>
        private static double SignedDistance(DalbezaFace face, double offset, XYZ point, out XYZ normal)
        {
            XYZ foot = face.ProjectPointOnSurface(point, out normal);
            return (normal == null) ? double.NaN : (point - foot).DotProduct(normal) - offset;
        }

        private static bool IsOverFace(DalbezaFace face, XYZ point)
        {
            return face.ProjectPointOnFace(point, out IntersectionResult result) != null;
        }

        /// <summary>
        /// Walks from the end into the bar to the first place where it crosses back to the target
        /// over the face, and cuts the bar there. Null when there is none.
        /// </summary>
        private static IList<Curve> Trim(IList<Curve> bar, DalbezaFace face, double offset, int end, out double moved)
        {
            moved = 0.0;
            for (int k = 0; k < bar.Count; k++)
            {
                int index = (end == 0) ? k : bar.Count - 1 - k;
                Curve curve = bar[index];
                double previousU = 0.0, previousDistance = 0.0;
                for (int j = 0; j <= SamplesPerCurve; j++)
                {
                    double u = (end == 0) ? (double)j / SamplesPerCurve : 1.0 - (double)j / SamplesPerCurve;
                    double distance = SignedDistance(face, offset, curve.Evaluate(u, true), out XYZ normal);
                    if (j > 0 && previousDistance > 0.0 && distance <= 0.0)
                    {
                        double root = Bisect(t => curve.Evaluate(t, true), face, offset, previousU, u);
                        if (IsOverFace(face, curve.Evaluate(root, true)))
                        {
                            moved += curve.Length * ((end == 0) ? root : 1.0 - root);
                            return CutAt(bar, index, curve.ToRaw(root, true), end);
                        }
                    }
                    previousU = u;
                    previousDistance = distance;
                }
                moved += curve.Length;
            }
            return null;
        }

        /// <summary>
        /// The parameter between the two where the curve reaches the target, from the side beyond it.
        /// </summary>
        private static double Bisect(Func<double, XYZ> at, DalbezaFace face, double offset, double beyond, double inside)
        {
            for (int i = 0; i < 100; i++)
            {
                double middle = (beyond + inside) / 2.0;
                if (SignedDistance(face, offset, at(middle), out XYZ normal) > 0.0)
                {
                    beyond = middle;
                }
                else
                {
                    inside = middle;
                }
            }
            return inside;
        }

        private static IList<Curve> CutAt(IList<Curve> bar, int index, double raw, int end)
        {
            Curve curve = bar[index];
            List<Curve> kept = (end == 0) ? bar.Skip(index + 1).ToList() : bar.Take(index).ToList();
            double from = (end == 0) ? raw : curve.GetEndParameter(0);
            double to = (end == 0) ? curve.GetEndParameter(1) : raw;
            if (to - from > 1e-12)
            {
                Curve piece = curve.MakeBound(from, to);
                if (piece.Length >= DoubleUtils.ShortCurveLenghtTollerance)
                {
                    kept.Insert((end == 0) ? 0 : kept.Count, piece);
                }
            }
            return (kept.Count == 0) ? null : kept;
        }

        /// <summary>
        /// Extends the end beyond itself to the target over the face. Null when it cannot reach it.
        /// </summary>
        private static IList<Curve> Extend(IList<Curve> bar, DalbezaFace face, double offset, int end, XYZ outward, out double moved)
        {
            moved = 0.0;
            int index = (end == 0) ? 0 : bar.Count - 1;
            Curve curve = bar[index];
            XYZ point = curve.GetEndPoint(end);
            List<Curve> result = bar.ToList();
            XYZ hit;
            if (curve is Arc arc)
            {
                double from = arc.GetEndParameter(end);
                double rest = 2.0 * Math.PI - (arc.GetEndParameter(1) - arc.GetEndParameter(0)) - 1e-6;
                double sign = (end == 0) ? -1.0 : 1.0;
                double? angle = null;
                double previous = from;
                for (int j = 1; j <= SamplesPerCurve && rest > 0.0 && angle == null; j++)
                {
                    double next = from + sign * rest * j / SamplesPerCurve;
                    if (SignedDistance(face, offset, arc.Evaluate(next, false), out XYZ normal) >= 0.0)
                    {
                        angle = Bisect(t => arc.Evaluate(t, false), face, offset, next, previous);
                    }
                    previous = next;
                }
                if (angle == null)
                {
                    return null;
                }
                hit = arc.Evaluate(angle.Value, false);
                moved = Math.Abs(angle.Value - from) * arc.Radius;
                result[index] = (end == 0) ? arc.MakeBound(angle.Value, arc.GetEndParameter(1)) : arc.MakeBound(arc.GetEndParameter(0), angle.Value);
            }
            else
            {
                double along = 0.0;
                for (int i = 0; i < 50; i++)
                {
                    double distance = SignedDistance(face, offset, point + outward * along, out XYZ normal);
                    if (normal == null || outward.DotProduct(normal) <= 1e-9)
                    {
                        return null;
                    }
                    if (Math.Abs(distance) <= 1e-12)
                    {
                        break;
                    }
                    along -= distance / outward.DotProduct(normal);
                }
                hit = point + outward * along;
                if (along <= 0.0 || Math.Abs(SignedDistance(face, offset, hit, out XYZ last)) > 1e-9)
                {
                    return null;
                }
                moved = along;
                if (curve is Line)
                {
                    result[index] = (end == 0) ? Line.CreateBound(hit, curve.GetEndPoint(1)) : Line.CreateBound(curve.GetEndPoint(0), hit);
                }
                else if (along >= DoubleUtils.ShortCurveLenghtTollerance)
                {
                    result.Insert((end == 0) ? 0 : result.Count, (end == 0) ? Line.CreateBound(hit, point) : Line.CreateBound(point, hit));
                }
            }
            return IsOverFace(face, hit) ? result : null;
        }
    }
}
