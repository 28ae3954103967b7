/*
 * Extension helpers for Revit geometry lists: lazy index slicing, polyline length, wrapping curves
 * as bent curves, planar angles between points, and turning curves or points into CAD command
 * text. The curve writer emits one block per line, arc or Hermite spline. For each arc it sets a
 * temporary coordinate system and returns to world coordinates afterwards. Both writers end the
 * text with a blank line, and the methods share no state.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

#endregion

namespace RebarMorphedServer
{
  public static class ListExtensions
  {
    /// <summary>
    /// Yields source[fromIndex] through source[toIndex] inclusive, lazily, so the indexer checks
    /// bounds only during enumeration; 2..4 yields three items, and fromIndex greater than toIndex
    /// yields nothing.
    /// </summary>
    public static IEnumerable<TSource> IndexRange<TSource>(
        this IList<TSource> source,
        int fromIndex,
        int toIndex)
    {
      int currIndex = fromIndex;
      while (currIndex <= toIndex)
      {
        yield return source[currIndex];
        currIndex++;
      }
    }
    
    /// <summary>
    /// Sums straight distances between consecutive points, so (0,0,0),(3,4,0),(3,4,12) gives 5 + 12
    /// = 17; null or fewer than two points gives 0.
    /// </summary>
    public static double computeApproximateLength(this IList<XYZ> controlPoints)
    {
      if (controlPoints == null || controlPoints.Count < 2)
      {
        return 0;
      }
      double length = 0;
      for (int index = 1; index < controlPoints.Count; index++)
      {
        length += controlPoints[index - 1].DistanceTo(controlPoints[index]);
      }
      return length;
    }

    /// <summary>
    /// Returns null for null or empty input, otherwise one BentCurve per curve in input order, all
    /// with the same radius.
    /// </summary>
    public static IList<BentCurve> toBentBar(this IList<Curve> bar, double bendingRadius)
    {
      IList<BentCurve> bentBar = new List<BentCurve>();
      if (bar != null && bar.Count > 0)
      {
        for (int curveIdx = 0; curveIdx < bar.Count; curveIdx++)
        {
          bentBar.Add(new BentCurve(bar[curveIdx], bendingRadius));
        }
      }
      else
      {
        return null;
      }

      if (bentBar.Count != 0)
      {
        return bentBar;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Angle in the XY plane of the vector from v1 to v2, in radians from Math.Atan2, so Z is
    /// ignored; from (0,0,0) to (0,1,5) gives π/2.
    /// </summary>
    public static double angleInRadTo(this XYZ v1, XYZ v2)
    {
      return Math.Atan2(v2.Y - v1.Y, v2.X - v1.X);
    }

    /// <summary>
    /// The same angle in degrees, so π/2 becomes 90.
    /// </summary>
    public static double angleInDegTo(this XYZ v1, XYZ v2)
    {
      return (v1.angleInRadTo(v2) * 180) / Math.PI;
    }

    /// <summary>
    /// Lines, arcs and Hermite splines are written; any other curve type adds nothing, and null or
    /// empty input returns an empty string.
    /// </summary>
    public static string toCadCoo(this IList<Curve> bar)
    {
      if (bar == null || bar.Count == 0)
      {
        return "";
      }

      StringBuilder resultCode = new StringBuilder();
      for (int curveIdx = 0; curveIdx < bar.Count; curveIdx++)
      {
        var lineIsoline = bar[curveIdx] as Line;
        var arcIsoline = bar[curveIdx] as Arc;
        var hsIsoline = bar[curveIdx] as HermiteSpline;

        if (lineIsoline != null)
        {
          resultCode.AppendLine("ucs w l ");
          resultCode.AppendLine(
              String.Join(",",
                  bar[curveIdx].GetEndPoint(0).X.ToString(),
                  bar[curveIdx].GetEndPoint(0).Y.ToString(),
                  bar[curveIdx].GetEndPoint(0).Z.ToString()));
          resultCode.AppendLine(
              String.Join(",",
                  bar[curveIdx].GetEndPoint(1).X.ToString(),
                  bar[curveIdx].GetEndPoint(1).Y.ToString(),
                  bar[curveIdx].GetEndPoint(1).Z.ToString()) + " ");
        }
        else if (arcIsoline != null)
        {
          var startPoint = arcIsoline.GetEndPoint(0);
          var endPoint = arcIsoline.GetEndPoint(1);
          var midPoint = arcIsoline.Evaluate(0.5, normalized: true);
          var acMyArcCenter = arcIsoline.Center;
          var acArcNorm = arcIsoline.Normal.Normalize();
          // Local frame at the arc centre built from the arc's X and Y directions and unit normal;
          // arc points mapped through its inverse lie in its plane. With centre (10,0,0) and
          // XDirection (1,0,0), the point (12,0,0) becomes 2,0, so only local X and Y are written.
          var acUcsPlane = Transform.Identity;
          acUcsPlane.Origin = acMyArcCenter;
          acUcsPlane.BasisX = arcIsoline.XDirection;
          acUcsPlane.BasisY = arcIsoline.YDirection;
          acUcsPlane.BasisZ = acArcNorm;

          // Defines the coordinate system by its origin, a point one unit along X and a point one
          // unit along Y.
          resultCode.AppendLine
          (
              "ucs n 3point " +
              String.Join(",", new object[] { acUcsPlane.Origin.X, acUcsPlane.Origin.Y, acUcsPlane.Origin.Z }) + " " +
              String.Join(",", new object[] { (acUcsPlane.Origin + acUcsPlane.BasisX).X, (acUcsPlane.Origin + acUcsPlane.BasisX).Y, (acUcsPlane.Origin + acUcsPlane.BasisX).Z }) + " " +
              String.Join(",", new object[] { (acUcsPlane.Origin + acUcsPlane.BasisY).X, (acUcsPlane.Origin + acUcsPlane.BasisY).Y, (acUcsPlane.Origin + acUcsPlane.BasisY).Z })
          );

          resultCode.AppendLine
          (
              "arc " +
              String.Join(",", new string[] { acUcsPlane.Inverse.OfPoint(startPoint).X.ToString(), acUcsPlane.Inverse.OfPoint(startPoint).Y.ToString() }) +
              " " +
              String.Join(",", new string[] { acUcsPlane.Inverse.OfPoint(midPoint).X.ToString(), acUcsPlane.Inverse.OfPoint(midPoint).Y.ToString() }) +
              " " +
              String.Join(",", new string[] { acUcsPlane.Inverse.OfPoint(endPoint).X.ToString(), acUcsPlane.Inverse.OfPoint(endPoint).Y.ToString() })
          );

          // Returns to world coordinates so the next curve's points are read in world space.
          resultCode.AppendLine("ucs w ");
        }
        else if (hsIsoline != null)
        {
          // "spl" is written once before the first control point; the last point's Z has a space
          // appended inside the joined text.
          var hscps = hsIsoline.ControlPoints.ToList();
          for (int cpIdx = 0; cpIdx < hscps.Count; cpIdx++)
          {
            if (cpIdx == 0)
            {
              resultCode.AppendLine("spl ");
            }

            if (cpIdx == (hscps.Count - 1))
            {
              resultCode.AppendLine(
                  String.Join(",",
                      hscps[cpIdx].X,
                      hscps[cpIdx].Y,
                      hscps[cpIdx].Z + " "));
            }
            else
            {
              resultCode.AppendLine(
                  String.Join(",",
                      hscps[cpIdx].X,
                      hscps[cpIdx].Y,
                      hscps[cpIdx].Z));
            }
          }
        }
      }
      resultCode.AppendLine("");
      return resultCode.ToString();
    }
    /// <summary>
    /// Writes one 3dpoly command, then each point's coordinates on two consecutive lines; null or
    /// empty input returns an empty string.
    /// </summary>
    public static string toCadCoo(this IList<XYZ> points)
    {
      if (points == null || points.Count == 0)
      {
        return "";
      }

      StringBuilder resultCode = new StringBuilder();
      for (int curveIdx = 0; curveIdx < points.Count; curveIdx++)
      {
        if (curveIdx == 0)
        {
          resultCode.AppendLine("3dpoly");
        }        
        resultCode.AppendLine(
            String.Join(",",
                points[curveIdx].X.ToString(),
                points[curveIdx].Y.ToString(),
                points[curveIdx].Z.ToString()));
        resultCode.AppendLine(
            String.Join(",",
                points[curveIdx].X.ToString(),
                points[curveIdx].Y.ToString(),
                points[curveIdx].Z.ToString()));
      }
      resultCode.AppendLine("");
      return resultCode.ToString();
    }
  }
}
