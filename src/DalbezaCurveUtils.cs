using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    internal static class DalbezaCurveUtils
    {
        /// <summary>
        /// A curve through the points, or null when none can be made.
        /// </summary>
        public static Curve CreateSpline(List<XYZ> points)
        {
            try
            {
                return HermiteSpline.Create(points, false);
            }
            catch
            {
                return null;
            }
        }

        public static XYZ OffsetPoint(XYZ point, XYZ direction, double distance)
        {
            return point + direction.Normalize() * distance;
        }

        /// <summary>
        /// Exactly numberOfPoints points, both ends included, evenly spaced by length along the
        /// chain.
        /// </summary>
        public static List<XYZ> CustomTessellate(List<Curve> curves, int numberOfPoints)
        {
            List<XYZ> points = new List<XYZ>();
            for (int i = 0; i < numberOfPoints; i++)
            {
                points.Add(Evaluate(curves, (numberOfPoints == 1) ? 0.0 : (double)i / (numberOfPoints - 1)));
            }
            return points;
        }

        /// <summary>
        /// The point at the fraction of the chain's length, clamped to the chain.
        /// </summary>
        public static XYZ Evaluate(IList<Curve> curves, double parameter)
        {
            XYZ tangent = null;
            return Evaluate(curves, parameter, ref tangent);
        }

        /// <summary>
        /// The point at the fraction of the chain's length, with the unit tangent there.
        /// </summary>
        public static XYZ Evaluate(IList<Curve> curves, double parameter, ref XYZ tangent)
        {
            parameter = Math.Max(0.0, Math.Min(1.0, parameter));
            double target = curves.Sum(curve => curve.ApproximateLength) * parameter;
            double walked = 0.0;
            for (int i = 0; i < curves.Count; i++)
            {
                double length = curves[i].ApproximateLength;
                if (walked + length >= target || i == curves.Count - 1)
                {
                    double local = (length <= 0.0) ? 0.0 : Math.Max(0.0, Math.Min(1.0, (target - walked) / length));
                    tangent = curves[i].ComputeDerivatives(local, true).BasisX.Normalize();
                    return curves[i].Evaluate(local, true);
                }
                walked += length;
            }
            throw new ArgumentException("The chain is empty.");
        }

        /// <summary>
        /// The chain cut at the fraction of its length: the part after it when trimStart, the part
        /// before it otherwise. Pieces shorter than the short-curve tolerance are dropped.
        /// </summary>
        public static IList<Curve> TrimToParam(IList<Curve> curves, double parameter, bool trimStart)
        {
            parameter = Math.Max(0.0, Math.Min(1.0, parameter));
            double target = curves.Sum(curve => curve.ApproximateLength) * parameter;
            IList<Curve> result = new List<Curve>();
            double walked = 0.0;
            foreach (Curve curve in curves)
            {
                double length = curve.ApproximateLength;
                double from = walked, to = walked + length;
                walked = to;
                double keepFrom = trimStart ? Math.Max(from, target) : from;
                double keepTo = trimStart ? to : Math.Min(to, target);
                if (keepTo - keepFrom < DoubleUtils.ShortCurveLenghtTollerance)
                {
                    continue;
                }
                if (keepFrom <= from && keepTo >= to)
                {
                    result.Add(curve.Clone());
                    continue;
                }
                double raw0 = curve.ToRaw((keepFrom - from) / length, true);
                double raw1 = curve.ToRaw((keepTo - from) / length, true);
                result.Add(curve.MakeBound(raw0, raw1));
            }
            return result;
        }

        /// <summary>
        /// The points where the curve crosses or touches the plane, or null when there are none.
        /// </summary>
        public static List<XYZ> IntersectWithCurve(Plane plane, Curve curve, double tolerance)
        {
            List<XYZ> points = new List<XYZ>();
            int samples = (curve is Line) ? 1 : 64;
            double previous = plane.SignedDistanceTo(curve.Evaluate(0.0, true));
            for (int i = 0; i <= samples; i++)
            {
                double t = (double)i / samples;
                double distance = plane.SignedDistanceTo(curve.Evaluate(t, true));
                if (Math.Abs(distance) <= tolerance)
                {
                    AddDistinct(points, curve.Evaluate(t, true), tolerance);
                }
                else if (i > 0 && Math.Abs(previous) > tolerance && (previous < 0) != (distance < 0))
                {
                    double a = (double)(i - 1) / samples, b = t, da = previous;
                    for (int k = 0; k < 100 && (b - a) * curve.Length > tolerance * 1e-3; k++)
                    {
                        double m = (a + b) / 2;
                        double dm = plane.SignedDistanceTo(curve.Evaluate(m, true));
                        if ((dm < 0) == (da < 0))
                        {
                            a = m;
                            da = dm;
                        }
                        else
                        {
                            b = m;
                        }
                    }
                    AddDistinct(points, curve.Evaluate((a + b) / 2, true), tolerance);
                }
                previous = distance;
            }
            return (points.Count == 0) ? null : points;
        }

        private static void AddDistinct(List<XYZ> points, XYZ point, double tolerance)
        {
            if (!points.Any(p => p.IsAlmostEqualTo(point, tolerance)))
            {
                points.Add(point);
            }
        }

        /// <summary>
        /// The bar through the curve's points: lines between them, neighbours that run on in the
        /// same direction joined into one. Null when there are fewer than two points.
        /// </summary>
        public static List<Curve> GetSmartCurves(DalbezaCurve curve, double bendingRadius)
        {
            List<Curve> curves = curve.GetCurves();
            if (curves == null || curves.Count == 0)
            {
                return null;
            }
            List<Curve> joined = new List<Curve> { curves[0] };
            for (int i = 1; i < curves.Count; i++)
            {
                Line both = CurveUtils.JoinLines(joined[joined.Count - 1], curves[i]);
                if (both != null)
                {
                    joined[joined.Count - 1] = both;
                    continue;
                }
                joined.Add(curves[i]);
            }
            return joined;
        }
    }
}
