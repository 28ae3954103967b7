/*
 * Represents a path as an ordered list of Revit XYZ points and turns it into Revit geometry.
 * Factory methods fill the list from a point list, two points or a Line's endpoints.
 * ApproximateLength is the polyline length through the points. GetCurves turns the points into
 * bound Line segments and falls back to one curve from DalbezaCurveUtils.CreateSpline if building
 * a Line throws. GetCurves, GetControlPointsReversed and both resampling methods change the shared
 * ControlPoints list in place, so each call affects what later calls see.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    public class DalbezaCurve
    {
        /// <summary>
        /// The property has no setter, but the list itself is mutable, and several methods replace
        /// its contents.
        /// </summary>
        public List<XYZ> ControlPoints { get; }

        /// <summary>
        /// The approximate length of the curve.
        /// </summary>
        public double ApproximateLength
        {
            get
            {
                // Fewer than two points form no segment, so the length is zero.
                if (ControlPoints == null || ControlPoints.Count < 2)
                {
                    return 0;
                }

                var length = 0.0;
                // Sums the straight distances between neighbours; for example, (0,0,0), (3,0,0),
                // (3,4,0) gives 3 + 4 = 7.
                for (int i = 0; i < ControlPoints.Count - 1; i++) // Loop from 0 to the second last point
                {
                    length += ControlPoints[i].DistanceTo(ControlPoints[i + 1]);
                }

                return length;
            }
        }

        public DalbezaCurve()
        {
            ControlPoints = new List<XYZ>();
        }

        public static DalbezaCurve Create(IList<XYZ> points)
        {
            // A null input gives a null result rather than an empty curve.
            if (points == null) return null;

            DalbezaCurve alternateCurve = new DalbezaCurve();
            // Copies the references into a new list, so later changes to this curve's list do not
            // change the caller's list.
            alternateCurve.ControlPoints.AddRange(points);
            return alternateCurve;
        }

        public static DalbezaCurve CreateBound(XYZ startPoint, XYZ endPoint)
        {
            if (startPoint == null || endPoint == null) return null;

            DalbezaCurve alternateCurve = new DalbezaCurve();
            alternateCurve.ControlPoints.Add(startPoint);
            alternateCurve.ControlPoints.Add(endPoint);
            return alternateCurve;
        }

        public static DalbezaCurve CreateBound(Line line)
        {
            if (line == null) return null;

            DalbezaCurve alternateCurve = new DalbezaCurve();
            alternateCurve.ControlPoints.Add(line.GetEndPoint(0));
            alternateCurve.ControlPoints.Add(line.GetEndPoint(1));
            return alternateCurve;
        }

        public IList<XYZ> GetControlPointsReversed()
        {
            var list = ControlPoints;
            // List.Reverse works in place, so the curve's own stored order is reversed and the
            // same list is returned.
            list.Reverse();
            return list;
        }

        public XYZ GetEndPoint(int index)
        {
            // Only 0 (first point) and 1 (last point) are accepted, which mirrors Revit's
            // Curve.GetEndPoint.
            if (index != 0 && index != 1) return null;
            if (ControlPoints == null || ControlPoints.Count == 0) return null;

            return index == 0 ? ControlPoints[0] : ControlPoints[ControlPoints.Count - 1];
        }

        public Curve GetCurve()
        {
            return DalbezaCurveUtils.CreateSpline(ControlPoints);
        }

        public List<Curve> GetCurves()
        {
            if (ControlPoints == null || ControlPoints.Count < 2) return null;

            // Remove duplication
            IList<XYZ> distinctPoints = ControlPoints.Distinct(new XyzEqualityComparer()).ToList();
            // A closed curve keeps its closing point.
            if (distinctPoints.Count > 2 && ControlPoints[0].IsAlmostEqualTo(ControlPoints[ControlPoints.Count - 1]))
                distinctPoints.Add(ControlPoints[0]);
            // Replaces the stored points with the de-duplicated list, so the change remains after
            // this call.
            ControlPoints.Clear();
            ControlPoints.AddRange(distinctPoints);

            var curves = new List<Curve>();
            try
            {
                // Segment the curve into lines
                // If a point is closer than ShortCurveLenghtTollerance to it's preceding point,
                // then ignore that point.
                XYZ startPoint = ControlPoints[0];
                for (int i = 1; i < ControlPoints.Count; i++)
                {
                    // Skips points within ShortCurveLenghtTollerance of the current start, so each
                    // segment is longer than that tolerance.
                    if (startPoint.DistanceTo(ControlPoints[i]) <= DoubleUtils.ShortCurveLenghtTollerance) continue;

                    // If the second-to-last point lies within tolerance of the last one, the
                    // segment runs straight to the last point and the loop ends.
                    if (i == ControlPoints.Count - 2 &&
                        ControlPoints[i].DistanceTo(ControlPoints[i + 1]) <= DoubleUtils.ShortCurveLenghtTollerance)
                    {
                        curves.Add(Line.CreateBound(startPoint, ControlPoints[i + 1]));
                        break;
                    }

                    curves.Add(Line.CreateBound(startPoint, ControlPoints[i]));
                    startPoint = ControlPoints[i];
                }
            }
            catch
            {
                // Line.CreateBound throws for a segment it cannot build; any exception discards
                // the partial segments.
                curves.Clear();
                Curve curve = GetCurve();
                if (curve == null) return null;

                curves.Add(curve);
            }

            return curves;
        }

        /// <summary>
        /// Transform the controlpoints of the curve to a list of points with the points spaced by the specified number of intervals.
        /// </summary>
        /// <param name="numberOfPoints">Number of points to be interpolated from the control points</param>
        public void TransformControlPointsToSamplePoints(int numberOfPoints)
        {
            var approximateLength = ApproximateLength;
            // For example, a length of 10 with 5 points gives a spacing of 2.5.
            var spacing = approximateLength / (numberOfPoints - 1);

            var pointsTemp = new List<XYZ>();
            // Needs at least one control point, because index 0 is read without a check.
            pointsTemp.Add(ControlPoints[0]);

            double accDist = 0;
            double rest = 0;

            for (int i = 0; i < ControlPoints.Count - 1; ++i)
            {
                if (ControlPoints[i].IsAlmostEqualTo(ControlPoints[i + 1]))
                    continue;

                var dist = ControlPoints[i].DistanceTo(ControlPoints[i + 1]);

                // rest is the arc length of the last sample and accDist is the length before this
                // segment. With length 10, samples fall at 2.5, 5 and 7.5. A sample at 10 fails
                // the tolerance check, and the end point is added after the loop.
                while (rest + spacing < dist + accDist - DoubleUtils.GetTolerance())
                {
                    // Distance from the start of this segment to the new sample point
                    var offsetLen = rest + spacing - accDist;
                    var point = DalbezaCurveUtils.OffsetPoint(
                        ControlPoints[i], ControlPoints[i + 1] - ControlPoints[i], System.Math.Abs(offsetLen));

                    pointsTemp.Add(point);
                    rest += spacing;
                }

                // Accumulated length up to the end of this segment
                accDist += dist;
            }

            // The exact last control point always ends the list, whatever the loop produced.
            pointsTemp.Add(ControlPoints[ControlPoints.Count - 1]);
            ControlPoints.Clear();
            ControlPoints.AddRange(pointsTemp);
        }

        public void TransformControlPointsToSamplePoints(int numberOfPoints, double paramStep)
        {
            var approximateLength = ApproximateLength;
            // The spacing becomes length × paramStep. For example, length 10 and paramStep 0.1
            // give samples every 1 unit from the start.
            approximateLength = approximateLength * (numberOfPoints - 1) * paramStep;
            var spacing = approximateLength / (numberOfPoints - 1);

            var pointsTemp = new List<XYZ>();
            pointsTemp.Add(ControlPoints[0]);

            double accDist = 0;
            double rest = 0;

            for (int i = 0; i < ControlPoints.Count - 1; ++i)
            {
                if (ControlPoints[i].IsAlmostEqualTo(ControlPoints[i + 1]))
                    continue;

                // Sampling stops once numberOfPoints have been collected, counting the start
                // point.
                if (pointsTemp.Count == numberOfPoints)
                    break;

                var dist = ControlPoints[i].DistanceTo(ControlPoints[i + 1]);

                while (rest + spacing < dist + accDist - DoubleUtils.GetTolerance())
                {
                    // Distance from the start of this segment to the new sample point
                    var offsetLen = rest + spacing - accDist;
                    var point = DalbezaCurveUtils.OffsetPoint(
                        ControlPoints[i], ControlPoints[i + 1] - ControlPoints[i], System.Math.Abs(offsetLen));

                    pointsTemp.Add(point);
                    rest += spacing;

                    if (pointsTemp.Count == numberOfPoints)
                        break;
                }

                // Accumulated length up to the end of this segment
                accDist += dist;
            }

            // Unlike the other overload, the last control point is not appended, so the result may
            // end before the curve's end.
            ControlPoints.Clear();

            ControlPoints.AddRange(pointsTemp);
        }
    }
}
