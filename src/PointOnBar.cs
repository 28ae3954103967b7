/*
 * Pairs a point on a bar path with the DalbezaFace it came from, so the point can later be
 * projected onto that face; TesselateIntersection builds a series of such points from one
 * intersection's curve.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RebarMorphedServer
{
    public class PointOnBar
    {
        /// <summary>
        /// 表示变换后的坐标点，并不在初始面上
        /// </summary>
        public XYZ XYZ { get; set; }
        /// <summary>
        /// 按道理说，点应该在FirstFace上
        /// </summary>
        public DalbezaFace DalbezaFace { get; set; }
        /// <summary>
        /// 将XYZ投影到初始面FirstFace上
        /// </summary>
        /// <param name="normalTrf"></param>
        /// <returns></returns>
        public XYZ ProjectOnSurface(out XYZ normalTrf)
        {
            // Throws if DalbezaFace was never set.
            return DalbezaFace.ProjectPointOnSurface(XYZ, out normalTrf);
        }


        public static List<PointOnBar> TesselateIntersection(IntersectionInfo iInfo, int numberOfPoints)
        {
            List<PointOnBar> tessPoints = new List<PointOnBar>();

            // Only the transformed curve is sampled; numberOfPoints is passed straight through to
            // CustomTessellate.
            var tessC = DalbezaCurveUtils.CustomTessellate(new List<Autodesk.Revit.DB.Curve> { iInfo.CurveTrf }, numberOfPoints);

            foreach (XYZ point in tessC)
            {
                PointOnBar pointOnBar = new PointOnBar();
                // Every sampled point shares the intersection's single FirstFace reference.
                pointOnBar.DalbezaFace = iInfo.FirstFace;
                pointOnBar.XYZ = point;
                tessPoints.Add(pointOnBar);
            }

            return tessPoints;
        }


    }
}
