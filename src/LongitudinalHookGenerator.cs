/*
 * Derives hook-plane normals for the start and end of each longitudinal bar from the host faces
 * the bar is offset from, and stores them in the bar container. The constructor records the host
 * offset from the reinforced-handle constraint and computes normals on the untrimmed curves.
 * ComputeFinalHookNormals is called after trimming: it recomputes the normals, fills any end still
 * lacking one from those initial values, and snaps near-aligned normals to each bar's own plane or
 * line in AdjustHookPlanes. A normal comes from the host-face normal crossed with the bar tangent
 * at that end, and a bar with no matching face takes a neighbour's normal.
 */
namespace RebarMorphedServer
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class LongitudinalHookGenerator
    {
        /// <summary>
        /// Normals computed on the curves before trimming, indexed by bar position;
        /// ComputeFinalHookNormals falls back on them.
        /// </summary>
        private IList<BarHooks> initialHookPlaneNormals;

        public LongitudinalHookGenerator(RebarCurveContainer barGeom, IList<DalbezaFace> HostFaces)
        {
            this.initialHookPlaneNormals = new List<BarHooks>();
            // Tag 0 is the reinforced (host) handle. HostOffset keeps the signed offset of largest
            // magnitude across its targets, e.g. -5 over 3. It must be set before
            // calculateHookPlaneNormals, which matches face distances against its absolute value.
            RebarConstraint constraint = barGeom.CurvesData.GetCustomConstraints().Where<RebarConstraint>(xx => (xx.GetCustomHandleTag() == 0)).FirstOrDefault<RebarConstraint>();
            if (constraint != null)
            {
                int numberOfTargets = constraint.NumberOfTargets;
                for (int i = 0; i < numberOfTargets; i++)
                {
                    double offset;
                    if (ConstraintsUtils.getOffsetFromConstraintAtTarget(barGeom.CurvesData, constraint, i, out offset) && (Math.Abs(offset) > Math.Abs(this.HostOffset)))
                    {
                        this.HostOffset = offset;
                    }
                }
            }
            // Hooks are written back only when normals were found, so with no host faces or bars
            // the container keeps what it had.
            this.initialHookPlaneNormals = this.calculateHookPlaneNormals(barGeom.BarCurves, HostFaces);
            if ((this.initialHookPlaneNormals != null) && (this.initialHookPlaneNormals.Count > 0))
            {
                barGeom.Hooks = this.initialHookPlaneNormals;
            }
        }

        /// <summary>
        /// For each bar it finds a reference: the plane of a multi-curve bar (non-planar bars are
        /// skipped), the plane of a single arc, or the direction of a single line. A start hook
        /// within tolerance of the plane normal or its reverse is snapped to that normal, and only
        /// then is the end hook tested and snapped the same way. For a line, start and end hooks
        /// within tolerance of the same or opposite direction around it are rotated to meet.
        /// hookPlaneNormals is indexed by the bar's position in barGeometry.
        /// </summary>
        private void AdjustHookPlanes(IList<TrimExtendBarInfo> barGeometry, ref IList<BarHooks> hookPlaneNormals)
        {
            foreach (TrimExtendBarInfo info in barGeometry)
            {
                if (info.Bar.Count != 0)
                {
                    XYZ lineDirection = null;
                    Plane plane = null;
                    if (info.Bar.Count > 1)
                    {
                        CurveLoop theCurveLoop = CurveLoop.Create(info.Bar);
                        if (!theCurveLoop.HasPlane())
                        {
                            continue;
                        }
                        plane = theCurveLoop.GetPlane();
                    }
                    else
                    {
                        Arc arc = info.Bar.ElementAt<Curve>(0) as Arc;
                        if (arc != null)
                        {
                            plane = Plane.CreateByNormalAndOrigin(arc.Normal, arc.GetEndPoint(0));
                        }
                        else
                        {
                            Line line = info.Bar.ElementAt<Curve>(0) as Line;
                            if (line != null)
                            {
                                lineDirection = line.Direction;
                            }
                        }
                    }
                    XYZ startHook = hookPlaneNormals[barGeometry.IndexOf(info)].GetHook(0);
                    XYZ endHook = hookPlaneNormals[barGeometry.IndexOf(info)].GetHook(1);
                    if ((startHook != null) && (endHook != null))
                    {
                        double angle = 0.0;
                        // The tolerance is compared directly with angles in radians.
                        double tolerance = DebugModes.GetHookPlaneNormalTolerance();
                        if (plane == null)
                        {
                            if (lineDirection == null)
                            {
                                continue;
                            }
                            angle = startHook.AngleOnPlaneTo(endHook, lineDirection);
                        }
                        else
                        {
                            // Parallel or antiparallel vectors give no usable rotation axis from
                            // their cross product, so those cases are set to 0 or π directly.
                            int parallel = this.vecsAreParallel(startHook, plane.Normal);
                            if (parallel == 0)
                            {
                                angle = startHook.AngleOnPlaneTo(plane.Normal, startHook.CrossProduct(plane.Normal).Normalize());
                            }
                            else
                            {
                                angle = (parallel == 1) ? 0.0 : Math.PI;
                            }
                        }
                        // An angle within tolerance of a full turn is made slightly negative so
                        // the near-normal test below accepts it; e.g. with tolerance 0.1, an angle
                        // of 6.25 becomes about -0.033.
                        if (DoubleUtils.IsLessOrAlmostEqual((Math.Tau - angle) - tolerance, 0.0, 1E-09))
                        {
                            angle -= Math.Tau;
                        }
                        bool nearNormal = DoubleUtils.IsLessOrAlmostEqual(angle - tolerance, 0.0, 1E-09);
                        // nearReversed holds when the angle lies within tolerance of π on either
                        // side, e.g. 3.1 with tolerance 0.1, and selects the negated plane normal.
                        bool nearReversed = DoubleUtils.IsLessOrAlmostEqual(angle, Math.PI + tolerance, 1E-09) && !DoubleUtils.IsLessThan(angle, Math.PI - tolerance, 1E-09);
                        if (nearNormal || nearReversed)
                        {
                            if (plane != null)
                            {
                                XYZ snapped;
                                if (nearReversed)
                                {
                                    snapped = -plane.Normal;
                                }
                                else
                                {
                                    snapped = plane.Normal;
                                }
                                hookPlaneNormals[barGeometry.IndexOf(info)].SetHook(snapped, 0);
                                int parallel = this.vecsAreParallel(endHook, plane.Normal);
                                if (parallel == 0)
                                {
                                    angle = endHook.AngleOnPlaneTo(plane.Normal, endHook.CrossProduct(plane.Normal).Normalize());
                                }
                                else if (parallel == 1)
                                {
                                    angle = 0.0;
                                }
                                else
                                {
                                    angle = Math.PI;
                                }
                                // This wraps to 2π minus the angle, while the start-hook branch
                                // subtracts 2π, so the two branches end with opposite signs.
                                if (DoubleUtils.IsLessOrAlmostEqual((Math.Tau - angle) - tolerance, 0.0, 1E-09))
                                {
                                    angle = Math.Tau - angle;
                                }
                                nearNormal = DoubleUtils.IsLessOrAlmostEqual(angle - tolerance, 0.0, 1E-09);
                                nearReversed = DoubleUtils.IsLessOrAlmostEqual(angle, Math.PI + tolerance, 1E-09) && !DoubleUtils.IsLessThan(angle, Math.PI - tolerance, 1E-09);
                                if (nearNormal || nearReversed)
                                {
                                    if (nearReversed)
                                    {
                                        snapped = -plane.Normal;
                                    }
                                    else
                                    {
                                        snapped = plane.Normal;
                                    }
                                    hookPlaneNormals[barGeometry.IndexOf(info)].SetHook(snapped, 1);
                                }
                            }
                            else
                            {
                                // The start normal rotates by +angle/2 and the end normal by
                                // -angle/2 about the line, so they meet at the bisector.
                                double halfAngle = angle / 2.0;
                                Transform transform = Transform.CreateRotation(lineDirection, halfAngle);
                                startHook = transform.OfVector(startHook);
                                transform = transform.Inverse;
                                endHook = transform.OfVector(endHook);
                                hookPlaneNormals[barGeometry.IndexOf(info)].SetHook(startHook, 0);
                                hookPlaneNormals[barGeometry.IndexOf(info)].SetHook(endHook, 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes two passes over the bars: first for start hooks (parameter 0 on the first curve),
        /// then for end hooks (parameter 1 on the last curve). The first pass creates one BarHooks
        /// per bar, and the second fills the same objects. Returns null when there are no faces or
        /// no bars.
        /// </summary>
        private IList<BarHooks> calculateHookPlaneNormals(List<TrimExtendBarInfo> BarCurves, IList<DalbezaFace> reinfFaces)
        {
            if (((reinfFaces == null) || (reinfFaces.Count == 0)) || ((BarCurves == null) || (BarCurves.Count == 0)))
            {
                return null;
            }
            IList<BarHooks> list = new List<BarHooks>();
            for (int i = 0; i < 2; i++)
            {
                int index = -1;
                int gapStart = -1;
                for (int j = 0; j < BarCurves.Count; j++)
                {
                    BarHooks hooks = (i == 0) ? new BarHooks() : list[j];
                    XYZ normal = null;
                    Curve c = (i == 0) ? BarCurves[j].Bar.First<Curve>() : BarCurves[j].Bar.Last<Curve>();
                    XYZ endPoint = c.GetEndPoint(i);
                    XYZ tangentTrf = c.ComputeDerivatives(i, true).BasisX.Normalize();
                    double distance = double.MaxValue;
                    foreach (DalbezaFace face in reinfFaces)
                    {
                        double faceDistance = double.MaxValue;
                        XYZ direction = computeHookDirection(endPoint, face, tangentTrf, out faceDistance);
                        // A face is accepted when its distance from the end point equals the
                        // absolute host offset within the face's cover distance, and the direction
                        // does not lie along the tangent. The loop does not stop at a match, so a
                        // later accepted face replaces an earlier one.
                        if (((direction != null) && DoubleUtils.AreEqual(faceDistance, Math.Abs(this.HostOffset), face.CoverDistance)) && (!DoubleUtils.AreEqual(tangentTrf.AngleTo(direction), Math.PI, 1E-09) && !DoubleUtils.AreEqual(tangentTrf.AngleTo(direction), 0.0, 1E-09)))
                        {
                            normal = direction.Normalize();
                            distance = faceDistance;
                        }
                    }
                    if (normal == null)
                    {
                        // With no face matching at the end point, the search moves along the bar.
                        normal = CurveUtils.findHookAlongBar(BarCurves[j].Bar, reinfFaces, i, this.HostOffset);
                    }
                    if ((normal != null) && !normal.IsZeroLength())
                    {
                        hooks.SetHook(normal, i);
                        // The bars between the previous found bar and this one had no normal; they
                        // are filled here once the next normal is known.
                        if (gapStart != -1)
                        {
                            if (index == -1)
                            {
                                // With no earlier normal in this pass, every bar of the leading
                                // gap takes this one.
                                while (gapStart < j)
                                {
                                    list[gapStart].SetHook(normal, i);
                                    gapStart++;
                                }
                            }
                            else
                            {
                                // Example: with a gap from bar 2 to bar 5 before the found bar j =
                                // 6, half is 2. Bars 2 and 3 take the earlier normal, and bars 4
                                // and 5 take the new one.
                                int half = (j - gapStart) / 2;
                                while (gapStart < j)
                                {
                                    // For an odd gap the earlier normal takes the extra bar; e.g.
                                    // a gap from 2 to 4 before j = 5 gives half 1, so bars 2 and 3
                                    // take the earlier normal and bar 4 the new one.
                                    if ((j - gapStart) > half)
                                    {
                                        list[gapStart].SetHook(list[index].GetHook(i), i);
                                    }
                                    else
                                    {
                                        list[gapStart].SetHook(normal, i);
                                    }
                                    gapStart++;
                                }
                            }
                            gapStart = -1;
                        }
                        index = j;
                    }
                    else if (gapStart == -1)
                    {
                        gapStart = j;
                    }
                    if (i == 0)
                    {
                        list.Add(hooks);
                    }
                }
                // Trailing bars after the last found one copy its normal; if no bar in the pass
                // found one, every hook for that end stays unset.
                if ((index != (BarCurves.Count - 1)) && (index != -1))
                {
                    while ((index + 1) < BarCurves.Count)
                    {
                        list[index + 1].SetHook(list[index].GetHook(i), i);
                        index++;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Projects the point onto the face and returns the reversed face normal there crossed with
        /// the tangent, a vector perpendicular to both that callers normalize. It returns null with
        /// distance at double.MaxValue when projection gives no result. If computing the normal
        /// throws, it returns null while distance keeps the projected value.
        /// </summary>
        public static XYZ computeHookDirection(XYZ refPointTrf, DalbezaFace faceOrig, XYZ tangentTrf, out double distance)
        {
            distance = double.MaxValue;
            IntersectionResult projResult = null;
            if (faceOrig.ProjectPointOnFace(refPointTrf, out projResult, null) == null)
            {
                return null;
            }
            if (projResult == null)
            {
                return null;
            }
            try
            {
                distance = (projResult?.Distance).Value;
                return faceOrig.ComputeNormal(projResult.UVPoint, null).Negate().CrossProduct(tangentTrf);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Runs after trimming. Normals are recomputed on the trimmed curves, and any end still
        /// without one takes the value from initialHookPlaneNormals at the same bar index.
        /// </summary>
        public void ComputeFinalHookNormals(RebarCurveContainer barGeom, IList<DalbezaFace> HostFaces)
        {
            IList<BarHooks> first = this.calculateHookPlaneNormals(barGeom.BarCurves, HostFaces) ?? new List<BarHooks>();
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < first.Count; i++)
                {
                    if (first[i].GetHook(j) == null)
                    {
                        first[i].SetHook(this.initialHookPlaneNormals[i].GetHook(j), j);
                    }
                }
            }
            // With no normals now, for want of host faces or bars, those from before trimming are
            // used; with none then either, the hooks stay as they are.
            if ((first.Count == 0) && (this.initialHookPlaneNormals != null))
            {
                first = new List<BarHooks>(this.initialHookPlaneNormals);
            }
            if ((first != null) && (first.Count != 0))
            {
                // Adjustment runs on the merged list before it is stored, so the container
                // receives the snapped normals.
                this.AdjustHookPlanes(barGeom.BarCurves, ref first);
                barGeom.Hooks = first;
            }
        }

        /// <summary>
        /// Returns 1 for parallel, -1 for antiparallel and 0 otherwise, including when either
        /// vector is shorter than the tolerance. The squared cosine dot²/(|a|²|b|²) is compared
        /// with 1 - eps² so no square roots are needed. Example: a = (1,0,0) and b = (-2,0,0) give
        /// dot -2 and cosine² (-2/1)(-2/4) = 1, so the result is -1.
        /// </summary>
        private int vecsAreParallel(XYZ a, XYZ b)
        {
            double aSquared;
            double bSquared;
            double toleranceSquared = DoubleUtils.GetTolerance() * DoubleUtils.GetTolerance();
            if (((aSquared = a.DotProduct(a)) < toleranceSquared) || ((bSquared = b.DotProduct(b)) < toleranceSquared))
            {
                return 0;
            }
            double dot = a.DotProduct(b);
            double cosineSquared = (dot / aSquared) * (dot / bSquared);
            if (cosineSquared < (1.0 - (DoubleUtils.GetRevitAngleEps() * DoubleUtils.GetRevitAngleEps())))
            {
                return 0;
            }
            if (!(dot > 0.0))
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Signed offset of largest magnitude among the host constraint's targets; 0 when there is
        /// no such constraint.
        /// </summary>
        public double HostOffset { get; set; }
    }
}
