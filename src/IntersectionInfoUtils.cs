/*
 * Extension helpers treat a list of IntersectionInfo as one chained path made of each item's
 * CurveTrf. GetTotalLenght sums the segments' approximate lengths, and Evaluate uses that total to
 * turn a 0–1 parameter into a point on the matching segment, tagged with that segment's FirstFace.
 * GetReversedCurves flips both the list order and each item's curves, and removeDuplicateCurves
 * prunes repeated CurveTrf entries in place.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using RebarMorphedServer;

namespace RebarMorphedServer
{
    public static class IntersectionInfoUtils
    {
        /// <summary>
        /// 从动态交点列表中提取曲线，并返回一个曲线列表
        /// </summary>
        /// <param name="intersections"></param>
        /// <returns></returns>
        public static List<Curve> GetCurves(this List<IntersectionInfo> intersections)
        {
            // Null or empty input yields null rather than an empty list, so callers must check
            // before iterating.
            if (intersections == null || intersections.Count == 0)
                return null;
            List<Curve> curves = new List<Curve>();
            foreach (IntersectionInfo inter in intersections)
            {
                curves.Add(inter.CurveTrf);
            }
            return curves;
        }

        /// <summary>
        /// 根据参数计算实际长度上的点
        /// </summary>
        /// <param name="curveList"></param>
        /// <param name="parameter"></param>
        /// <param name="totalLenght"></param>
        /// <returns></returns>
        public static PointOnBar Evaluate(this List<IntersectionInfo> curveList, double parameter, double totalLenght)
        {
            // Target arc length along the chain; e.g. segments 2 and 3 long, total 5, parameter
            // 0.5 gives 2.5: the first segment ends at 2 and the second spans 2–5, so the point
            // lies at 0.5/3 ≈ 0.167 of the second curve.
            double length = totalLenght * parameter;
            double l = 0;

            foreach (IntersectionInfo iInfo in curveList)
            {
                // Strict comparison: a target equal to the total (parameter 1) matches no segment
                // and falls through to null, as does an empty list.
                if ((l + iInfo.CurveTrf.ApproximateLength) > length)
                {
                    double newL = length - l;
                    // Local parameter within this segment, in the 0–1 range because Evaluate is
                    // called with normalized set to true.
                    double newPar = newL / iInfo.CurveTrf.ApproximateLength;
                    return new PointOnBar { XYZ = iInfo.CurveTrf.Evaluate(newPar, true), DalbezaFace = iInfo.FirstFace };
                }
                l += iInfo.CurveTrf.ApproximateLength;
            }
            return null;
        }
        /// <summary>
        /// 获取所有曲线的总长度
        /// </summary>
        /// <param name="curves"></param>
        /// <returns></returns>
        public static double GetTotalLenght(this List<IntersectionInfo> curves)
        {
            if (curves == null)
                return 0;

            return curves.Sum(x => x.CurveTrf.ApproximateLength);
        }

        public static List<IntersectionInfo> GetReversedCurves(this List<IntersectionInfo> intersectionInfoList)
        {
            List<IntersectionInfo> resultInfoList = new List<IntersectionInfo>();
            foreach (IntersectionInfo info in intersectionInfoList)
            {
                // The items are modified in place, so the caller's IntersectionInfo objects are
                // reversed too; inserting each one at index 0 reverses the list order.
                info.CurveTrf = info.CurveTrf.CreateReversed();
                info.OriginalIntersectionTrf = info.OriginalIntersectionTrf.CreateReversed();

                resultInfoList.Insert(0, info);
            }

            return resultInfoList;
        }
        public static void removeDuplicateCurves(ref List<IntersectionInfo> intersectionInfoList)
        {
            for (int i = 0; i < intersectionInfoList.Count; i++)
            {
                for (int j = i + 1; j < intersectionInfoList.Count; j++)
                {
                    // Compares every later item against item i, so the earliest of each matching
                    // group is kept.
                    if (CurveUtils.IsTheSameAs(intersectionInfoList[i].CurveTrf, intersectionInfoList[j].CurveTrf))
                    {
                        intersectionInfoList.RemoveAt(j);
                        // Step back because RemoveAt shifts the next item into slot j, which must
                        // still be checked.
                        j--;
                    }
                }
            }
        }
    }

}
