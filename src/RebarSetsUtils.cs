using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RebarMorphedServer.Properties;
using RebarMorphedServer.ThreadUtils;

namespace RebarMorphedServer
{
    /// <summary>
    /// Builds a set of bars between a start bar and an end bar over the host faces.
    /// </summary>
    public class RebarSetsUtils
    {
        /// <summary>
        /// More bars than this are too many for one set.
        /// </summary>
        private const int MaximumBarsNumber = 1002;
        private readonly int barsNumber;
        private readonly RebarCurvesData data;
        private readonly RebarLayoutRule layoutRule;
        private List<DalbezaCurve> isolines = new List<DalbezaCurve>();

        public RebarSetsUtils(int barsNumber, RebarCurvesData data, List<IntersectionInfo> startCurves, List<IntersectionInfo> endCurves, RebarLayoutRule layoutRule, List<DalbezaFace> reinforcedFaces, double reinforcementOffset)
        {
            this.barsNumber = barsNumber;
            this.data = data;
            this.layoutRule = layoutRule;
            StartRebarCurves = startCurves;
            EndRebarCurves = endCurves;
            ReinforcedFaces = reinforcedFaces;
            ReinforcementOffset = reinforcementOffset;
        }

        public List<IntersectionInfo> StartRebarCurves { get; private set; }

        public List<IntersectionInfo> EndRebarCurves { get; private set; }

        public List<DalbezaFace> ReinforcedFaces { get; }

        public double ReinforcementOffset { get; }

        /// <summary>
        /// Reverses the end bar when it runs against the start bar, so that their starts pair up.
        /// </summary>
        public void AllignStartEndRebars()
        {
            XYZ startStart = StartRebarCurves[0].CurveTrf.GetEndPoint(0);
            XYZ startEnd = StartRebarCurves[StartRebarCurves.Count - 1].CurveTrf.GetEndPoint(1);
            XYZ endStart = EndRebarCurves[0].CurveTrf.GetEndPoint(0);
            XYZ endEnd = EndRebarCurves[EndRebarCurves.Count - 1].CurveTrf.GetEndPoint(1);
            if (startStart.DistanceTo(endEnd) + startEnd.DistanceTo(endStart) < startStart.DistanceTo(endStart) + startEnd.DistanceTo(endEnd))
            {
                EndRebarCurves = EndRebarCurves.GetReversedCurves();
            }
        }

        /// <summary>
        /// Runs the isolines over the host faces from the start bar to the end bar. False, with the
        /// behaviour's error message passed on to the host, when fewer than two come out.
        /// </summary>
        public bool GenerateInterpolatingLines(ThreadedBehavior behavior)
        {
            ThreadedComputationData computation = new IsolineThreadedComputationData(this);
            behavior.Execute(ref computation);
            IsolineThreadedComputationData result = (IsolineThreadedComputationData)computation;
            isolines = result.Isolines;
            if (isolines.Count >= 2)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                data.GetRebarUpdateCurvesData().ErrorMessage = result.ErrorMessage;
            }
            return false;
        }

