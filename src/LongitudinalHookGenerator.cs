namespace RebarMorphedServer
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Orients the hook plane normals at each bar end, one normal for the start and one for the
    /// end. The normals come from the host faces nearest each end.
    /// </summary>
    internal class LongitudinalHookGenerator
    {
        private IList<BarHooks> initialHookPlaneNormals;

        public LongitudinalHookGenerator(RebarCurveContainer barGeom, IList<DalbezaFace> HostFaces)
        {
            this.initialHookPlaneNormals = new List<BarHooks>();
            // HostOffset keeps the target offset with the largest absolute value from the
            // host-surface constraint, which has handle tag 0. It stays 0 if there is no such
            // constraint.
            RebarConstraint constraint = barGeom.CurvesData.GetCustomConstraints().Where<RebarConstraint>(xx => (xx.GetCustomHandleTag() == 0)).FirstOrDefault<RebarConstraint>();
            if (constraint != null)
            {
                int numberOfTargets = constraint.NumberOfTargets;
                for (int i = 0; i < numberOfTargets; i++)
                {
                    double num3;
                    if (ConstraintsUtils.getOffsetFromConstraintAtTarget(barGeom.CurvesData, constraint, i, out num3) && (Math.Abs(num3) > Math.Abs(this.HostOffset)))
                    {
                        this.HostOffset = num3;
                    }
                }
            }
            this.initialHookPlaneNormals = this.calculateHookPlaneNormals(barGeom.BarCurves, HostFaces);
            if ((this.initialHookPlaneNormals != null) && (this.initialHookPlaneNormals.Count > 0))
            {
                // Hooks are only replaced when at least one bar produced normals, so existing
                // hooks survive an empty result.
                barGeom.Hooks = this.initialHookPlaneNormals;
            }
        }

        /// <summary>
        /// For a bar that lies in a plane, this snaps each hook normal to plus or minus the plane
        /// normal when it is within the tolerance of either one. For a single straight line, a
        /// start and end normal that are almost aligned are rotated half way toward each other
        /// about the line. Bars that are not planar and not a line are left alone.
        /// </summary>
        private void AdjustHookPlanes(IList<TrimExtendBarInfo> barGeometry, ref IList<BarHooks> hookPlaneNormals)
        {
            foreach (TrimExtendBarInfo info in barGeometry)
            {
                if (info.Bar.Count != 0)
                {
                    XYZ xyz = null;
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
                                xyz = line.Direction;
                            }
                        }
                    }
                    // hookPlaneNormals is indexed by the bar's position in barGeometry. Both lists
                    // must have the same length and order.
                    XYZ hook = hookPlaneNormals[barGeometry.IndexOf(info)].GetHook(0);
                    XYZ normal = hookPlaneNormals[barGeometry.IndexOf(info)].GetHook(1);
                    if ((hook != null) && (normal != null))
                    {
                        double x = 0.0;
                        double num2 = DebugModes.GetHookPlaneNormalTolerance();
                        if (plane == null)
                        {
                            if (xyz == null)
                            {
                                continue;
                            }
                            x = hook.AngleOnPlaneTo(normal, xyz);
                        }
                        else
                        {
                            int num4 = this.vecsAreParallel(hook, plane.Normal);
                            if (num4 == 0)
                            {
                                x = hook.AngleOnPlaneTo(plane.Normal, hook.CrossProduct(plane.Normal).Normalize());
                            }
                            else
                            {
                                x = (num4 == 1) ? 0.0 : 3.1415926535897931;
                            }
                        }
                        // Angles within the tolerance of 2π are wrapped to near zero, so, with a
                        // 0.1 tolerance, 6.25 rad is treated as a small angle.
                        if (DoubleUtils.IsLessOrAlmostEqual((6.2831853071795862 - x) - num2, 0.0, 1E-09))
                        {
                            x -= 6.2831853071795862;
                        }
                        bool flag = DoubleUtils.IsLessOrAlmostEqual(x - num2, 0.0, 1E-09);
                        bool flag2 = DoubleUtils.IsLessOrAlmostEqual(x, 3.1415926535897931 + num2, 1E-09) && !DoubleUtils.IsLessThan(x, 3.1415926535897931 - num2, 1E-09);
                        if (flag || flag2)
                        {
                            if (plane != null)
                            {
                                XYZ normal2;
                                if (flag2)
                                {
                                    normal2 = -plane.Normal;
                                }
                                else
                                {
                                    normal2 = plane.Normal;
                                }
                                hookPlaneNormals[barGeometry.IndexOf(info)].SetHook(normal2, 0);
                                int num5 = this.vecsAreParallel(normal, plane.Normal);
                                if (num5 == 0)
                                {
                                    x = normal.AngleOnPlaneTo(plane.Normal, normal.CrossProduct(plane.Normal).Normalize());
                                }
                                else if (num5 == 1)
                                {
                                    x = 0.0;
                                }
                                else
                                {
                                    x = 3.1415926535897931;
                                }
                                // This wraps to 2π minus x, while the start-hook branch subtracts
                                // 2π, so the two branches end with opposite signs for x.
                                if (DoubleUtils.IsLessOrAlmostEqual((6.2831853071795862 - x) - num2, 0.0, 1E-09))
                                {
                                    x = 6.2831853071795862 - x;
                                }
                                flag = DoubleUtils.IsLessOrAlmostEqual(x - num2, 0.0, 1E-09);
                                flag2 = DoubleUtils.IsLessOrAlmostEqual(x, 3.1415926535897931 + num2, 1E-09) && !DoubleUtils.IsLessThan(x, 3.1415926535897931 - num2, 1E-09);
                                if (flag || flag2)
                                {
                                    if (flag2)
                                    {
                                        normal2 = -plane.Normal;
                                    }
                                    else
                                    {
                                        normal2 = plane.Normal;
                                    }
                                    hookPlaneNormals[barGeometry.IndexOf(info)].SetHook(normal2, 1);
                                }
                            }
                            else
                            {
                                // The start normal rotates by +x/2 and the end normal by -x/2
                                // about the line, so they meet at the bisector.
                                double d = x / 2.0;
                                Transform transform = Transform.CreateRotation(xyz, d);
                                hook = transform.OfVector(hook);
                                transform = transform.Inverse;
                                normal = transform.OfVector(normal);
                                hookPlaneNormals[barGeometry.IndexOf(info)].SetHook(hook, 0);
                                hookPlaneNormals[barGeometry.IndexOf(info)].SetHook(normal, 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs two passes: i = 0 for bar starts and i = 1 for bar ends. In the first pass the list
        /// is filled with one BarHooks per bar. Bars without a normal take one from a neighbour. A
        /// run of such bars between two found bars is split: the part nearer the earlier found bar
        /// takes its normal and the rest take the later bar's normal. A leading run takes the first
        /// found normal, and a trailing run takes the last.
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
                int num2 = -1;
                for (int j = 0; j < BarCurves.Count; j++)
                {
                    BarHooks hooks = (i == 0) ? new BarHooks() : list[j];
                    XYZ end = null;
                    Curve c = (i == 0) ? BarCurves[j].Bar.First<Curve>() : BarCurves[j].Bar.Last<Curve>();
                    XYZ endPoint = c.GetEndPoint(i);
                    // The derivative parameter is normalized, so 0 is the start and 1 is the end,
                    // matching the pass index i.
                    XYZ tangentTrf = c.ComputeDerivatives((double) i, true).BasisX.Normalize();
                    double distance = double.MaxValue;
                    foreach (DalbezaFace face in reinfFaces)
                    {
                        double num5 = double.MaxValue;
                        XYZ item = computeHookDirection(endPoint, face, tangentTrf, out num5);
                        // A face is accepted only when its distance equals |HostOffset| within the
                        // face's cover distance, and when the result is not parallel to the bar
                        // tangent. When several faces qualify, the last one wins.
                        if (((item != null) && DoubleUtils.AreEqual(num5, Math.Abs(this.HostOffset), face.CoverDistance)) && (!DoubleUtils.AreEqual(tangentTrf.AngleTo(item), 3.1415926535897931, 1E-09) && !DoubleUtils.AreEqual(tangentTrf.AngleTo(item), 0.0, 1E-09)))
                        {
                            end = item.Normalize();
                            distance = num5;
                        }
                    }
                    if (end == null)
                    {
                        end = CurveUtils.findHookAlongBar(BarCurves[j].Bar, reinfFaces, i, this.HostOffset);
                    }
                    if ((end != null) && !end.IsZeroLength())
                    {
                        hooks.SetHook(end, i);
                        if (num2 != -1)
                        {
                            if (index == -1)
                            {
                                while (num2 < j)
                                {
                                    list[num2].SetHook(end, i);
                                    num2++;
                                }
                            }
                            else
                            {
                                // Example: with a gap from bar 2 to bar 5 before the found bar j =
                                // 6, num6 is 2. Bars 2 and 3 take the earlier normal, and bars 4
                                // and 5 take the new one.
                                int num6 = (j - num2) / 2;
                                while (num2 < j)
                                {
                                    if ((j - num2) > num6)
                                    {
                                        list[num2].SetHook(list[index].GetHook(i), i);
                                    }
                                    else
                                    {
                                        list[num2].SetHook(end, i);
                                    }
                                    num2++;
                                }
                            }
                            num2 = -1;
                        }
                        index = j;
                    }
                    else if (num2 == -1)
                    {
                        num2 = j;
                    }
                    if (i == 0)
                    {
                        list.Add(hooks);
                    }
                }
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
        /// The result is the negated face normal crossed with the bar tangent, so it is
        /// perpendicular to both. It is not normalized, and it is null when projection fails or
        /// throws.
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
        /// Recomputes the hooks after trim and extend. Any end that now finds no normal falls back
        /// to the normal computed before trimming, at the same index. This assumes the bar count
        /// did not change.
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
                this.AdjustHookPlanes(barGeom.BarCurves, ref first);
                barGeom.Hooks = first;
            }
        }

        /// <summary>
        /// Returns 1 for parallel, -1 for antiparallel, and 0 otherwise or when either vector is
        /// near zero length. The test compares squared cosine against 1 minus eps squared, which
        /// avoids any square roots.
        /// </summary>
        private int vecsAreParallel(XYZ a, XYZ b)
        {
            double num2;
            double num3;
            double num4 = DoubleUtils.GetTolerance() * DoubleUtils.GetTolerance();
            if (((num2 = a.DotProduct(a)) < num4) || ((num3 = b.DotProduct(b)) < num4))
            {
                return 0;
            }
            double num5 = a.DotProduct(b);
            double num6 = (num5 / num2) * (num5 / num3);
            if (num6 < (1.0 - (DoubleUtils.GetRevitAngleEps() * DoubleUtils.GetRevitAngleEps())))
            {
                return 0;
            }
            if (!(num5 > 0.0))
            {
                return -1;
            }
            return 1;
        }

        public double HostOffset { get; set; }
    }
}
