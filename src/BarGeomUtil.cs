using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RebarMorphedServer
{
    internal static class BarGeomUtil
    {
        /// <summary>
        /// Stores the rebar's bars as they were before this regeneration, or null for a new rebar.
        /// </summary>
        public static void KeepDirectionForFirstBar(RebarCurvesData data, ref IList<IList<Curve>> oldBar)
        {
            RebarUpdateCurvesData updateData = data.GetRebarUpdateCurvesData();
            int count = updateData.GetNumberOfBars();
            if (count == 0)
            {
                oldBar = null;
                return;
            }
            oldBar = new List<IList<Curve>>();
            for (int i = 0; i < count; i++)
            {
                oldBar.Add(updateData.GetBarGeometry(i));
            }
        }

        /// <summary>
        /// Returns 1 for parallel, -1 for antiparallel, and 0 otherwise or when either vector is
        /// near zero length.
        /// </summary>
        public static int vecsAreParallel(XYZ a, XYZ b)
        {
            double minLength = DoubleUtils.GetTolerance() * DoubleUtils.GetTolerance();
            double aa = a.DotProduct(a);
            double bb = b.DotProduct(b);
            if (aa < minLength || bb < minLength)
            {
                return 0;
            }
            double ab = a.DotProduct(b);
            if ((ab / aa) * (ab / bb) < 1.0 - DoubleUtils.GetRevitAngleEps() * DoubleUtils.GetRevitAngleEps())
            {
                return 0;
            }
            return (ab > 0.0) ? 1 : -1;
        }

        /// <summary>
        /// Reverses the bar when it runs against the reference: against its end points for an open
        /// reference, against its tangent at the nearest point for a closed one. True when the bar
        /// was reversed.
        /// </summary>
        public static bool AlignBars(List<IntersectionInfo> reference, ref List<IntersectionInfo> bar)
        {
            bool reverse;
            if (isClosedLoop(reference))
            {
                XYZ tangent = null;
                XYZ middle = DalbezaCurveUtils.Evaluate(bar.GetCurves(), 0.5, ref tangent);
                IntersectionResult nearest = null;
                Curve nearestCurve = null;
                foreach (IntersectionInfo info in reference)
                {
                    IntersectionResult result = info.CurveTrf.Project(middle);
                    if (nearest == null || result.Distance < nearest.Distance)
                    {
                        nearest = result;
                        nearestCurve = info.CurveTrf;
                    }
                }
                reverse = nearestCurve.ComputeDerivatives(nearest.Parameter, false).BasisX.DotProduct(tangent) < 0;
            }
            else
            {
                XYZ refStart = reference[0].CurveTrf.GetEndPoint(0);
                XYZ refEnd = reference[reference.Count - 1].CurveTrf.GetEndPoint(1);
                XYZ start = bar[0].CurveTrf.GetEndPoint(0);
                XYZ end = bar[bar.Count - 1].CurveTrf.GetEndPoint(1);
                reverse = start.DistanceTo(refEnd) + end.DistanceTo(refStart) < start.DistanceTo(refStart) + end.DistanceTo(refEnd);
            }
            if (reverse)
            {
                bar = bar.GetReversedCurves();
            }
            return reverse;
        }

        public static bool isClosedLoop(List<IntersectionInfo> loop)
        {
            return loop[0].CurveTrf.GetEndPoint(0).IsAlmostEqualTo(loop[loop.Count - 1].CurveTrf.GetEndPoint(1));
        }

        /// <summary>
        /// The chain passed through the rebar validator one piece at a time, each resulting curve
        /// keeping the faces of its piece; null when the validator refuses a piece.
        /// </summary>
        public static List<IntersectionInfo> GetAproximatedCurves(RebarCurvesData data, List<IntersectionInfo> curves)
        {
            List<IntersectionInfo> result = new List<IntersectionInfo>();
            try
            {
                foreach (IntersectionInfo info in curves)
                {
                    if (data.AddBarGeometry(new List<Curve> { info.CurveTrf }) != RebarFreeFormValidationResult.Success)
                    {
                        return null;
                    }
                    IList<Curve> approximated = data.GetAddedBarGeometry(0);
                    data.ClearAllAddedBarGeometry();
                    foreach (Curve curve in approximated)
                    {
                        result.Add(new IntersectionInfo(info) { CurveTrf = curve });
                    }
                }
            }
            catch
            {
                data.ClearAllAddedBarGeometry();
                return null;
            }
            return result;
        }

        /// <summary>
        /// The loops of the plane that the untrimmed path crosses, in loop order. The closest index
        /// points into that list: the main loop when the path crosses it, else the loop nearest the
        /// plane origin. True when the path crosses more than one loop.
        /// </summary>
        public static bool MultiplePathIntersections(Plane cuttingPlane, List<Curve> path, List<List<IntersectionInfo>> loops, int mainIndex, out List<int> loopsIntersectingPath, out int closestIntersectingIndex)
        {
            List<XYZ> crossings = new List<XYZ>();
            foreach (Curve curve in path)
            {
                List<XYZ> points = DalbezaCurveUtils.IntersectWithCurve(cuttingPlane, curve, DoubleUtils.GetTolerance());
                if (points != null)
                {
                    crossings.AddRange(points);
                }
            }
            loopsIntersectingPath = new List<int>();
            for (int i = 0; i < loops.Count; i++)
            {
                if (crossings.Any(point => DistanceTo(loops[i], point) < DoubleUtils.GetDistToFaceTolerance()))
                {
                    loopsIntersectingPath.Add(i);
                }
            }
            closestIntersectingIndex = loopsIntersectingPath.IndexOf(mainIndex);
            if (closestIntersectingIndex < 0 && loopsIntersectingPath.Count > 0)
            {
                List<int> onPath = loopsIntersectingPath;
                closestIntersectingIndex = Enumerable.Range(0, onPath.Count).OrderBy(k => DistanceTo(loops[onPath[k]], cuttingPlane.Origin)).First();
            }
            return loopsIntersectingPath.Count > 1;
        }

        /// <summary>
        /// Joins two open chains of one plane into one closed stirrup: the main chain as it runs,
        /// a straight piece from its end to the nearer end of the other chain, the other chain from
        /// there, and a straight piece back to the main start, each with the cover of the chain
        /// it leaves. False, leaving the bar alone, when the loops cannot make a convex stirrup;
        /// more than two loops also set a message.
        /// </summary>
        public static bool StitchMultipleLoops(RebarCurvesData data, ref BarData barData, List<List<IntersectionInfo>> loops, int mainIndex)
        {
            if (loops.Count > 2)
            {
                data.GetRebarUpdateCurvesData().ErrorMessage = Properties.Resources.string_more_loops_for_rebar;
                return false;
            }
            if (loops.Count < 2 || loops.Any(isClosedLoop))
            {
                return false;
            }
            List<LoopEnd> order = Enumerable.Range(0, loops.Count)
                .Select(i => new LoopEnd(i, 0, loops[i][0].CurveTrf.GetEndPoint(0)))
                .OrderBy(end => end.ShouldBeFirst(mainIndex) ? 0 : 1)
                .ToList();
            List<List<IntersectionInfo>> chains = new List<List<IntersectionInfo>>();
            foreach (LoopEnd end in order)
            {
                List<IntersectionInfo> loop = loops[end.LoopIdx];
                if (chains.Count > 0)
                {
                    List<IntersectionInfo> previous = chains[chains.Count - 1];
                    XYZ exit = previous[previous.Count - 1].CurveTrf.GetEndPoint(1);
                    if (exit.DistanceTo(loop[loop.Count - 1].CurveTrf.GetEndPoint(1)) < exit.DistanceTo(end.Point))
                    {
                        end.FlipEnd();
                    }
                    List<IntersectionInfo> copy = loop.Select(info => new IntersectionInfo(info)).ToList();
                    loop = end.WasFlipped ? copy.GetReversedCurves() : copy;
                }
                chains.Add(loop);
            }
            XYZ normal = ChainNormal(chains.SelectMany(chain => chain).Select(info => info.CurveTrf));
            if (normal == null)
            {
                return false;
            }
            List<IntersectionInfo> stirrup = new List<IntersectionInfo>();
            foreach (List<IntersectionInfo> chain in chains)
            {
                if (stirrup.Count > 0)
                {
                    AddJoin(stirrup, chain[0], normal);
                }
                stirrup.AddRange(chain);
            }
            AddJoin(stirrup, stirrup[0], normal);
            return SetConvexStirrup(data, ref barData, stirrup);
        }

        /// <summary>
        /// Closes one open chain into a stirrup: where the line on from one end meets the chain,
        /// that end is extended to the meeting point and the chain beyond it cut away; otherwise,
        /// with the ShouldCloseLoops setting on, a straight piece joins the two ends. False leaves
        /// the chain open.
        /// </summary>
        public static bool StitchSingleLoop(RebarCurvesData data, ref BarData barData, List<IntersectionInfo> loop)
        {
            if (isClosedLoop(loop))
            {
                barData.barSegments = loop;
                return true;
            }
            double barDiameter = data.GetRebarUpdateCurvesData().BarDiameter;
            double reach = 2.0 * loop.Sum(info => info.CurveTrf.Length);
            for (int iEnd = 0; iEnd < 2; iEnd++)
            {
                Curve endCurve = (iEnd == 0) ? loop[0].CurveTrf : loop[loop.Count - 1].CurveTrf;
                XYZ point = endCurve.GetEndPoint(iEnd);
                XYZ outward = endCurve.ComputeDerivatives(iEnd, true).BasisX.Normalize() * ((iEnd == 0) ? -1.0 : 1.0);
                SelfIntersectStirrup stirrup = new SelfIntersectStirrup(loop, iEnd, Line.CreateBound(point, point + outward * reach), barDiameter);
                if (stirrup.isValid())
                {
                    List<IntersectionInfo> approximated = GetAproximatedCurves(data, stirrup.Bar);
                    if (approximated != null)
                    {
                        barData.barSegments = approximated;
                        return true;
                    }
                }
            }
            if (!DebugModes.shouldCloseLoops())
            {
                return false;
            }
            XYZ normal = ChainNormal(loop.Select(info => info.CurveTrf));
            if (normal == null)
            {
                return false;
            }
            List<IntersectionInfo> closed = new List<IntersectionInfo>(loop);
            AddJoin(closed, closed[0], normal);
            return SetConvexStirrup(data, ref barData, closed);
        }

        /// <summary>
        /// Makes the stirrup the bar's segments, approximated, when it is convex.
        /// </summary>
        private static bool SetConvexStirrup(RebarCurvesData data, ref BarData barData, List<IntersectionInfo> stirrup)
        {
            if (!IsStirrupConvex(stirrup))
            {
                return false;
            }
            List<IntersectionInfo> approximated = GetAproximatedCurves(data, stirrup);
            if (approximated == null)
            {
                return false;
            }
            barData.barSegments = approximated;
            return true;
        }

        /// <summary>
        /// Where the ray from end iEnd first meets another piece of the bar: the point nearest the
        /// end and the index of the piece. The end piece, and with excludeNeighbours its neighbour,
        /// are not tested. False when the ray meets nothing.
        /// </summary>
        public static bool FindSelfIntersection(List<IntersectionInfo> bar, int iEnd, Curve ray, bool excludeNeighbours, out XYZ ptSelfInt, out int iCurveSeg)
        {
            ptSelfInt = null;
            iCurveSeg = -1;
            XYZ normal = ChainNormal(bar.Select(info => info.CurveTrf));
            if (normal == null)
            {
                return false;
            }
            XYZ origin = ray.GetEndPoint(0);
            XYZ direction = (ray.GetEndPoint(1) - origin).Normalize();
            Plane rayPlane = Plane.CreateByNormalAndOrigin(direction.CrossProduct(normal), origin);
            int iLast = (iEnd == 0) ? 0 : bar.Count - 1;
            int neighbour = (iEnd == 0) ? 1 : bar.Count - 2;
            double best = double.MaxValue;
            for (int k = 0; k < bar.Count; k++)
            {
                if (k == iLast || (excludeNeighbours && k == neighbour))
                {
                    continue;
                }
                List<XYZ> hits = DalbezaCurveUtils.IntersectWithCurve(rayPlane, bar[k].CurveTrf, DoubleUtils.GetTolerance());
                foreach (XYZ hit in hits ?? new List<XYZ>())
                {
                    double along = (hit - origin).DotProduct(direction);
                    if (along >= -DoubleUtils.GetTolerance() && along <= ray.Length && along < best)
                    {
                        best = along;
                        ptSelfInt = hit;
                        iCurveSeg = k;
                    }
                }
            }
            return ptSelfInt != null;
        }

        /// <summary>
        /// Extends end iEnd of the bar to the point: a straight end piece is lengthened when the
        /// point lies ahead of it, otherwise a straight piece is added (moving the segment index on
        /// when it goes in front). The stirrup is closed exactly, so no lap is added for the bar
        /// diameter.
        /// </summary>
        public static bool DoExtend(List<IntersectionInfo> bar, Curve curve, XYZ point, int iEnd, double barDiam, ref int iCurveSeg)
        {
            XYZ end = curve.GetEndPoint(iEnd);
            if (end.IsAlmostEqualTo(point))
            {
                return true;
            }
            int index = (iEnd == 0) ? 0 : bar.Count - 1;
            XYZ outward = curve.ComputeDerivatives(iEnd, true).BasisX.Normalize() * ((iEnd == 0) ? -1.0 : 1.0);
            bool ahead = (point - end).Normalize().IsAlmostEqualTo(outward);
            if (curve is Line && ahead)
            {
                Curve longer = (iEnd == 0) ? Line.CreateBound(point, curve.GetEndPoint(1)) : Line.CreateBound(curve.GetEndPoint(0), point);
                bar[index] = new IntersectionInfo(bar[index]) { CurveTrf = longer, OriginalIntersectionTrf = longer };
                return true;
            }
            if (end.DistanceTo(point) < DoubleUtils.ShortCurveLenghtTollerance)
            {
                return false;
            }
            Curve piece = (iEnd == 0) ? Line.CreateBound(point, end) : Line.CreateBound(end, point);
            IntersectionInfo added = new IntersectionInfo(bar[index]) { CurveTrf = piece, OriginalIntersectionTrf = piece };
            if (iEnd == 0)
            {
                bar.Insert(0, added);
                iCurveSeg++;
            }
            else
            {
                bar.Add(added);
            }
            return true;
        }

        /// <summary>
        /// Removes the pieces between end iEnd and piece idx, so that idx becomes the end piece.
        /// </summary>
        public static void RemoveToIdx(List<IntersectionInfo> bar, int idx, int iEnd)
        {
            if (iEnd == 0)
            {
                bar.RemoveRange(0, idx);
            }
            else
            {
                bar.RemoveRange(idx + 1, bar.Count - idx - 1);
            }
        }

        /// <summary>
        /// Cuts the end piece at end iEnd at the point, keeping the part towards the rest of the
        /// bar. False when the point is not on the piece.
        /// </summary>
        public static bool DoTrim(List<IntersectionInfo> bar, Curve curve, XYZ point, int iEnd, double barDiam)
        {
            IntersectionResult foot = curve.Project(point);
            if (foot == null || foot.Distance > DoubleUtils.GetDistToFaceTolerance())
            {
                return false;
            }
            int index = (iEnd == 0) ? 0 : bar.Count - 1;
            double from = (iEnd == 0) ? foot.Parameter : curve.GetEndParameter(0);
            double to = (iEnd == 0) ? curve.GetEndParameter(1) : foot.Parameter;
            if ((to - from) * curve.Length / (curve.GetEndParameter(1) - curve.GetEndParameter(0)) < DoubleUtils.ShortCurveLenghtTollerance)
            {
                bar.RemoveAt(index);
                return bar.Count > 0;
            }
            Curve piece = curve.MakeBound(from, to);
            bar[index] = new IntersectionInfo(bar[index]) { CurveTrf = piece, OriginalIntersectionTrf = piece };
            return true;
        }

        /// <summary>
        /// True when the bar is closed and turns one way only, once round.
        /// </summary>
        public static bool IsStirrupConvex(List<IntersectionInfo> bar)
        {
            if (bar.Count == 0 || !isClosedLoop(bar))
            {
                return false;
            }
            XYZ normal = ChainNormal(bar.Select(info => info.CurveTrf));
            if (normal == null)
            {
                return false;
            }
            List<XYZ> points = new List<XYZ>();
            foreach (IntersectionInfo info in bar)
            {
                IList<XYZ> tessellated = info.CurveTrf.Tessellate();
                points.AddRange(tessellated.Take(tessellated.Count - 1));
            }
            List<XYZ> directions = points.Select((p, i) => points[(i + 1) % points.Count] - p)
                .Where(d => d.GetLength() > DoubleUtils.GetTolerance())
                .Select(d => d.Normalize())
                .ToList();
            double total = 0.0;
            int sign = 0;
            for (int i = 0; i < directions.Count; i++)
            {
                XYZ a = directions[i], b = directions[(i + 1) % directions.Count];
                double turn = Math.Atan2(a.CrossProduct(b).DotProduct(normal), a.DotProduct(b));
                if (Math.Abs(turn) < DoubleUtils.GetRevitAngleEps())
                {
                    continue;
                }
                if (Math.Abs(turn) > Math.PI - DoubleUtils.GetRevitAngleEps() || (sign != 0 && Math.Sign(turn) != sign))
                {
                    return false;
                }
                sign = Math.Sign(turn);
                total += turn;
            }
            return DoubleUtils.AreEqual(Math.Abs(total), 2.0 * Math.PI, 0.01);
        }

        /// <summary>
        /// A straight piece from the end of the chain to the point where the next piece starts;
        /// none when the two already meet. It lies on a face made for it, square to the bar plane
        /// and facing out of the loop that winds about the normal, with the cover of the face the
        /// chain leaves, so that it is offset and hooked like the pieces on host faces.
        /// </summary>
        private static void AddJoin(List<IntersectionInfo> chain, IntersectionInfo next, XYZ loopNormal)
        {
            IntersectionInfo last = chain[chain.Count - 1];
            XYZ from = last.CurveTrf.GetEndPoint(1), to = next.CurveTrf.GetEndPoint(0);
            if (from.IsAlmostEqualTo(to))
            {
                return;
            }
            Curve join = Line.CreateBound(from, to);
            DalbezaFace face = new DalbezaFace(PlanarFace.CreatePolygon(new[] { from, to, to + loopNormal, from + loopNormal }))
            {
                Offset = last.FirstFace.Offset
            };
            chain.Add(new IntersectionInfo(face, last.SecondFace, join) { AlternateFace = next.FirstFace });
        }

        private static double DistanceTo(List<IntersectionInfo> loop, XYZ point)
        {
            return loop.Min(info => info.CurveTrf.Project(point).Distance);
        }

        /// <summary>
        /// The unit normal of the plane of a chain of curves, from the area its points enclose, or
        /// null when they lie on a line.
        /// </summary>
        private static XYZ ChainNormal(IEnumerable<Curve> curves)
        {
            List<XYZ> points = curves.SelectMany(curve => curve.Tessellate()).ToList();
            XYZ sum = XYZ.Zero;
            for (int i = 0; i < points.Count; i++)
            {
                sum = sum + (points[i] - points[0]).CrossProduct(points[(i + 1) % points.Count] - points[0]);
            }
            return (sum.GetLength() < DoubleUtils.GetTolerance()) ? null : sum.Normalize();
        }
    }
}
