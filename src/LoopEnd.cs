using System;
using System.Collections.Generic;

namespace RebarMorphedServer
{
 public class LoopEnd
  {

  public int LoopIdx = -1; //the index of the loop
  public int endIdx = -1; //0 is the beginning of the polyline --1 is the end
  public double Angle;
  public Autodesk.Revit.DB.XYZ Point; //We will need an extra coordinate for guiding the cases of sa3_lfal
  public bool WasFlipped = false;
      public LoopEnd(int lIdx, int iEnd, double angl)
    {
      LoopIdx = lIdx;
      endIdx = iEnd;
      Angle = angl;
    }
      public LoopEnd(int lIdx, int iEnd, Autodesk.Revit.DB.XYZ point)
      {
          LoopIdx = lIdx;
          endIdx = iEnd;
          Point = point;
      }
      public void FlipEnd()
    {
      // Any value other than 0 becomes 0, so only 0 and 1 are expected.
      endIdx = (endIdx == 0) ? 1 : 0;
      WasFlipped = true;
    }

    public bool ShouldBeFirst(int mainLoop)
    {
      return LoopIdx == mainLoop;
    }

 }
  public class SelfIntersectStirrup
  {
    public List<IntersectionInfo> Bar;
    bool bIsValid;

    public SelfIntersectStirrup(IList<IntersectionInfo> inputBar, int iEnd, Autodesk.Revit.DB.Curve ray, double barDiam)
    {
      // The constructor works on a copy, so inputBar is never changed.
      Bar = new List<IntersectionInfo>(inputBar);
      // iThis is the opposite end from iEnd, so one end is extended and the other is trimmed.
      int iThis = (iEnd == 0) ? 1 : 0;

      //find self-intersection point and curve segment index
      Autodesk.Revit.DB.XYZ ptSelfInt;
      int iCurveSeg;
      // If no self-intersection is found, the constructor returns early and bIsValid keeps its
      // default of false.
      if (!BarGeomUtil.FindSelfIntersection(Bar, iEnd, ray, true, out ptSelfInt, out iCurveSeg)) return; //if this is a rectangle

      int iLast = (iEnd == 0) ? 0 : Bar.Count - 1;
      // The extension goes to the self-intersection point and may move iCurveSeg, so the segment
      // removal below uses the updated index.
      if (!BarGeomUtil.DoExtend(Bar, Bar[iLast].CurveTrf, ptSelfInt, iEnd, barDiam, ref iCurveSeg)) return; //if the extension failed

      //truncate previous extension first
      BarGeomUtil.RemoveToIdx(Bar, iCurveSeg, iThis);

      // iLast is computed again because the removal changed Bar.Count.
      iLast = (iThis == 0) ? 0 : Bar.Count - 1;
      // The trim runs after the extension, at the same self-intersection point.
      if (!BarGeomUtil.DoTrim(Bar, Bar[iLast].CurveTrf, ptSelfInt, iThis, barDiam)) return; //if the trim failed

      // The bar is valid only if every step succeeded and the resulting stirrup is convex.
      bIsValid = BarGeomUtil.IsStirrupConvex(Bar);
    }

    public bool isValid()
    {
      return bIsValid;
    }

  }

  public class InvalidTrimExtendFaceException : Exception
  {
    public InvalidTrimExtendFaceException()
    {
    }

    public InvalidTrimExtendFaceException(string message)
      : base(message)
    {
    }

    public InvalidTrimExtendFaceException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }

  public class DirectionExceptionForSwitchinFaces : Exception
  {
    public DirectionExceptionForSwitchinFaces()
    {
    }

  }

  public class DirectionExceptionForFirstStep : Exception
  {
    public DirectionExceptionForFirstStep()
    {
    }

  }
}
