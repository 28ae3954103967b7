// Stand-in for the host program's API: lines, arcs, splines, curve loops and intersection results,
// computed for real. Parameters are raw (line: length along the direction, arc: angle, spline: length
// along its points) unless a call asks for normalized ones (0 at the start, 1 at the end).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Revit's own enum has no Crossing member and reports two curves meeting at a point as
    /// Overlap; it also has Subset, Superset, Equal and the empty-set members, which this stub
    /// lacks.
    /// </summary>
    public enum SetComparisonResult
    {
        Disjoint,
        /// <summary>The curves share a segment.</summary>
        Overlap,
        /// <summary>The curves cross at one point.</summary>
        Crossing
    }

    public class IntersectionResult
    {
        public XYZ XYZPoint { get; set; }
        public UV UVPoint { get; set; }
        public double Parameter { get; set; }
        public double Distance { get; set; }
    }

    public class IntersectionResultArray
    {
        private readonly List<IntersectionResult> items = new List<IntersectionResult>();

        public int Size => items.Count;

        public IntersectionResult get_Item(int index) => items[index];

        public void Append(IntersectionResult item) => items.Add(item);
    }

    public abstract class Curve
    {
        protected double start;
        protected double end;

        public bool IsBound { get; protected set; } = true;

        public double GetEndParameter(int index) => index == 0 ? start : end;

        public double Length => IsBound ? Math.Abs(end - start) * LengthScale : double.PositiveInfinity;

        public double ApproximateLength => Length;

        /// <summary>Length per unit of raw parameter.</summary>
        protected abstract double LengthScale { get; }

        protected abstract XYZ PointAt(double raw);

        /// <summary>First derivative with respect to the raw parameter.</summary>
        protected abstract XYZ DerivativeAt(double raw);

        protected abstract XYZ SecondDerivativeAt(double raw);

        public double ToRaw(double parameter, bool normalized) => normalized ? start + parameter * (end - start) : parameter;

        public XYZ Evaluate(double parameter, bool normalized) => PointAt(ToRaw(parameter, normalized));

        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            double raw = ToRaw(parameter, normalized);
            XYZ first = DerivativeAt(raw);
            XYZ second = SecondDerivativeAt(raw);
            return new Transform { Origin = PointAt(raw), BasisX = first, BasisY = second, BasisZ = first.CrossProduct(second) };
        }

        public XYZ GetEndPoint(int index)
        {
            if (!IsBound)
            {
                throw new InvalidOperationException("An unbound curve has no end points.");
            }
            return PointAt(index == 0 ? start : end);
        }

        public abstract Curve Clone();

        public abstract Curve CreateReversed();

        /// <summary>Bounds a copy of the curve to the raw parameters given.</summary>
        public Curve MakeBound(double startParameter, double endParameter)
        {
            if (endParameter - startParameter <= 1e-12)
            {
                throw new ArgumentException("The end parameter must be greater than the start parameter.");
            }
            // Revit's MakeBound returns nothing and changes the bounds of the curve it is called
            // on; this stub leaves that curve as it is and returns a bounded clone.
            Curve copy = Clone();
            copy.start = startParameter;
            copy.end = endParameter;
            copy.IsBound = true;
            return copy;
        }

        /// <summary>The point of the bound curve nearest to the given point.</summary>
        public virtual IntersectionResult Project(XYZ point)
        {
            // A fine sampling followed by a golden-section refinement of the best interval.
            int n = 64;
            double best = start;
            double bestDistance = double.MaxValue;
            for (int i = 0; i <= n; i++)
            {
                double t = start + (end - start) * i / n;
                double d = PointAt(t).DistanceTo(point);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = t;
                }
            }
            double step = (end - start) / n;
            double a = Math.Max(start, best - step), b = Math.Min(end, best + step);
            for (int i = 0; i < 80; i++)
            {
                double m1 = a + (b - a) * 0.382, m2 = a + (b - a) * 0.618;
                if (PointAt(m1).DistanceTo(point) < PointAt(m2).DistanceTo(point))
                {
                    b = m2;
                }
                else
                {
                    a = m1;
                }
            }
            double raw = (a + b) / 2;
            XYZ foot = PointAt(raw);
            return new IntersectionResult { XYZPoint = foot, Parameter = raw, Distance = foot.DistanceTo(point) };
        }

        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            resultArray = null;
            Line first = this as Line;
            Line second = curve as Line;
            if (first == null || second == null)
            {
                // Revit intersects any two curves, arcs and splines included, while this stub
                // throws for every pair that is not two lines.
                throw new NotSupportedException("Only lines are intersected with each other.");
            }
            return Line.IntersectLines(first, second, out resultArray);
        }

        /// <summary>Points along the curve, both ends included.</summary>
        public virtual IList<XYZ> Tessellate()
        {
            return new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };
        }
    }

    public class Line : Curve
    {
        private XYZ origin;
        private XYZ direction;

        private Line(XYZ origin, XYZ direction, double start, double end, bool bound)
        {
            this.origin = origin;
            this.direction = direction;
            this.start = start;
            this.end = end;
            IsBound = bound;
        }

        public XYZ Direction => direction;

        public XYZ Origin => origin;

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            double length = endpoint1.DistanceTo(endpoint2);
            // This stub refuses only points closer than 1e-9, while Revit refuses any line shorter
            // than its short curve tolerance.
            if (length < 1e-9)
            {
                throw new ArgumentException("The end points are too close to make a line.");
            }
            return new Line(endpoint1, (endpoint2 - endpoint1) / length, 0, length, true);
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            return new Line(origin, direction.Normalize(), double.NegativeInfinity, double.PositiveInfinity, false);
        }

        protected override double LengthScale => 1.0;

        protected override XYZ PointAt(double raw) => origin + direction * raw;

        protected override XYZ DerivativeAt(double raw) => direction;

        protected override XYZ SecondDerivativeAt(double raw) => XYZ.Zero;

        public override Curve Clone() => new Line(origin, direction, start, end, IsBound);

        public override Curve CreateReversed() => CreateBound(GetEndPoint(1), GetEndPoint(0));

        public override IntersectionResult Project(XYZ point)
        {
            double t = (point - origin).DotProduct(direction);
            if (IsBound)
            {
                t = Math.Max(start, Math.Min(end, t));
            }
            XYZ foot = PointAt(t);
            return new IntersectionResult { XYZPoint = foot, Parameter = t, Distance = foot.DistanceTo(point) };
        }

        internal static SetComparisonResult IntersectLines(Line a, Line b, out IntersectionResultArray resultArray)
        {
            resultArray = null;
            const double tol = 1e-9;
            XYZ w = a.origin - b.origin;
            XYZ cross = a.direction.CrossProduct(b.direction);
            if (cross.GetLength() < 1e-12)
            {
                // Parallel: collinear lines overlap where their parameter ranges meet.
                XYZ offAxis = w - b.direction * w.DotProduct(b.direction);
                if (offAxis.GetLength() > tol)
                {
                    return SetComparisonResult.Disjoint;
                }
                double s0 = (a.PointAt(a.start) - b.origin).DotProduct(b.direction);
                double s1 = (a.PointAt(a.end) - b.origin).DotProduct(b.direction);
                double lo = Math.Max(Math.Min(s0, s1), b.start), hi = Math.Min(Math.Max(s0, s1), b.end);
                if (a.IsBound && b.IsBound && hi - lo < tol)
                {
                    return SetComparisonResult.Disjoint;
                }
                return SetComparisonResult.Overlap;
            }
            // Closest points of the two lines.
            double d1d2 = a.direction.DotProduct(b.direction);
            double e = a.direction.DotProduct(w), f = b.direction.DotProduct(w);
            double denominator = 1 - d1d2 * d1d2;
            double ta = (d1d2 * f - e) / denominator;
            double tb = (f - d1d2 * e) / denominator;
            XYZ pa = a.PointAt(ta), pb = b.PointAt(tb);
            if (pa.DistanceTo(pb) > 1e-7 || ta < a.start - tol || ta > a.end + tol || tb < b.start - tol || tb > b.end + tol)
            {
                return SetComparisonResult.Disjoint;
            }
            resultArray = new IntersectionResultArray();
            resultArray.Append(new IntersectionResult { XYZPoint = pa, Parameter = ta, Distance = 0 });
            return SetComparisonResult.Crossing;
        }
    }

    public class Arc : Curve
    {
        private Arc(XYZ center, double radius, XYZ xDirection, XYZ yDirection, double startAngle, double endAngle)
        {
            Center = center;
            Radius = radius;
            XDirection = xDirection.Normalize();
            YDirection = yDirection.Normalize();
            start = startAngle;
            end = endAngle;
        }

        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ XDirection { get; }
        public XYZ YDirection { get; }
        public XYZ Normal => XDirection.CrossProduct(YDirection);

        /// <summary>Counterclockwise about xAxis × yAxis from the start angle to the end angle.</summary>
        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            if (radius <= 1e-9 || endAngle - startAngle <= 1e-12)
            {
                throw new ArgumentException("The arc is degenerate.");
            }
            return new Arc(center, radius, xAxis, yAxis, startAngle, endAngle);
        }

        /// <summary>The arc from end0 to end1 through pointOnArc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = end0 - pointOnArc, b = end1 - pointOnArc;
            XYZ axb = a.CrossProduct(b);
            double denominator = 2 * axb.DotProduct(axb);
            if (denominator < 1e-18)
            {
                throw new ArgumentException("The points are collinear.");
            }
            XYZ center = pointOnArc + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / denominator;
            // The arc runs from end0 through pointOnArc to end1 counterclockwise about the normal.
            XYZ normal = (pointOnArc - end0).CrossProduct(end1 - pointOnArc).Normalize();
            XYZ x = (end0 - center).Normalize();
            XYZ y = normal.CrossProduct(x);
            double radius = end0.DistanceTo(center);
            double endAngle = AngleOf(end1 - center, x, y);
            return Create(center, radius, 0, endAngle <= 1e-12 ? 2 * Math.PI : endAngle, x, y);
        }

        private static double AngleOf(XYZ v, XYZ x, XYZ y)
        {
            double angle = Math.Atan2(v.DotProduct(y), v.DotProduct(x));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        /// <summary>The angle of a point about the centre, taken in [start - π, start + π) shifted by whole turns to lie nearest the reference angle.</summary>
        public double AngleOfPoint(XYZ point, double reference)
        {
            double angle = Math.Atan2((point - Center).DotProduct(YDirection), (point - Center).DotProduct(XDirection));
            while (angle - reference > Math.PI)
            {
                angle -= 2 * Math.PI;
            }
            while (reference - angle > Math.PI)
            {
                angle += 2 * Math.PI;
            }
            return angle;
        }

        protected override double LengthScale => Radius;

        protected override XYZ PointAt(double raw) => Center + (XDirection * Math.Cos(raw) + YDirection * Math.Sin(raw)) * Radius;

        protected override XYZ DerivativeAt(double raw) => (XDirection * -Math.Sin(raw) + YDirection * Math.Cos(raw)) * Radius;

        protected override XYZ SecondDerivativeAt(double raw) => (XDirection * Math.Cos(raw) + YDirection * Math.Sin(raw)) * -Radius;

        public override Curve Clone() => new Arc(Center, Radius, XDirection, YDirection, start, end);

        public override Curve CreateReversed() => new Arc(Center, Radius, XDirection, -YDirection, -end, -start);

        public override IntersectionResult Project(XYZ point)
        {
            double mid = (start + end) / 2;
            double angle = AngleOfPoint(point, mid);
            angle = Math.Max(start, Math.Min(end, angle));
            XYZ foot = PointAt(angle);
            return new IntersectionResult { XYZPoint = foot, Parameter = angle, Distance = foot.DistanceTo(point) };
        }

        public override IList<XYZ> Tessellate()
        {
            int n = Math.Max(2, (int)Math.Ceiling((end - start) / (Math.PI / 36)));
            return Enumerable.Range(0, n + 1).Select(i => PointAt(start + (end - start) * i / n)).ToList();
        }
    }

    /// <summary>
    /// A curve through its points: the stand-in joins them by straight pieces and measures its
    /// parameter as the length along them.
    /// </summary>
    public class HermiteSpline : Curve
    {
        private readonly List<XYZ> points;
        private readonly double[] lengths;

        private HermiteSpline(IList<XYZ> points, double start, double end)
        {
            this.points = points.ToList();
            lengths = new double[this.points.Count];
            for (int i = 1; i < this.points.Count; i++)
            {
                lengths[i] = lengths[i - 1] + this.points[i].DistanceTo(this.points[i - 1]);
            }
            this.start = start;
            this.end = end;
        }

        public IList<XYZ> ControlPoints => points.ToList();

        public static HermiteSpline Create(IList<XYZ> controlPoints, bool periodic)
        {
            var distinct = new List<XYZ>();
            foreach (XYZ p in controlPoints)
            {
                if (distinct.Count == 0 || !distinct[distinct.Count - 1].IsAlmostEqualTo(p, 1e-9))
                {
                    distinct.Add(p);
                }
            }
            if (periodic && distinct.Count > 1)
            {
                distinct.Add(distinct[0]);
            }
            if (distinct.Count < 2)
            {
                throw new ArgumentException("A spline needs two distinct points.");
            }
            var spline = new HermiteSpline(distinct, 0, 0);
            spline.end = spline.lengths[spline.lengths.Length - 1];
            return spline;
        }

        protected override double LengthScale => 1.0;

        private int SegmentAt(double raw)
        {
            int i = 1;
            while (i < lengths.Length - 1 && lengths[i] < raw)
            {
                i++;
            }
            return i;
        }

        protected override XYZ PointAt(double raw)
        {
            int i = SegmentAt(raw);
            double segment = lengths[i] - lengths[i - 1];
            double f = segment < 1e-300 ? 0 : (raw - lengths[i - 1]) / segment;
            return points[i - 1] + (points[i] - points[i - 1]) * f;
        }

        protected override XYZ DerivativeAt(double raw)
        {
            int i = SegmentAt(raw);
            return (points[i] - points[i - 1]).Normalize();
        }

        protected override XYZ SecondDerivativeAt(double raw) => XYZ.Zero;

        public override Curve Clone() => new HermiteSpline(points, start, end);

        public override Curve CreateReversed()
        {
            var reversed = Tessellate().Reverse().ToList();
            return Create(reversed, false);
        }

        public override IList<XYZ> Tessellate()
        {
            var result = new List<XYZ> { PointAt(start) };
            for (int i = 0; i < points.Count; i++)
            {
                if (lengths[i] > start + 1e-12 && lengths[i] < end - 1e-12)
                {
                    result.Add(points[i]);
                }
            }
            result.Add(PointAt(end));
            return result;
        }
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> curves = new List<Curve>();

        public int NumberOfCurves() => curves.Count;

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            for (int i = 0; i < curves.Count; i++)
            {
                if (i > 0 && !curves[i - 1].GetEndPoint(1).IsAlmostEqualTo(curves[i].GetEndPoint(0)))
                {
                    throw new ArgumentException("The curves are not contiguous.");
                }
                loop.Append(curves[i]);
            }
            return loop;
        }

        public static CurveLoop CreateViaCopy(CurveLoop original)
        {
            var loop = new CurveLoop();
            foreach (Curve curve in original)
            {
                loop.Append(curve.Clone());
            }
            return loop;
        }

        public void Append(Curve curve) => curves.Add(curve);

        public bool IsOpen() => curves.Count == 0 || !curves[curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curves[0].GetEndPoint(0));

        public void Flip()
        {
            var reversed = curves.Select(c => c.CreateReversed()).Reverse().ToList();
            curves.Clear();
            curves.AddRange(reversed);
        }

        public bool HasPlane() => FindPlane() != null;

        public Plane GetPlane()
        {
            Plane plane = FindPlane();
            if (plane == null)
            {
                throw new InvalidOperationException("The curve loop is not planar.");
            }
            return plane;
        }

        private Plane FindPlane()
        {
            var points = curves.SelectMany(c => c.Tessellate()).ToList();
            XYZ normal = null;
            foreach (Arc arc in curves.OfType<Arc>())
            {
                normal = arc.Normal;
                break;
            }
            if (normal == null)
            {
                XYZ first = points[0];
                XYZ direction = null;
                foreach (XYZ p in points)
                {
                    if (direction == null)
                    {
                        if (p.DistanceTo(first) > 1e-6)
                        {
                            direction = (p - first).Normalize();
                        }
                        continue;
                    }
                    XYZ cross = direction.CrossProduct(p - first);
                    if (cross.GetLength() > 1e-6)
                    {
                        normal = cross.Normalize();
                        break;
                    }
                }
            }
            if (normal == null)
            {
                return null;
            }
            Plane plane = Plane.CreateByNormalAndOrigin(normal, points[0]);
            return points.All(p => Math.Abs(plane.SignedDistanceTo(p)) < 1e-6) ? plane : null;
        }

        /// <summary>
        /// Offsets each curve of a planar chain of lines and arcs (splines point by point) by its
        /// own distance along (curve tangent × normal), then joins neighbours again by extending or
        /// trimming them to where they meet.
        /// </summary>
        public static CurveLoop CreateViaOffset(CurveLoop original, IList<double> offsetDists, XYZ normal)
        {
            if (offsetDists.Count != original.curves.Count)
            {
                throw new ArgumentException("One offset a curve is needed.");
            }
            XYZ n = normal.Normalize();
            var offset = new List<Curve>();
            for (int i = 0; i < original.curves.Count; i++)
            {
                offset.Add(OffsetCurve(original.curves[i], offsetDists[i], n));
            }
            bool closed = !original.IsOpen();
            int joints = closed ? offset.Count : offset.Count - 1;
            for (int i = 0; i < joints; i++)
            {
                int j = (i + 1) % offset.Count;
                XYZ a = offset[i].GetEndPoint(1), b = offset[j].GetEndPoint(0);
                if (a.IsAlmostEqualTo(b))
                {
                    continue;
                }
                XYZ joint = original.curves[i].GetEndPoint(1);
                XYZ meet = MeetingPoint(offset[i], offset[j], joint, n);
                if (meet == null)
                {
                    continue;
                }
                offset[i] = MoveEnd(offset[i], 1, meet);
                offset[j] = MoveEnd(offset[j], 0, meet);
            }
            var loop = new CurveLoop();
            offset.ForEach(loop.Append);
            return loop;
        }

        private static Curve OffsetCurve(Curve curve, double distance, XYZ n)
        {
            if (Math.Abs(distance) < 1e-12)
            {
                return curve.Clone();
            }
            if (curve is Line line)
            {
                XYZ shift = line.Direction.CrossProduct(n) * distance;
                return Line.CreateBound(line.GetEndPoint(0) + shift, line.GetEndPoint(1) + shift);
            }
            if (curve is Arc arc)
            {
                double sign = arc.Normal.DotProduct(n) > 0 ? 1 : -1;
                double radius = arc.Radius + sign * distance;
                if (radius <= 1e-9)
                {
                    throw new InvalidOperationException("The offset arc has no radius.");
                }
                return Arc.Create(arc.Center, radius, arc.GetEndParameter(0), arc.GetEndParameter(1), arc.XDirection, arc.YDirection);
            }
            var points = new List<XYZ>();
            int count = 32;
            for (int i = 0; i <= count; i++)
            {
                Transform d = curve.ComputeDerivatives((double)i / count, true);
                points.Add(d.Origin + d.BasisX.Normalize().CrossProduct(n) * distance);
            }
            return HermiteSpline.Create(points, false);
        }

        private static XYZ MeetingPoint(Curve first, Curve second, XYZ near, XYZ n)
        {
            var candidates = new List<XYZ>();
            if (first is Line l1 && second is Line l2)
            {
                XYZ d1 = l1.Direction, d2 = l2.Direction;
                XYZ cross = d1.CrossProduct(d2);
                if (cross.GetLength() < 1e-9)
                {
                    return null;
                }
                XYZ w = l2.GetEndPoint(0) - l1.GetEndPoint(0);
                double t = w.CrossProduct(d2).DotProduct(cross) / cross.DotProduct(cross);
                candidates.Add(l1.GetEndPoint(0) + d1 * t);
            }
            else if (first is Line || second is Line)
            {
                Line line = (first as Line) ?? (Line)second;
                Arc arc = (first as Arc) ?? (second as Arc);
                if (arc == null)
                {
                    return null;
                }
                XYZ p = line.GetEndPoint(0), d = line.Direction;
                XYZ m = p - arc.Center;
                double b = m.DotProduct(d), c = m.DotProduct(m) - arc.Radius * arc.Radius;
                double disc = b * b - c;
                if (disc < 0)
                {
                    return null;
                }
                candidates.Add(p + d * (-b + Math.Sqrt(disc)));
                candidates.Add(p + d * (-b - Math.Sqrt(disc)));
            }
            else if (first is Arc a1 && second is Arc a2)
            {
                XYZ between = a2.Center - a1.Center;
                double distance = between.GetLength();
                if (distance < 1e-9)
                {
                    return null;
                }
                double along = (distance * distance + a1.Radius * a1.Radius - a2.Radius * a2.Radius) / (2 * distance);
                double h2 = a1.Radius * a1.Radius - along * along;
                if (h2 < 0)
                {
                    return null;
                }
                XYZ ex = between / distance;
                XYZ ey = n.CrossProduct(ex);
                XYZ foot = a1.Center + ex * along;
                candidates.Add(foot + ey * Math.Sqrt(h2));
                candidates.Add(foot - ey * Math.Sqrt(h2));
            }
            else
            {
                return null;
            }
            return candidates.OrderBy(c => c.DistanceTo(near)).First();
        }

        private static Curve MoveEnd(Curve curve, int index, XYZ point)
        {
            if (curve is Line)
            {
                return index == 0 ? Line.CreateBound(point, curve.GetEndPoint(1)) : Line.CreateBound(curve.GetEndPoint(0), point);
            }
            if (curve is Arc arc)
            {
                double old = arc.GetEndParameter(index);
                double angle = arc.AngleOfPoint(point, old);
                return index == 0
                    ? Arc.Create(arc.Center, arc.Radius, angle, arc.GetEndParameter(1), arc.XDirection, arc.YDirection)
                    : Arc.Create(arc.Center, arc.Radius, arc.GetEndParameter(0), angle, arc.XDirection, arc.YDirection);
            }
            var points = curve.Tessellate().ToList();
            points[index == 0 ? 0 : points.Count - 1] = point;
            return HermiteSpline.Create(points, false);
        }

        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