        /// <summary>
        /// Samples every isoline at one point a bar, as many bars as the layout rule gives, and adds
        /// bar k through point k of every isoline.
        /// </summary>
        public bool CreateBarGeometrySet(ThreadedBehavior behavior)
        {
            RebarUpdateCurvesData updateData = data.GetRebarUpdateCurvesData();
            double spacing = updateData.Spacing;
            double longest = isolines.Max(isoline => isoline.ApproximateLength);
            double shortest = isolines.Min(isoline => isoline.ApproximateLength);
            int count = barsNumber;
            switch (layoutRule)
            {
                case RebarLayoutRule.MaximumSpacing:
                    // No gap on the longest isoline is wider than the spacing.
                    count = (int)Math.Abs(longest / spacing) + 2;
                    if (DoubleUtils.AreEqual((count - 2) * spacing, longest))
                    {
                        count--;
                    }
                    break;

                case RebarLayoutRule.MinimumClearSpacing:
                    // No gap on the shortest isoline is narrower than the spacing.
                    count = (int)Math.Abs(shortest / spacing) + 1;
                    if (DoubleUtils.AreEqual(count * spacing, shortest))
                    {
                        count++;
                    }
                    break;

                case RebarLayoutRule.NumberWithSpacing:
                    if (shortest < (count - 1) * spacing)
                    {
                        updateData.ErrorMessage = Resources.string_incorrect_number_with_spacing;
                        return false;
                    }
                    break;
            }
            if (count > MaximumBarsNumber)
            {
                updateData.ErrorMessage = Resources.string_too_many_bars;
                return false;
            }
            foreach (DalbezaCurve isoline in isolines)
            {
                double step = (layoutRule == RebarLayoutRule.NumberWithSpacing) ? spacing : ((count > 1) ? isoline.ApproximateLength / (count - 1) : 0.0);
                SampleIsoline(isoline, count, step);
            }
            ThreadedComputationData computation = new MorphedBarThreadedComputationData { HelperCurves = isolines, NumberOfbars = count, BendingRadius = updateData.BendingRadius };
            behavior.Execute(ref computation);
            foreach (List<Curve> bar in ((MorphedBarThreadedComputationData)computation).BarGeometries)
            {
                if (data.AddBarGeometry(bar) != RebarFreeFormValidationResult.Success)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Leaves count points on the isoline, step apart along it from its start: new points when
        /// the TesselateSamplePoints setting is on, else the nearest of its own points.
        /// </summary>
        private void SampleIsoline(DalbezaCurve isoline, int count, double step)
        {
            if (DebugModes.TesselateSamplePoints())
            {
                if (layoutRule == RebarLayoutRule.NumberWithSpacing)
                {
                    isoline.TransformControlPointsToSamplePoints(count, step / isoline.ApproximateLength);
                }
                else
                {
                    isoline.TransformControlPointsToSamplePoints(count);
                }
                return;
            }
            List<double> along = new List<double> { 0.0 };
            for (int i = 1; i < isoline.ControlPoints.Count; i++)
            {
                along.Add(along[i - 1] + isoline.ControlPoints[i - 1].DistanceTo(isoline.ControlPoints[i]));
            }
            List<XYZ> picked = Enumerable.Range(0, count)
                .Select(k => isoline.ControlPoints[Enumerable.Range(0, along.Count).OrderBy(i => Math.Abs(along[i] - k * step)).First()])
                .ToList();
            isoline.ControlPoints.Clear();
            isoline.ControlPoints.AddRange(picked);
        }

        /// <summary>
        /// The edge of the face that the curve lies along, or the curve itself when it lies along
        /// none.
        /// </summary>
        public Curve GetCorespondingEdgeForIntersectionCurve(DalbezaFace face, Curve curve)
        {
            double tolerance = DoubleUtils.GetDistToFaceTolerance();
            foreach (Curve edge in face.Face.GetEdges())
            {
                if (new[] { 0.0, 0.5, 1.0 }.All(t => edge.Project(curve.Evaluate(t, true)).Distance < tolerance))
                {
                    return edge;
                }
            }
            return curve;
        }

        /// <summary>
        /// The unit vector at the point, tangent to the face and across the edge, that leads away
        /// from the edge: to the point's side of it, or into the face for a point on the edge.
        /// </summary>
        public XYZ GetDirectionTowardsTheFace(Curve edgeTrf, XYZ pointTrf, DalbezaFace face)
        {
            XYZ normal;
            XYZ foot = face.ProjectPointOnSurface(pointTrf, out normal);
            if (normal == null)
            {
                throw new DirectionExceptionForFirstStep();
            }
            IntersectionResult onEdge = edgeTrf.Project(foot);
            XYZ across = normal.CrossProduct(edgeTrf.ComputeDerivatives(onEdge.Parameter, false).BasisX).Normalize();
            if (onEdge.Distance > DoubleUtils.GetDistToFaceTolerance())
            {
                // Away from the edge, on the side of the point.
                return (across.DotProduct(foot - onEdge.XYZPoint) > 0.0) ? across : -across;
            }
            double step = DebugModes.GetSamplePointsTolerance();
            foreach (XYZ direction in new[] { across, -across })
            {
                IntersectionResult result;
                if (face.ProjectPointOnFace(foot + direction * step, out result) != null)
                {
                    return direction;
                }
            }
            throw new DirectionExceptionForFirstStep();
        }

        /// <summary>
        /// The isoline from the start point to the end point: it walks over the faces in steps of
        /// the SamplePointsTolerance setting, the first step along the direction given, then moves
        /// off them by the offset. Null when the walk does not arrive.
        /// </summary>
        public DalbezaCurve CreateIsoline(PointOnBar startPointOnBar, PointOnBar endPointOnBar, List<DalbezaFace> facesOrig, double offset, XYZ faceDirection, Curve originatingBarSegmentTrf)
        {
            XYZ normal;
            XYZ point = startPointOnBar.ProjectOnSurface(out normal);
            XYZ target = endPointOnBar.ProjectOnSurface(out normal);
            if (point == null || target == null || startPointOnBar.XYZ.IsAlmostEqualTo(endPointOnBar.XYZ))
            {
                return null;
            }
            if (faceDirection != null && faceDirection.DotProduct(target - point) <= 0.0)
            {
                throw new DirectionExceptionForFirstStep();
            }
            double step = DebugModes.GetSamplePointsTolerance();
            int limit = (int)(10.0 * point.DistanceTo(target) / step) + 100;
            DalbezaFace face = startPointOnBar.DalbezaFace;
            IntersectionResult result;
            if (faceDirection == null && endPointOnBar.DalbezaFace.ProjectPointOnFace(startPointOnBar.XYZ, out result) != null && DoubleUtils.AreEqual(result.Distance, Math.Abs(offset), DoubleUtils.GetDistToFaceTolerance()))
            {
                // A start point that lies off the end point's face as well walks on that face.
                face = endPointOnBar.DalbezaFace;
                point = face.ProjectPointOnSurface(startPointOnBar.XYZ, out normal);
            }
            List<XYZ> points = new List<XYZ> { startPointOnBar.XYZ };
            XYZ direction = faceDirection;
            while (point.DistanceTo(target) > step)
            {
                if (--limit < 0)
                {
                    return null;
                }
                direction = (direction ?? GetWalkDirection(ref face, point, target, facesOrig)).Normalize();
                // A step that leaves every face is shortened, so that it stops short of a corner.
                XYZ next = null;
                for (double length = step; next == null && length > step / 16; length /= 2)
                {
                    DalbezaFace nextFace = GetFaceUnder(point + direction * length, face, facesOrig);
                    if (nextFace != null)
                    {
                        face = nextFace;
                        next = face.ProjectPointOnFace(point + direction * length, out result);
                    }
                }
                if (next == null)
                {
                    throw new DirectionExceptionForSwitchinFaces();
                }
                point = next;
                direction = null;
                XYZ moved = face.ProjectPointOnSurface(point, out normal) + normal * offset;
                if (facesOrig.All(other => other.ProjectPointOnFace(moved, out result) == null || result.Distance > Math.Abs(offset) - DoubleUtils.GetDistToFaceTolerance()))
                {
                    // Points in the corner between two faces, nearer the other face than the
                    // offset, are left out.
                    points.Add(moved);
                }
            }
            points.Add(endPointOnBar.XYZ);
            return DalbezaCurve.Create(points);
        }

        /// <summary>
        /// The way towards the target along the face, or along another of the faces that the point
        /// is on when the target lies straight off this one.
        /// </summary>
        private static XYZ GetWalkDirection(ref DalbezaFace face, XYZ point, XYZ target, List<DalbezaFace> faces)
        {
            IntersectionResult result;
            DalbezaFace current = face;
            foreach (DalbezaFace candidate in new[] { current }.Concat(faces.Where(f => f != current && f.ProjectPointOnFace(point, out result) != null && result.Distance < DoubleUtils.GetTolerance())))
            {
                XYZ normal;
                candidate.ProjectPointOnSurface(point, out normal);
                XYZ along = (target - point) - normal * (target - point).DotProduct(normal);
                if (along.GetLength() > DoubleUtils.GetTolerance())
                {
                    face = candidate;
                    return along.Normalize();
                }
            }
            throw new DirectionExceptionForSwitchinFaces();
        }

        /// <summary>
        /// The face the point projects onto: the current one if it can, else the nearest of the
        /// others, or null.
        /// </summary>
        private static DalbezaFace GetFaceUnder(XYZ point, DalbezaFace face, List<DalbezaFace> faces)
        {
            IntersectionResult result;
            if (face.ProjectPointOnFace(point, out result) != null)
            {
                return face;
            }
            DalbezaFace nearest = null;
            double distance = double.MaxValue;
            foreach (DalbezaFace other in faces)
            {
                if (other != face && other.ProjectPointOnFace(point, out result) != null && result.Distance < distance)
                {
                    nearest = other;
                    distance = result.Distance;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Both chains sampled at the same fractions of their lengths, ends included. Each list
        /// repeats its first and last point, because isolines are made for all entries but the
        /// first and the last.
        /// </summary>
        public void GenerateIsolineEnds(List<IntersectionInfo> startCurves, List<IntersectionInfo> endCurves, out List<PointOnBar> startRebarGeometryControlPoints, out List<PointOnBar> endRebarGeometryControlPoints, int isolineNb)
        {
            // The joints of both chains are sampled too, so that the first and last bars keep
            // their corners.
            List<double> fractions = Enumerable.Range(0, isolineNb).Select(i => (double)i / (isolineNb - 1))
                .Concat(GetJointFractions(startCurves))
                .Concat(GetJointFractions(endCurves))
                .OrderBy(fraction => fraction)
                .ToList();
            fractions = fractions.Where((fraction, i) => i == 0 || !DoubleUtils.AreEqual(fraction, fractions[i - 1])).ToList();
            startRebarGeometryControlPoints = SampleChain(startCurves, fractions);
            endRebarGeometryControlPoints = SampleChain(endCurves, fractions);
        }

        private static IEnumerable<double> GetJointFractions(List<IntersectionInfo> chain)
        {
            double length = chain.GetTotalLenght();
            double walked = 0.0;
            for (int i = 0; i < chain.Count - 1; i++)
            {
                walked += chain[i].CurveTrf.ApproximateLength;
                yield return walked / length;
            }
        }

        private static List<PointOnBar> SampleChain(List<IntersectionInfo> chain, List<double> fractions)
        {
            double length = chain.GetTotalLenght();
            IntersectionInfo last = chain[chain.Count - 1];
            List<PointOnBar> points = fractions
                .Select(fraction => chain.Evaluate(fraction, length) ?? new PointOnBar { XYZ = last.CurveTrf.GetEndPoint(1), DalbezaFace = last.FirstFace })
                .ToList();
            points.Insert(0, points[0]);
            points.Add(points[points.Count - 1]);
            return points;
        }
    }
}
