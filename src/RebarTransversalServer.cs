/*
 * Builds transversal rebar, meaning one bar per cutting plane laid out along a distribution path,
 * as a Revit rebar update server driven by custom handle constraints. GenerateCurves runs the
 * whole chain. ProcessConstraints sorts constraint targets into face groups, and
 * getDistributionPath intersects the two path groups into one continuous curve chain.
 * AdjustDistributionPath trims that chain to the start and end faces, and getBestCuttingPlanes
 * places planes on it by layout rule. Each plane is then cut against the host faces, and the
 * resulting loop is picked, ordered, offset and added with its hook normals. The OldBar field
 * links GenerateCurves to the later TrimExtendCurves call, and the handle methods report the same
 * barHandleTransversal tags that ProcessConstraints switches on.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.Structure;
using RebarMorphedLibrary;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RebarMorphedServer
{
    /// <summary>
    /// Serves the built-in rebar update service. Every geometry entry point reports failure by
    /// returning false, optionally with an ErrorMessage set on the update data, instead of letting
    /// exceptions escape.
    /// </summary>
    internal class RebarTransversalServer : IRebarUpdateServer
    {
        /// <summary>
        /// Shared between calls. GenerateCurves passes it by reference to
        /// BarGeomUtil.KeepDirectionForFirstBar before any bar is computed, and TrimExtendCurves
        /// reads it. There, null means there is no earlier geometry, and element 0 serves as the
        /// reference bar for mirror flipping.
        /// </summary>
        private IList<IList<Curve>> OldBar;

        /// <summary>
        /// Returns true only after every computed bar loop has been added to data. Each failing
        /// step goes through postMessageAndReturnFalse, where an empty message leaves ErrorMessage
        /// untouched, and any exception ends in the catch with the same false result.
        /// </summary>
        public bool GenerateCurves(RebarCurvesData data)
        {
            try
            {
                string strErrorMessage = "";
                // The tolerance is set from the current application before any curve work, so
                // every later DoubleUtils comparison in this call uses that value.
                DoubleUtils.SetShortCurveLenghtTollerance(data.GetRebarUpdateCurvesData().GetDocument().Application.ShortCurveTolerance);
                RebarUpdateCurvesData updateData = data.GetRebarUpdateCurvesData();
                Document doc = updateData.GetDocument();

                // When only workshop instructions changed, the method returns true without adding
                // any bar geometry.
                if (ConstraintsUtils.areOnlyWorkshopInstructionsChanged(updateData))
                {
                    return true;
                }

                ComposedFace distribPathFace1 = null;
                ComposedFace distribPathFace2 = null;
                ComposedFace hostFaces = null;
                ComposedFace startFaces = null;
                ComposedFace endFaces = null;
                DalbezaFace orientationFace = null;
                bool bNeedToCloseLoop = false;
                // All outputs are initialised even on failure. A false result may carry an empty
                // message, in which case no ErrorMessage is written.
                if (!ProcessConstraints(updateData, out distribPathFace1, out distribPathFace2, out hostFaces, out startFaces, out endFaces, out orientationFace, out bNeedToCloseLoop, out strErrorMessage))
                {
                    return postMessageAndReturnFalse(data, strErrorMessage);
                }

                // A null path ends the update. The message can be empty, for example when a face
                // has no Reference.
                IList<Curve> distribPath = getDistributionPath(distribPathFace1, distribPathFace2, doc, out strErrorMessage);
                if (distribPath == null)
                {
                    return postMessageAndReturnFalse(data, strErrorMessage);
                }

                // Holds a separate list of the same curve objects, so it is unaffected when
                // AdjustDistributionPath reassigns or clears distribPath. StitchCurvesAsStirrup
                // needs this full path to detect loops that cross the path outside the trimmed
                // part.
                List<Curve> untrimmedPath = new List<Curve>(distribPath);
                // A failure here sets no message, because AdjustDistributionPath itself only
                // returns false.
                if (!AdjustDistributionPath(data, startFaces, endFaces, ref distribPath))
                {
                    return postMessageAndReturnFalse(data, "");
                }

                // The stored path is the one trimmed to the start and end faces.
                // getBestCuttingPlanes may trim further for host coverage, but that shorter path
                // lives only inside it and is never stored.
                data.SetDistributionPath(distribPath);

                // Stays empty when there is no orientation face. Its Count of 0 is then the
                // signal, in several calls below, to use the curved path instead.
                IList<Curve> straightDistribPath = new List<Curve>();

                if (orientationFace != null)
                {
                    // With an orientation face the planes are spread along one straight line. That
                    // line starts at the path start and is perpendicular to the plane through the
                    // path end that has the orientation normal.
                    if (!CreateStraightPath(orientationFace.getPlanarFaceNormal(), distribPath, ref straightDistribPath, out strErrorMessage))
                    {
                        return postMessageAndReturnFalse(data, strErrorMessage);
                    }
                }

                // A null orientation makes ComputePlaneNormal fall back to the path tangent at
                // each plane origin.
                XYZ orientation = (orientationFace != null) ? orientationFace.getPlanarFaceNormal() : null;
                // Plane origins come from the straight path when one exists. Parallel planes are
                // then evenly spaced along the orientation direction rather than along the curved
                // path's arc length.
                List<Plane> cuttingPlanez = getBestCuttingPlanes(hostFaces, (straightDistribPath.Count == 0) ? distribPath : straightDistribPath, updateData, orientation, out strErrorMessage);
                if (cuttingPlanez == null || cuttingPlanez.Count <= 0)
                {
                    return postMessageAndReturnFalse(data, strErrorMessage);
                }

                // calculate bar geometry and normal

                BarData prevBar = new BarData(), prevStirrup = new BarData();
                // Called once before the loop, so it sees OldBar as left by the previous update
                // and not the bars being built now.
                BarGeomUtil.KeepDirectionForFirstBar(data, ref OldBar);
                // Bars are appended in plane order. A bar's position in this list becomes its bar
                // index in ApplyBarGeometriesAndHookNormals, so skipped null planes shift later
                // indices down.
                IList<BarData> allBarData = new List<BarData>();
                for (int i = 0; i < cuttingPlanez.Count; i++)
                {
                    Plane plane = cuttingPlanez[i];
                    if (plane == null)
                    {
                        continue;
                    }

                    BarData barData = new BarData();
                    barData.planeOrigin = plane.Origin;
                    barData.planeNormal = plane.Normal;
                    // The plane axes are normalised so later geometry can treat them as unit
                    // vectors.
                    barData.planeXaxis = plane.XVec.Normalize();
                    barData.planeYaxis = plane.YVec.Normalize();
                    // Both are filled further down, either by StitchCurvesAsStirrup or
                    // ComputeBarGeometry, and then by the offset step.
                    barData.barSegments = null;
                    barData.orderedLoop = null;

                    // Intersections from all host faces are pooled before splitting, so one bar
                    // loop can run across several host faces.
                    List<IntersectionInfo> allIntersections = new List<IntersectionInfo>();
                    foreach (DalbezaFace hostFace in hostFaces.Faces)
                    {
                        if (hostFace == null)
                        {
                            continue;
                        }
                        // A face that yields no cutting face for this plane adds nothing, and the
                        // next host face is tried.
                        DalbezaFace cutSurface = hostFace.getCuttingFace(plane);
                        if (cutSurface == null)
                        {
                            continue;
                        }
                        // Each curve comes back as an IntersectionInfo that keeps its host face.
                        // GetOffsetCurves later reads that face's Offset and GetHookNormal reads
                        // its normal.
                        List<IntersectionInfo> partialIntersection = hostFace.IntersectRevitFaceWithCreatedFace(doc, cutSurface, plane.Origin);
                        if (partialIntersection != null)
                        {
                            allIntersections.AddRange(partialIntersection);
                        }
                    }

                    // A null result means the pooled curves could not be split into continuous
                    // loops, which is reported as no intersection with the bar plane.
                    List<List<IntersectionInfo>> allBarGeometriesForPlane = CurveCalculations.SplitIntoContinousCurveLoops(allIntersections);
                    if (allBarGeometriesForPlane == null)
                    {
                        return postMessageAndReturnFalse(data, Properties.Resources.string_no_intersection_with_bar_plane);
                    }

                    // bNeedToCloseLoop is the IsToCover flag of the DistributionPath1 constraint.
                    // The stirrup branch approximates curves itself through
                    // BarGeomUtil.GetAproximatedCurves, which is why ApproximateSegments below
                    // runs only for open bars.
                    if (bNeedToCloseLoop)
                    {
                        if (!StitchCurvesAsStirrup(data, ref barData, allBarGeometriesForPlane, distribPath, straightDistribPath, plane, untrimmedPath))
                        {
                            return postMessageAndReturnFalse(data, "");
                        }
                    }
                    else
                    {
                        // Throws when several loops exist and none can be matched to the path. The
                        // outer catch turns that into a false result.
                        ComputeBarGeometry(ref barData, allBarGeometriesForPlane, distribPath, straightDistribPath, plane);
                    }

                    // The curved path is passed only when planes came from the straight path. In
                    // that case a closed loop is rotated to start near where the real path crosses
                    // the plane rather than near the plane origin.
                    IList<IntersectionInfo> orderedSegments = GetOrderedSegments(ref barData, prevBar, prevStirrup, ref allBarData,
                       (straightDistribPath.Count == 0) ? null : distribPath);

                    if (!bNeedToCloseLoop)
                    {
                        // ApproximateSegments refills this list only. barData.barSegments keeps
                        // the unapproximated curves, which later bars align against.
                        ApproximateSegments(data, ref orderedSegments);
                    }

                    // The result is always the plane normal or its negation. The offset below goes
                    // the opposite way, so the bar is pushed toward the side the first segment's
                    // face normal points away from.
                    barData.hookNormal = GetHookNormal(orderedSegments, barData.planeNormal);
                    // GetOffsetCurves returns null on any exception during offsetting, which is
                    // reported with the offset-failure message.
                    barData.orderedLoop = GetOffsetCurves(orderedSegments, -barData.hookNormal);

                    if (barData.orderedLoop == null)
                    {
                        return postMessageAndReturnFalse(data, Properties.Resources.string_CantOffsetCurveLoop);
                    }

                    // Offsetting can leave small gaps between neighbouring curves, and this step
                    // closes them where a line is involved.
                    barData.orderedLoop = correctUnconnectedCurves(barData.orderedLoop);

                    // prevBar tracks the last bar built. prevStirrup changes only for a closed
                    // bar, and GetOrderedSegments uses it to tell whether the first closed bar has
                    // been seen yet.
                    prevBar = barData;
                    // Treats a bar as closed when its first segment's start almost equals its last
                    // segment's end.
                    if (barData.barSegments[0].CurveTrf.GetEndPoint(0).IsAlmostEqualTo(barData.barSegments[barData.barSegments.Count - 1].CurveTrf.GetEndPoint(1)))
                    {
                        prevStirrup = barData;
                    } // for ordering, remember beam

                    // A bar reaches the list only after every step above succeeded. Any failure
                    // returns before any geometry is added to data.
                    allBarData.Add(barData);
                }

                // apply
                return ApplyBarGeometriesAndHookNormals(data, allBarData);
            }
            catch
            {
                // No message is written here, so an ErrorMessage set by an earlier step survives.
                return postMessageAndReturnFalse(data, "");
            }
        }

        /// <summary>
        /// Runs after bar curves exist and adjusts their ends to the start and end constraints. It
        /// then copies the start hook normal of each bar to both ends, negated if the bar was
        /// mirrored.
        /// </summary>
        public bool TrimExtendCurves(RebarTrimExtendData data)
        {
            try
            {
                // With trim and extend disabled, the curves are left as GenerateCurves produced
                // them.
                if (!DebugModes.isTrimExtendEnabled())
                {
                    return true;
                }
                // The same early exit as in GenerateCurves, so workshop-only changes leave both
                // curves and hook normals alone.
                if (ConstraintsUtils.areOnlyWorkshopInstructionsChanged(data.GetRebarUpdateCurvesData()))
                {
                    return true;
                }

                DoubleUtils.SetShortCurveLenghtTollerance(data.GetRebarUpdateCurvesData().GetDocument().Application.ShortCurveTolerance);

                bool flipped = false; // we need something to say if it was flipped, when hook normals are set this function only works with loops.
                // wasSet depends on OldBar, which GenerateCurves passed to
                // KeepDirectionForFirstBar. With no earlier geometry it is false, and the circular
                // branch receives true for its second argument.
                bool wasSet = OldBar != null && RebarConstraintFinder.CurvesCanBeExtendedToACircle(OldBar);
                // Circular stirrups take their own path. Start and end constraints are created
                // first, and the length they return is the target used to extend the curves along
                // the circle.
                if (RebarConstraintFinder.CurvesCanBeExtendedToACircle(data))
                {
                    double originalLenght = RebarConstraintFinder.CreateStartEndConstraintsForCircularStirrups(data, !wasSet);
                    RebarConstraintFinder.ExtendCurvesAlongCircle(data, originalLenght);
                }
                else
                {
                    // Only bar index 0 is given to the constraint finder.
                    List<int> barIndexes = new List<int> { 0 };
                    RebarCurveContainer container = new RebarCurveContainer(data);
                    RebarConstraintFinder constraintFinder = new RebarConstraintFinder(data, container, barIndexes, wasSet);

                    IList<Curve> oldBar = (OldBar == null) ? null : OldBar[0];
                    // Mirror detection compares against the first bar of OldBar. Its result
                    // decides the sign of the hook normals copied below.
                    flipped = container.FlipCurveDirectionForMirror(constraintFinder, oldBar);

                    TrimExtendUtils.ExecuteTrimExtend(container, constraintFinder);
                }

                RebarUpdateCurvesData updateData = data.GetRebarUpdateCurvesData();
                // Both ends of each bar get the start-end normal, so any different end normal is
                // overwritten.
                for (int barIdx = 0; barIdx < updateData.GetNumberOfBars(); barIdx++)
                {
                    // copy hook plane normals back, flipped if the bar was flipped
                    XYZ hookNormal = updateData.GetHookPlaneNormalForBarIdx(0, barIdx) * (flipped ? -1 : 1);
                    updateData.SetHookPlaneNormalForBarIdx(0, barIdx, hookNormal);
                    updateData.SetHookPlaneNormalForBarIdx(1, barIdx, hookNormal);
                }
                return true;
            }
            catch (InvalidTrimExtendFaceException)
            {
                // Only this exception type produces a message. Any other failure returns false
                // silently.
                data.GetRebarUpdateCurvesData().ErrorMessage = Properties.Resources.string_trim_extend_invalid_faces;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Registers six custom handles, whose tags are the barHandleTransversal values that
        /// ProcessConstraints and GetCustomHandleName switch on.
        /// </summary>
        public bool GetCustomHandles(RebarHandlesData data)
        {
            data.AddCustomHandle((int)barHandleTransversal.HostSurface);
            data.AddCustomHandle((int)barHandleTransversal.DistributionPath1);
            data.AddCustomHandle((int)barHandleTransversal.DistributionPath2);
            data.AddCustomHandle((int)barHandleTransversal.StartDistribPath);
            data.AddCustomHandle((int)barHandleTransversal.EndDistribPath);
            data.AddCustomHandle((int)barHandleTransversal.SetOrientation);

            // BarStart and BarEnd are plain start and end handles. ProcessConstraints skips
            // constraints on them, and GetCustomHandleName has no name for them.
            data.SetStartHandle((int)barHandleTransversal.BarStart);
            data.SetEndHandle((int)barHandleTransversal.BarEnd);

            return true;
        }

        public string GetDescription()
        {
            return Properties.Resources.string_external_server_transversal;
        }

        /// <summary>
        /// Returns false for any tag not listed, including BarStart and BarEnd, and sets no name in
        /// that case.
        /// </summary>
        public bool GetCustomHandleName(RebarHandleNameData handleNameData)
        {
            switch (handleNameData.GetCustomHandleTag())
            {
                case (int)barHandleTransversal.HostSurface:
                    handleNameData.SetCustomHandleName(Properties.Resources.string_host_surface);
                    break;

                case (int)barHandleTransversal.DistributionPath1:
                    handleNameData.SetCustomHandleName(Properties.Resources.string_distribution_path1);
                    break;

                case (int)barHandleTransversal.DistributionPath2:
                    handleNameData.SetCustomHandleName(Properties.Resources.string_distribution_path2);
                    break;

                case (int)barHandleTransversal.StartDistribPath:
                    handleNameData.SetCustomHandleName(Properties.Resources.string_start_distribution_path);
                    break;

                case (int)barHandleTransversal.EndDistribPath:
                    handleNameData.SetCustomHandleName(Properties.Resources.string_end_distribution_path);
                    break;

                case (int)barHandleTransversal.SetOrientation:
                    handleNameData.SetCustomHandleName(Properties.Resources.string_set_alignment);
                    break;

                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Places each handle on the current geometry. Any exception, such as a bar index with no
        /// geometry, makes it return false.
        /// </summary>
        public bool GetHandlesPosition(RebarHandlePositionData data)
        {
            try
            {
                // Picks the middle bar. For 5 bars the index is floor(2.5) = 2, and for 4 bars it
                // is floor(2.0) = 2, the upper of the two middle bars.
                int idx = (int)Math.Floor(data.GetNumberOfBars() / 2.0);
                XYZ pos = getMiddleOfBoundingBox(data.GetBarGeometry(idx));
                data.SetPosition((int)barHandleTransversal.HostSurface, pos);

                // Without a distribution path only the host surface handle is placed, and the call
                // still succeeds.
                IList<Curve> distribPath = data.GetDistributionPath();
                if (distribPath == null)
                {
                    return true;
                }

                // The two path handles sit at normalised parameters 0.45 and 0.55, just either
                // side of the orientation handle at 0.5, so they stay separately pickable.
                XYZ distrib1 = DalbezaCurveUtils.Evaluate(distribPath, 0.45);
                XYZ distrib2 = DalbezaCurveUtils.Evaluate(distribPath, 0.55);
                XYZ distribMiddle = DalbezaCurveUtils.Evaluate(distribPath, 0.5);
                XYZ distribStart = DalbezaCurveUtils.Evaluate(distribPath, 0.0);
                XYZ distribEnd = DalbezaCurveUtils.Evaluate(distribPath, 1.0);
                data.SetPosition((int)barHandleTransversal.DistributionPath1, distrib1);
                data.SetPosition((int)barHandleTransversal.DistributionPath2, distrib2);
                data.SetPosition((int)barHandleTransversal.SetOrientation, distribMiddle);
                data.SetPosition((int)barHandleTransversal.StartDistribPath, distribStart);
                data.SetPosition((int)barHandleTransversal.EndDistribPath, distribEnd);

                // Bar start and end handles always follow the first bar, evaluated at the
                // normalised ends of its first and last curves.
                IList<Curve> bar0 = data.GetBarGeometry(0);
                XYZ startPoint = bar0[0].Evaluate(0.0, true);
                XYZ endPoint = bar0[bar0.Count - 1].Evaluate(1.0, true);

                data.SetPosition((int)barHandleTransversal.BarStart, startPoint);
                data.SetPosition((int)barHandleTransversal.BarEnd, endPoint);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public string GetName()
        {
            return Properties.Resources.string_external_transversal_server_name;
        }

        public Guid GetServerId()
        {
            // Returns the same fixed identifier on every call.
            return new Guid("78CE2A95-71E7-4FE2-96EE-A38554320EA6");
        }

        public ExternalServiceId GetServiceId()
        {
            return ExternalServices.BuiltInExternalServices.RebarUpdateService;
        }

        public string GetVendorId()
        {
            return "ADSK";
        }

        // helper methods

        public bool postMessageAndReturnFalse(RebarCurvesData data, string strErrorMessage) //no previous action should've been made
        {
            // An empty message leaves any ErrorMessage already on the update data unchanged, so
            // callers pass "" when nothing better is known.
            if (strErrorMessage != "")
            {
                data.GetRebarUpdateCurvesData().ErrorMessage = strErrorMessage;
            }
            return false;
        }

        /// <summary>
        /// Returns false without a message for a failed offset lookup or an unknown tag. It sets a
        /// message for a bad orientation face and for missing host or path faces.
        /// </summary>
        public bool ProcessConstraints(RebarUpdateCurvesData updateData, out ComposedFace distribPathFace1,
            out ComposedFace distribPathFace2, out ComposedFace hostFaces, out ComposedFace startFaces, out ComposedFace endFaces,
            out DalbezaFace orientationFace, out bool bNeedToCloseLoop, out string strErrorMessage)
        {
            bNeedToCloseLoop = false;
            strErrorMessage = "";

            distribPathFace1 = new ComposedFace();
            distribPathFace2 = new ComposedFace();
            hostFaces = new ComposedFace();
            startFaces = new ComposedFace();
            endFaces = new ComposedFace();
            orientationFace = null;

            IList<RebarConstraint> customConstraints = updateData.GetCustomConstraints();
            foreach (RebarConstraint constraint in customConstraints)
            {
                // Bar start and end constraints carry no faces for bar construction.
                if ((constraint.GetCustomHandleTag() == (int)barHandleTransversal.BarStart) ||
                    (constraint.GetCustomHandleTag() == (int)barHandleTransversal.BarEnd))
                {
                    continue;
                }

                // Each target of a constraint becomes its own DalbezaFace, so one handle can
                // contribute several faces to a group.
                for (int n = constraint.NumberOfTargets, t = 0; t < n; t++)
                {
                    DalbezaFace tempSurface = new DalbezaFace(constraint, t);
                    switch ((barHandleTransversal)constraint.GetCustomHandleTag())
                    {
                        case barHandleTransversal.HostSurface:  // to get the host

                            // Targets without a Face are dropped for the host. Each kept host face
                            // carries its own offset, which GetOffsetCurves later applies per
                            // segment.
                            if (tempSurface.Face != null)
                            {
                                double offset;
                                if (!ConstraintsUtils.getOffsetFromConstraintAtTarget(updateData, constraint, t, out offset))
                                {
                                    return false;
                                }
                                tempSurface.Offset = offset;
                                hostFaces.Faces.Add(tempSurface);
                            }
                            break;

                        case barHandleTransversal.StartDistribPath:

                            // Start faces are added without a Face check. The group has one
                            // Offset, which a target replaces only if that target's offset is
                            // larger in magnitude and keeps its sign.
                            startFaces.Faces.Add(tempSurface);
                            double offset1;
                            if (!ConstraintsUtils.getOffsetFromConstraintAtTarget(updateData, constraint, t, out offset1))
                            {
                                return false;
                            }
                            if (Math.Abs(offset1) > Math.Abs(startFaces.Offset))
                            {
                                startFaces.Offset = offset1;
                            }
                            break;

                        case barHandleTransversal.EndDistribPath:
                            // Follows the same rule as the start group. The single remaining
                            // Offset is later applied to the path end in AdjustDistributionPath.
                            endFaces.Faces.Add(tempSurface);
                            double offset2;
                            if (!ConstraintsUtils.getOffsetFromConstraintAtTarget(updateData, constraint, t, out offset2))
                            {
                                return false;
                            }
                            if (Math.Abs(offset2) > Math.Abs(endFaces.Offset))
                            {
                                endFaces.Offset = offset2;
                            }
                            break;

                        case barHandleTransversal.DistributionPath1: // to have the distribution path
                            // Set for every target of the path constraint, all with the same
                            // constraint's flag, so it marks whether bars must be closed into
                            // stirrups.
                            bNeedToCloseLoop = constraint.IsToCover();
                            if (tempSurface.Face != null)
                            {
                                distribPathFace1.Faces.Add(tempSurface);
                            }
                            break;

                        case barHandleTransversal.DistributionPath2: // to be cutted
                            if (tempSurface.Face != null)
                            {
                                distribPathFace2.Faces.Add(tempSurface);
                            }
                            break;

                        case barHandleTransversal.SetOrientation: // to orient the planes
                            // The orientation constraint must have exactly one target, and that
                            // target must be planar. Its normal then fixes the direction of every
                            // cutting plane.
                            if (n != 1)
                            {
                                strErrorMessage = Properties.Resources.string_MultipleOrientationFacesOrNotPlanar;
                                return false;
                            }
                            if (!tempSurface.isPlanarFace())
                            {
                                strErrorMessage = Properties.Resources.string_orientation_face_not_planar;
                                return false;
                            }
                            orientationFace = tempSurface;
                            break;

                        default:
                            // A tag outside the known handles stops processing with no message.
                            return false;
                    }
                }
            }

            // A host face and at least one face in each path group are required, because the path
            // is the intersection of the two path groups.
            if (hostFaces.Faces == null || hostFaces.Faces.Count == 0)
            {
                strErrorMessage = Properties.Resources.string_no_host_faces_selected;
                return false;
            }

            if (distribPathFace1.Faces == null || distribPathFace1.Faces.Count == 0 ||
                distribPathFace2.Faces == null || distribPathFace2.Faces.Count == 0)
            {
                strErrorMessage = Properties.Resources.string_NoFacesForDistribPath;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fits the distribution path to the start and end faces. A closed path is shortened by the
        /// offsets alone. An open path goes through TrimExtendUtils in its forward direction and
        /// then reversed, and the first result whose length matches the expected length is used.
        /// </summary>
        private bool AdjustDistributionPath(RebarCurvesData data, ComposedFace startFaces, ComposedFace endFaces, ref IList<Curve> distribPath)
        {
            try
            {
                // With no start or end faces the path is left as it is.
                if (startFaces.Faces.Count == 0 && endFaces.Faces.Count == 0)
                {
                    return true;
                }

                XYZ distriStart = distribPath[0].GetEndPoint(0);
                XYZ distrEnd = distribPath[distribPath.Count - 1].GetEndPoint(1);

                // A closed path is only shortened, and only by negative offsets turned into
                // normalised parameters. With length 10 and start offset -1, the cut is at 0.1
                // from the start. An end offset of -2 then uses the new length 9 and keeps up to
                // (9 - 2) / 9, about 0.78.
                if (distriStart.IsAlmostEqualTo(distrEnd))
                {
                    if (startFaces.Offset < 0)
                    {
                        double totalLenght = distribPath.Sum(xx => xx.ApproximateLength);
                        double lenghtToTrim = (-1 * startFaces.Offset) / totalLenght;

                        distribPath = DalbezaCurveUtils.TrimToParam(distribPath, lenghtToTrim, true);
                    }
                    if (endFaces.Offset < 0)
                    {
                        double totalLenght = distribPath.Sum(xx => xx.ApproximateLength);
                        double lenghtToTrim = (totalLenght + endFaces.Offset) / totalLenght;

                        distribPath = DalbezaCurveUtils.TrimToParam(distribPath, lenghtToTrim, false);
                    }
                    return true;
                }

                // Start or end faces that contain a path curve are removed so they do not act as
                // trim boundaries. The i-- keeps the index on the element that moved into the
                // removed slot.
                foreach (Curve c in distribPath)
                {
                    for (int i = 0; i < startFaces.Faces.Count; i++)
                    {
                        if (startFaces.Faces[i].ContainsCurve(c))
                        {
                            startFaces.Faces.RemoveAt(i);
                            i--;
                        }
                    }
                    for (int i = 0; i < endFaces.Faces.Count; i++)
                    {
                        if (endFaces.Faces[i].ContainsCurve(c))
                        {
                            endFaces.Faces.RemoveAt(i);
                            i--;
                        }
                    }
                }

                IList<Curve> appPath = new List<Curve>();
                // Adding the path as bar geometry and reading it back yields the curves in the
                // form the rebar data accepts. Clearing right away keeps them from counting as a
                // bar.
                if (data.AddBarGeometry(distribPath) != RebarFreeFormValidationResult.Success)
                {
                    return false;
                }
                appPath = data.GetAddedBarGeometry(0);
                data.ClearAllAddedBarGeometry();

                List<TrimExtendBarInfo> trimOrder = new List<TrimExtendBarInfo>();
                List<TrimExtendBarInfo> reversedTrimOrder = new List<TrimExtendBarInfo>();
                double copiedLength = 0;
                double reversedLenght = 0;
                IList<Curve> shallowCopy = new List<Curve>();
                IList<Curve> reverseShallowCopy = new List<Curve>();
                double expectedLength = 0;

                // The forward copy clones each curve. The reverse copy takes curves from last to
                // first and reverses each, so it runs from the path end back to its start.
                for (int i = 0; i < appPath.Count; i++)
                {
                    shallowCopy.Add(appPath[i].Clone());
                    Curve reverseCurve = appPath[appPath.Count - i - 1].CreateReversed();
                    reverseShallowCopy.Add(reverseCurve);
                    expectedLength += appPath[i].Length;
                }

                // Positive offsets lengthen the path and negative ones shorten it. For a 10 long
                // path with start offset 0.2 and end offset -0.5, a successful trim must give 9.7.
                expectedLength += startFaces.Offset + endFaces.Offset;

                trimOrder.Add(new TrimExtendBarInfo()
                {
                    Bar = shallowCopy,
                    Status = TrimExtendBarStatus.NoneResolved,
                    barDiameter = 0
                });

                // A forward result is accepted only if its approximate length is within 1e-9 of
                // the expected length. Otherwise the reversed copy is tried.
                if (TrimExtendUtils.Execute(trimOrder, startFaces, endFaces))
                {
                    foreach (Curve curve in trimOrder[0].Bar)
                    {
                        copiedLength += curve.ApproximateLength;
                    }
                    if (DoubleUtils.AreEqual(expectedLength, copiedLength, 0.000000001))
                    {
                        distribPath = trimOrder[0].Bar;
                        return true;
                    }
                }

                reversedTrimOrder.Add(new TrimExtendBarInfo()
                {
                    Bar = reverseShallowCopy,
                    Status = TrimExtendBarStatus.NoneResolved,
                    barDiameter = 0
                });

                if (TrimExtendUtils.Execute(reversedTrimOrder, startFaces, endFaces))
                {
                    foreach (Curve curve in reversedTrimOrder[0].Bar)
                    {
                        reversedLenght += curve.ApproximateLength;
                    }
                    if (DoubleUtils.AreEqual(expectedLength, reversedLenght, 0.000000001))
                    {
                        distribPath = reversedTrimOrder[0].Bar;
                        return true;
                    }
                }
                distribPath.Clear();
                // If neither direction matches exactly, the longer result is kept. The length of
                // a direction whose trim failed stays 0, so it is kept only when both failed.
                if (reversedLenght < copiedLength)
                {
                    distribPath = trimOrder[0].Bar;
                }
                else
                {
                    distribPath = reversedTrimOrder[0].Bar;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the orientation, signed to agree with the path normal, or the path normal itself
        /// when there is no orientation. A parallel-check result of -1 negates the orientation. A
        /// result of 0 picks the sign from the dot product, where a positive value keeps the
        /// orientation and zero or less flips it.
        /// </summary>
        private XYZ ComputePlaneNormal(XYZ pathNorm, XYZ orientation)
        {
            if (orientation == null)
            {
                return pathNorm;
            }

            int validityCheck = BarGeomUtil.vecsAreParallel(pathNorm, orientation);
            if (validityCheck == 0)
            {
                if (pathNorm.DotProduct(orientation) > 0)
                {
                    return orientation; // point into the same area
                }
                else
                {
                    return orientation * -1;
                }
            }
            else
            {
                if (validityCheck == -1)
                {
                    return orientation * -1;
                }
                else
                {
                    return orientation;
                }
            }
        }

        /// <summary>
        /// If the first or last plane misses every host face, the path is walked inward to the
        /// first plane that hits one and trimmed there. All planes are then recomputed so the
        /// layout rule is reapplied to the shorter length.
        /// </summary>
        private List<Plane> getBestCuttingPlanes(ComposedFace hostFaces, IList<Curve> distribPath, RebarUpdateCurvesData updateData, XYZ orientation,
                                                    out string strErrorMessage)
        {
            strErrorMessage = "";
            // get the plane params
            List<Plane> cuttingPlanez = getAllCuttingPlanes(distribPath, updateData, orientation, out strErrorMessage);


            if (cuttingPlanez == null || cuttingPlanez.Count <= 0)
            {
                return null;
            }

            // adjust path
            bool isPlane0InvalidForIntersection = !isPlaneIntersectingFaces(hostFaces, cuttingPlanez[0], updateData.GetDocument());
            bool isPlaneLastInvalidForIntersection = !isPlaneIntersectingFaces(hostFaces, cuttingPlanez[cuttingPlanez.Count - 1], updateData.GetDocument());

            if (!isPlane0InvalidForIntersection && !isPlaneLastInvalidForIntersection)
            {
                return cuttingPlanez;
            }

            // get the updated distribution path
            if (isPlane0InvalidForIntersection)
            {
                bool adjustedStart = false;
                double pathLength = distribPath.Sum(xx => xx.ApproximateLength);

                // The step is twenty times DoubleUtils' five-millimetre tolerance. On a path of
                // length L the probes are at step/L, 2·step/L and so on, stopping before the end.
                double increment = DoubleUtils.GetFiveMillimetersTolerance() * 20.0;
                for (double i = increment; i < pathLength; i += increment)
                {
                    double parameter = (i / pathLength);

                    XYZ pathNorm = new XYZ();
                    XYZ origin = DalbezaCurveUtils.Evaluate(distribPath, parameter, ref pathNorm);

                    // These probe planes use the raw orientation or tangent without
                    // ComputePlaneNormal's sign choice, because only whether the plane hits a face
                    // matters here.
                    Plane cuttingPlane = Plane.CreateByNormalAndOrigin(((orientation != null) ? orientation : pathNorm), origin);
                    if (isPlaneIntersectingFaces(hostFaces, cuttingPlane, updateData.GetDocument()))
                    {
                        distribPath = DalbezaCurveUtils.TrimToParam(distribPath, parameter, true);
                        adjustedStart = true;
                        break;
                    }
                }
                if (!adjustedStart)
                {
                    strErrorMessage = Properties.Resources.string_NoIntersectionWithHostSurfaces;
                    return null;
                }
            }
            if (isPlaneLastInvalidForIntersection)
            {
                bool adjustedEnd = false;
                // The length is recomputed because the start may already have been trimmed. The
                // walk starts at parameter 1 and moves back toward 0.
                double pathLength = distribPath.Sum(xx => xx.ApproximateLength);

                double increment = DoubleUtils.GetFiveMillimetersTolerance() * 20.0;
                for (double i = pathLength; i > 0; i -= increment)
                {
                    double parameter = (i / pathLength);

                    XYZ pathNorm = new XYZ();
                    XYZ origin = DalbezaCurveUtils.Evaluate(distribPath, parameter, ref pathNorm);

                    Plane cuttingPlane = Plane.CreateByNormalAndOrigin(((orientation != null) ? orientation : pathNorm), origin);
                    if (isPlaneIntersectingFaces(hostFaces, cuttingPlane, updateData.GetDocument()))
                    {
                        distribPath = DalbezaCurveUtils.TrimToParam(distribPath, parameter, false);
                        adjustedEnd = true;
                        break;
                    }
                }
                if (!adjustedEnd)
                {
                    strErrorMessage = Properties.Resources.string_NoIntersectionWithHostSurfaces;
                    return null;
                }
            }

            // The planes are recomputed on the trimmed path, so bar count and spacing follow the
            // layout rule for the new length.
            return getAllCuttingPlanes(distribPath, updateData, orientation, out strErrorMessage);
        }

        // helping methods
        private List<Plane> getAllCuttingPlanes(IList<Curve> distribPath, RebarUpdateCurvesData updateData, XYZ orientation, out string strErrorMessage)
        {
            // Creates one plane per bar according to the layout rule. Each origin lies on the path
            // at a normalised parameter, and each normal comes from ComputePlaneNormal.
            strErrorMessage = "";
            List<Plane> cuttingPlanez = new List<Plane>();

            double pathLength = distribPath.Sum(xx => xx.ApproximateLength);
            // A path of zero length gives an empty list, which the caller treats as failure.
            if (DoubleUtils.AreEqual(pathLength, 0.0, 0.000000001))
            {
                return cuttingPlanez;
            }

            // On a closed path parameters 0 and 1 meet at the same point, so the spacing rules add
            // one plane and drop the last to avoid a duplicate bar.
            bool isClosedPath = distribPath[0].GetEndPoint(0).IsAlmostEqualTo(distribPath[distribPath.Count - 1].GetEndPoint(1));

            RebarLayoutRule layoutRule = updateData.GetLayoutRule();
            switch (layoutRule)
            {
                case RebarLayoutRule.Single:
                    XYZ pathNorm = new XYZ();
                    XYZ origin = DalbezaCurveUtils.Evaluate(distribPath, 0.5, ref pathNorm);
                    cuttingPlanez.Add(Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(ComputePlaneNormal(pathNorm, orientation), origin));
                    break;

                case RebarLayoutRule.FixedNumber:
                    int nrOfBars = updateData.GetBarsNumber();
                    // For 4 bars on a closed path, 5 planes are made at 0, 0.25, 0.5, 0.75 and 1,
                    // and the one at 1 is dropped below, leaving 4 evenly spaced bars.
                    if (isClosedPath)
                    {
                        nrOfBars++;
                    }

                    for (double i = 0; i < nrOfBars; i++)
                    {
                        // Planes are spaced evenly over the normalized path, so the first lands at
                        // 0 and the last at 1. A single bar on an open path lies in the middle.
                        double parameter = (nrOfBars == 1) ? 0.5 : i / (nrOfBars - 1);

                        XYZ pathNorm1 = new XYZ();
                        XYZ origin1 = DalbezaCurveUtils.Evaluate(distribPath, parameter, ref pathNorm1);
                        cuttingPlanez.Add(Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(ComputePlaneNormal(pathNorm1, orientation), origin1));
                    }
                    if (isClosedPath)
                    {
                        cuttingPlanez.RemoveAt(cuttingPlanez.Count - 1);
                    }
                    break;

                case RebarLayoutRule.MaximumSpacing:
                    double actualLength1 = distribPath.Sum(xx => xx.ApproximateLength);

                    // Uses the integer part of L / s plus 2 planes, so gaps never exceed s. With L
                    // = 1.0 and s = 0.3 that gives 5 planes at gaps of 0.25. With L = 0.9 it first
                    // gives 5, but (5 - 2) * 0.3 equals 0.9, so one is removed, leaving 4 planes
                    // at gaps of 0.3.
                    int nrOfBars1 = (int)Math.Abs(actualLength1 / updateData.Spacing) + 2;
                    if (DoubleUtils.AreEqual(((nrOfBars1 - 2) * updateData.Spacing), actualLength1))
                    {
                        nrOfBars1--;
                    }

                    for (double i = 0; i < nrOfBars1; i++)
                    {
                        double parameter = i / (nrOfBars1 - 1);

                        XYZ pathNorm1 = new XYZ();
                        XYZ origin1 = DalbezaCurveUtils.Evaluate(distribPath, parameter, ref pathNorm1);

                        cuttingPlanez.Add(Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(ComputePlaneNormal(pathNorm1, orientation), origin1));
                    }

                    // The closed path case drops the plane at parameter 1, which coincides with
                    // the one at 0.
                    if (isClosedPath)
                    {
                        cuttingPlanez.RemoveAt(cuttingPlanez.Count - 1);
                    }

                    break;

                case RebarLayoutRule.MinimumClearSpacing:
                    double actualLength2 = distribPath.Sum(xx => xx.ApproximateLength);

                    // Uses the integer part of L / s plus 1 planes, so gaps are never smaller than
                    // s. With L = 1.0 and s = 0.3 that gives 4 planes at gaps of about 0.333.
                    int nrOfBars2 = (int)(Math.Abs(actualLength2 / updateData.Spacing)) + 1;
                    // An exact multiple that the division truncated one short gets its last bar
                    // back. A length of 0.9 with spacing of 0.3 gives 4 planes at gaps of 0.3.
                    if (DoubleUtils.AreEqual(nrOfBars2 * updateData.Spacing, actualLength2))
                    {
                        nrOfBars2++;
                    }
                    for (double i = 0; i < nrOfBars2; i++)
                    {
                        // A path shorter than Spacing takes a single bar, in the middle.
                        double parameter = (nrOfBars2 == 1) ? 0.5 : i / (nrOfBars2 - 1);

                        XYZ pathNorm1 = new XYZ();
                        XYZ origin1 = DalbezaCurveUtils.Evaluate(distribPath, parameter, ref pathNorm1);
                        cuttingPlanez.Add(Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(ComputePlaneNormal(pathNorm1, orientation), origin1));
                    }

                    if (isClosedPath)
                    {
                        cuttingPlanez.RemoveAt(cuttingPlanez.Count - 1);
                    }
                    break;

                case RebarLayoutRule.NumberWithSpacing:

                    int nrOfBars3 = updateData.GetBarsNumber();
                    double spacing = updateData.Spacing;

                    double length = distribPath.Sum(xx => xx.ApproximateLength);

                    // Bars are placed from the path start at steps of Spacing, so the last one
                    // sits at (n-1)*spacing. The check rejects an open path shorter than that and
                    // a closed path shorter than n*spacing.
                    if (length < ((isClosedPath ? nrOfBars3 : nrOfBars3 - 1) * spacing))
                    {
                        strErrorMessage = Properties.Resources.string_incorrect_number_with_spacing;
                        return cuttingPlanez;
                    }
                    // A closed path exactly n times the spacing long, within tolerance, is also
                    // rejected, so a closed path must be strictly longer.
                    if (isClosedPath && DoubleUtils.AreEqual(length, (nrOfBars3 * spacing)))
                    {
                        strErrorMessage = Properties.Resources.string_incorrect_number_with_spacing;
                        return cuttingPlanez;
                    }

                    for (int i = 0; i < nrOfBars3; i++)
                    {
                        // The parameter is the arc length over the total, so bars start at the
                        // path start and the remainder stays at the end. With n = 3, s = 0.5 and L
                        // = 2, the parameters are 0, 0.25 and 0.5.
                        double actualLenght = i * spacing;
                        double parameter = actualLenght / length;

                        XYZ pathNorm1 = new XYZ();
                        XYZ origin1 = DalbezaCurveUtils.Evaluate(distribPath, parameter, ref pathNorm1);
                        cuttingPlanez.Add(Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(ComputePlaneNormal(pathNorm1, orientation), origin1));
                    }

                    break;
            }

            // More than 1002 planes is refused with the too-many-bars message and a null result,
            // which the caller reports as failure.
            if (cuttingPlanez.Count > 1002)
            {
                strErrorMessage = Properties.Resources.string_too_many_bars;
                return null;
            }

            return cuttingPlanez;
        }

        /// <summary>
        /// Stops at the first host face whose cut gives a non-null intersection list, so the result
        /// only says whether at least one face is hit.
        /// </summary>
        public bool isPlaneIntersectingFaces(ComposedFace hostFaces, Plane cuttingPlane, Document doc)
        {
            List<IntersectionInfo> intersection = new List<IntersectionInfo>();
            foreach (DalbezaFace hostFace in hostFaces.Faces)
            {
                if (hostFace == null)
                {
                    continue;
                }
                DalbezaFace cutSurface = hostFace.getCuttingFace(cuttingPlane);
                if (cutSurface == null)
                {
                    continue;
                }
                List<IntersectionInfo> partialIntersection = hostFace.IntersectRevitFaceWithCreatedFace(doc, cutSurface, cuttingPlane.Origin);
                if (partialIntersection != null) // means it has inersected
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A loop with a curve passing through the point, within the distance-to-face tolerance, is
        /// returned at once. Otherwise the loop whose start or end point is nearest wins, and on
        /// ties the earlier loop is kept. mainIndex stays -1 when nothing is found.
        /// </summary>
        private List<IntersectionInfo> getIntersectionCloserToPath(List<List<IntersectionInfo>> allIntersections, XYZ pntOnPath, out int mainIndex)
        {
            int index = -1;
            mainIndex = -1;
            double minDist = double.MaxValue;
            for (int i = 0; i < allIntersections.Count; i++)
            {
                List<IntersectionInfo> intersections = allIntersections[i];
                foreach (IntersectionInfo intersectionInfo in intersections)
                {
                    if (intersectionInfo.CurveTrf == null)
                    {
                        continue;
                    }

                    IntersectionResult projection = intersectionInfo.CurveTrf.Project(pntOnPath);
                    if (projection != null && DoubleUtils.AreEqual(projection.Distance, 0.0, DoubleUtils.GetDistToFaceTolerance()))
                    {
                        mainIndex = i;
                        return allIntersections[i];
                    }
                }

                // Only a loop's outer endpoints are measured, not its interior curves.
                XYZ pnt0 = intersections[0].CurveTrf.GetEndPoint(0);
                XYZ pnt1 = intersections[intersections.Count - 1].CurveTrf.GetEndPoint(1);

                double dist0 = pntOnPath.DistanceTo(pnt0);
                double dist1 = pntOnPath.DistanceTo(pnt1);
                if (DoubleUtils.IsLessThan(dist0, minDist) && !DoubleUtils.AreEqual(dist0, minDist))
                {
                    minDist = dist0;
                    index = i;
                }

                if (DoubleUtils.IsLessThan(dist1, minDist) && !DoubleUtils.AreEqual(dist1, minDist))
                {
                    minDist = dist1;
                    index = i;
                }
            }

            if (index == -1 || allIntersections[index].Count == 0)
            {
                return null;
            }
            mainIndex = index;
            return allIntersections[index];
        }

        /// <summary>
        /// Every face of group 1 is intersected with every face of group 2. Results made only of
        /// tangent-face edges are held for a later choice, and every other pair must give exactly
        /// one continuous loop. The pooled curves must finally form exactly one continuous chain,
        /// which becomes the path.
        /// </summary>
        public IList<Curve> getDistributionPath(ComposedFace distribPathFace1, ComposedFace distribPathFace2, Document doc, out string errorMessage)
        {
            errorMessage = "";
            List<IntersectionInfo> allIntersection = new List<IntersectionInfo>();
            // calculate intersection
            SolidIntersections.InitSolidIntersectionCache();

            bool hasEdgesFromTangentFaces = false;
            foreach (DalbezaFace face1 in distribPathFace1.Faces)
            {
                // A face without a Reference ends the search with null and no message.
                if (face1.Reference == null)
                {
                    return null;
                }
                foreach (DalbezaFace face2 in distribPathFace2.Faces)
                {
                    if (face2.Reference == null)
                    {
                        return null;
                    }
                    // The same face in both groups cannot define a path, so this is reported as
                    // multiple intersections.
                    if (face1.Reference.EqualTo(face2.Reference))
                    {
                        errorMessage = Properties.Resources.string_DistribPathMultipleIntersections;
                        return null;
                    }
                    List<IntersectionInfo> partialIntersection = face1.IntersectWith(face2, doc);
                    // An empty but non-null result also passes this check, since it has no segment
                    // to reject.
                    if (ContainsOnlyEdgesFromTangentFaces(partialIntersection))
                    {
                        hasEdgesFromTangentFaces = true;
                        allIntersection.AddRange(partialIntersection);
                    }
                    else if (partialIntersection != null && partialIntersection.Count > 0)
                    {
                        List<List<IntersectionInfo>> allCurveLoops = CurveCalculations.SplitIntoContinousCurveLoops(partialIntersection);
                        if (allCurveLoops == null || allCurveLoops.Count != 1)
                        {
                            errorMessage = Properties.Resources.string_DistribPathMultipleIntersections;
                            return null;
                        }
                        allIntersection.AddRange(partialIntersection);
                    }
                }
            }

            if (hasEdgesFromTangentFaces)
            {
                // Where tangent faces touch along several separate chains, one chain is chosen so
                // the path stays single.
                allIntersection = ChooseDistribPathWithEdgesFromTangentFaces(allIntersection);
                if (allIntersection == null || allIntersection.Count == 0)
                {
                    errorMessage = Properties.Resources.string_DistribPathMultipleIntersections;
                    return null;
                }
            }

            // Every pair's curves must join into one chain, or the path is reported as
            // discontinuous.
            List<List<IntersectionInfo>> allIntersectionLoop = CurveCalculations.SplitIntoContinousCurveLoops(allIntersection);
            if (allIntersectionLoop == null || allIntersectionLoop.Count != 1)
            {
                errorMessage = Properties.Resources.string_DiscontinousPath;
                return null;
            }

            IList<Curve> finalPath = new List<Curve>();

            foreach (IntersectionInfo ifi in allIntersectionLoop[0])
            {
                // A null entry or curve aborts with null and no message.
                if (ifi == null || ifi.CurveTrf == null)
                {
                    return null;
                }

                finalPath.Add(ifi.CurveTrf);
            }

            return finalPath;
        }

        /// <summary>
        /// With one loop the input is returned unchanged. With several, every loop must be
        /// tangent-only. The shortest loop is chosen, and among equal lengths the one whose smaller
        /// endpoint, by GeomUtils.isSmallerThen, is smallest, so the choice does not depend on loop
        /// order.
        /// </summary>
        private List<IntersectionInfo> ChooseDistribPathWithEdgesFromTangentFaces(List<IntersectionInfo> allIntersection)
        {
            List<List<IntersectionInfo>> distribCurveLoops = CurveCalculations.SplitIntoContinousCurveLoops(allIntersection);
            if (distribCurveLoops == null || distribCurveLoops.Count == 0)
            {
                return null;
            }
            if (distribCurveLoops.Count == 1)
            {
                return allIntersection;
            }

            double minDistance = double.MaxValue;
            XYZ minPoint = null;
            List<IntersectionInfo> result = null;
            foreach (List<IntersectionInfo> distribCurveLoop in distribCurveLoops)
            {
                if (!ContainsOnlyEdgesFromTangentFaces(distribCurveLoop))
                {
                    return null;
                }
                double partialLenght = IntersectionInfoUtils.GetTotalLenght(distribCurveLoop);
                XYZ start = distribCurveLoop[0].CurveTrf.GetEndPoint(0);
                XYZ end = distribCurveLoop[distribCurveLoop.Count - 1].CurveTrf.GetEndPoint(1);

                // Each loop is represented by the smaller of its two endpoints, so a loop compares
                // the same whichever way it runs.
                XYZ point = (GeomUtils.isSmallerThen(start, end)) ? start : end;

                if (minDistance > partialLenght)
                {
                    minDistance = partialLenght;
                    minPoint = point;
                    result = distribCurveLoop;
                }
                if (DoubleUtils.AreEqual(minDistance, partialLenght) && GeomUtils.isSmallerThen(point, minPoint))
                {
                    minDistance = partialLenght;
                    minPoint = point;
                    result = distribCurveLoop;
                }
            }

            return result;
        }

        /// <summary>
        /// A segment counts as a tangent edge when both face normals at its start point are
        /// parallel or opposite, with a dot product of 1 or -1. Any segment whose projection or
        /// normal fails makes the whole result not tangent-only.
        /// </summary>
        private bool ContainsOnlyEdgesFromTangentFaces(List<IntersectionInfo> partialIntersection)
        {
            if (partialIntersection == null)
            {
                return false;
            }
            foreach (IntersectionInfo ii in partialIntersection)
            {
                if (ii == null)
                {
                    return false;
                }
                XYZ normal1 = null;
                XYZ normal2 = null;
                IntersectionResult res1;
                ii.FirstFace.ProjectPointOnFace(ii.CurveTrf.GetEndPoint(0), out res1, null);
                if (res1 != null)
                {
                    normal1 = ii.FirstFace.ComputeNormal(res1.UVPoint);
                }
                if (normal1 == null)
                {
                    return false;
                }
                IntersectionResult res2;
                ii.SecondFace.ProjectPointOnFace(ii.CurveTrf.GetEndPoint(0), out res2, null);
                if (res2 != null)
                {
                    normal2 = ii.SecondFace.ComputeNormal(res2.UVPoint);
                }
                if (normal2 == null)
                {
                    return false;
                }
                double angle = normal1.DotProduct(normal2);
                if (!DoubleUtils.AreEqual(angle, 1.0) && !DoubleUtils.AreEqual(angle, -1.0))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The box is built from the start, middle and end of each curve only, so it can miss parts
        /// of a curve that bulge between those samples.
        /// </summary>
        public XYZ getMiddleOfBoundingBox(IList<Curve> curves)
        {
            BoundingBox bbox = new BoundingBox();
            foreach (Curve curve in curves)
            {
                bbox.AddPoint(curve.Evaluate(0.0, true));
                bbox.AddPoint(curve.Evaluate(0.5, true));
                bbox.AddPoint(curve.Evaluate(1.0, true));
            }
            return bbox.Min + (bbox.Max - bbox.Min) / 2.0;
        }

        /// <summary>
        /// Throws when there are no segments or no face normal can be found. The cross product of
        /// the face normal and the start tangent only chooses the sign, and the result is a copy of
        /// the plane normal or its negation.
        /// </summary>
        public XYZ GetHookNormal(IList<IntersectionInfo> orderedSegments, XYZ planeNormal)
        {
            XYZ hookNormal = new XYZ();

            if (orderedSegments == null || orderedSegments.Count <= 0)
            {
                throw new InvalidOperationException("Invalid method arguments");
            }

            XYZ pt = orderedSegments[0].CurveTrf.GetEndPoint(0);
            Transform procDeriv1 = orderedSegments[0].CurveTrf.ComputeDerivatives(0.0, true);
            XYZ deriv1Norm = procDeriv1.BasisX;

            XYZ faceNormAtEnd1 = null;
            // The first segment's own face is tried first, then AlternateFace when that gives no
            // normal.
            orderedSegments[0].FirstFace.ProjectPointOnSurface(pt, out faceNormAtEnd1);

            if (faceNormAtEnd1 == null)
            {
                if (orderedSegments[0].AlternateFace == null)
                {
                    throw new InvalidOperationException("No face normal");
                }

                orderedSegments[0].AlternateFace.ProjectPointOnSurface(pt, out faceNormAtEnd1);
                if (faceNormAtEnd1 == null)
                {
                    throw new InvalidOperationException("No altface normal");
                }
            }

            hookNormal = faceNormAtEnd1.CrossProduct(deriv1Norm);
            hookNormal = (hookNormal * -1.0).Normalize();

            double dotProd = hookNormal.DotProduct(planeNormal);
            // A dot product of exactly zero falls into the negated branch.
            if (dotProd > 0)
            {
                hookNormal = new XYZ(planeNormal.X, planeNormal.Y, planeNormal.Z);
            }
            else
            {
                hookNormal = new XYZ(-planeNormal.X, -planeNormal.Y, -planeNormal.Z);
            }

            return hookNormal;
        }

        /// <summary>
        /// Returns the index of the segment whose start point is nearest to prevPoint, or to the
        /// plane origin when prevPoint is null. Ties keep the earlier index, and an empty list
        /// gives -1.
        /// </summary>
        public int GetClosestBarToPoint(BarData bardata, XYZ prevPoint = null)
        {
            double minDistance = double.MaxValue;
            int startIndex = -1;

            XYZ origin = (prevPoint == null) ? bardata.planeOrigin : prevPoint;
            for (int i = 0; i < bardata.barSegments.Count; i++)
            {
                XYZ barStart = bardata.barSegments[i].CurveTrf.GetEndPoint(0);

                double distance = barStart.DistanceTo(origin);
                if (DoubleUtils.IsLessThan(distance, minDistance))
                {
                    startIndex = i;
                    minDistance = distance;
                }
            }

            return startIndex;
        }

        /// <summary>
        /// A closed loop is rotated to start at the segment nearest the path point. The first open
        /// bar is reversed if needed so it starts at the end nearer the plane origin. Later open
        /// bars are aligned to the previous bar. The returned list is a new list holding the same
        /// segment objects.
        /// </summary>
        public IList<IntersectionInfo> GetOrderedSegments(ref BarData bardata, BarData prevBar, BarData prevStirrup, ref IList<BarData> allBarData, IList<Curve> distribPath)
        {
            if (bardata.barSegments.Count <= 0)
            {
                throw new InvalidOperationException("Empty segment list");
            }

            IList<IntersectionInfo> orderedSegments = new List<IntersectionInfo>();

            bool isClosedPath = bardata.barSegments[0].CurveTrf.GetEndPoint(0).IsAlmostEqualTo(bardata.barSegments[bardata.barSegments.Count - 1].CurveTrf.GetEndPoint(1));

            if (isClosedPath)
            {
                XYZ pathPoint = null;
                if (distribPath != null)
                {
                    // When planes came from the straight path, the real path crosses this plane
                    // somewhere else than its origin. The crossing nearest to the origin is used
                    // as the loop's start point.
                    Plane plane = Plane.CreateByNormalAndOrigin(bardata.planeNormal, bardata.planeOrigin);
                    List<XYZ> pathIntersection = new List<XYZ>();
                    foreach (Curve curve in distribPath)
                    {
                        List<XYZ> intersections = DalbezaCurveUtils.IntersectWithCurve(plane, curve, DoubleUtils.GetTolerance());
                        if (intersections != null)
                        {
                            pathIntersection.AddRange(intersections);
                        }
                    }
                    if (pathIntersection.Count > 0)
                    {
                        XYZ origin = bardata.planeOrigin;
                        pathPoint = pathIntersection.OrderBy(xx => xx.DistanceTo(origin)).First();
                    }
                }

                ArrangeSegmentsCloserToPoint(ref bardata, pathPoint);
                // This runs when the first closed loop appears after earlier bars. Those bars are
                // realigned to it so all bars agree in direction.
                if (prevBar.barSegments != null && prevStirrup.barSegments == null)
                {
                    ReorderPreviousBars(ref allBarData, bardata);
                }
            }
            else if (prevBar.barSegments == null)
            {
                XYZ start = bardata.barSegments[0].CurveTrf.GetEndPoint(0);
                XYZ end = bardata.barSegments[bardata.barSegments.Count - 1].CurveTrf.GetEndPoint(1);

                // Reverses when the end is as near or nearer to the plane origin. With the end at
                // 1 and the start at 3, the reversed bar starts at the nearer point.
                if (DoubleUtils.IsLessOrAlmostEqual(end.DistanceTo(bardata.planeOrigin), start.DistanceTo(bardata.planeOrigin)))
                {
                    bardata.barSegments = IntersectionInfoUtils.GetReversedCurves(bardata.barSegments);
                }
            }
            else
            {
                // Every later open bar follows the previous one, so direction carries forward bar
                // by bar.
                BarGeomUtil.AlignBars(prevBar.barSegments, ref bardata.barSegments);
            }

            foreach (IntersectionInfo info in bardata.barSegments)
            {
                orderedSegments.Add(info);
            }

            if (orderedSegments.Count == 0)
            {
                throw new InvalidOperationException("Empty segment list");
            }

            return orderedSegments;
        }

        /// <summary>
        /// Offsets each segment by its face's Offset along offsetNorm. Runs of segments joined
        /// tangentially share one offset so their ends stay connected. Returns the unoffset loop
        /// when offsetting is disabled and null on any exception.
        /// </summary>
        public CurveLoop GetOffsetCurves(IList<IntersectionInfo> curveInfos, XYZ offsetNorm)
        {
            try
            {
                CurveLoop loop = new CurveLoop();

                // get base loop
                IList<double> offsetValues = new List<double>();
                foreach (IntersectionInfo info in curveInfos)
                {
                    loop.Append(info.CurveTrf);
                    // Offsets come from FirstFace only, even where a segment also has an alternate
                    // face.
                    offsetValues.Add(info.FirstFace.Offset);
                }

                if (!DebugModes.isOffsetEnabled())
                {
                    return loop;
                }

                // make consistent tangents
                double tol = DebugModes.GetToleranceBetweenTangentFaces();

                List<Tuple<int, int>> tangentIndices = new List<Tuple<int, int>>(); // identify tangent segments
                int count = 0;
                for (int i = 0; i < (curveInfos.Count - 1); ++i)
                {
                    Curve current = curveInfos[i].CurveTrf;
                    Curve next = curveInfos[i + 1].CurveTrf;

                    XYZ endTangentVec = current.ComputeDerivatives(1.0, true).BasisX.Normalize();
                    XYZ startTangentVec = next.ComputeDerivatives(0.0, true).BasisX.Normalize();

                    // Joins with an angle of 0, π or 2π within the tolerance count as tangent, so
                    // straight continuations and reversals both extend a run.
                    double angle = endTangentVec.AngleOnPlaneTo(startTangentVec, offsetNorm);

                    if (DoubleUtils.AreEqual(angle, 0.0, tol) || DoubleUtils.AreEqual(angle, Math.PI, tol) || DoubleUtils.AreEqual(angle, 2 * Math.PI, tol))
                    {
                        ++count;
                    }
                    else
                    {
                        if (count > 0)
                        {
                            // A run ending at join i covers segments i - count through i. With
                            // joins 1-2 and 2-3 tangent and join 3-4 not, i = 3 and count = 2 give
                            // the range [1, 4), which is segments 1, 2 and 3.
                            tangentIndices.Add(new Tuple<int, int>(i - count, i + 1));
                        }
                        count = 0;
                    }
                }
                if (count > 0)
                {
                    // A run reaching the last join covers up to the last segment. With 5 segments
                    // and joins 2-3 and 3-4 tangent, the range is [2, 5).
                    tangentIndices.Add(new Tuple<int, int>(curveInfos.Count - 1 - count, curveInfos.Count));
                }

                // adjust smallest offset for tangent curve-regions to bigger value
                foreach (Tuple<int, int> indexPair in tangentIndices)
                {
                    double savedValue = 0.0;
                    for (int i = indexPair.Item1; i < indexPair.Item2; ++i)
                    {
                        // The largest offset by magnitude wins and keeps its sign. Offsets 0.05,
                        // 0.1 and -0.2 all become -0.2.
                        if (Math.Abs(offsetValues[i]) > Math.Abs(savedValue))
                        {
                            savedValue = offsetValues[i];
                        }
                    }
                    for (int i = indexPair.Item1; i < indexPair.Item2; ++i)
                    {
                        offsetValues[i] = savedValue;
                    }
                }

                return CurveLoop.CreateViaOffset(loop, offsetValues, offsetNorm);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Where a curve does not start at the previous curve's end, a line is rebuilt to close the
        /// gap. A line is moved to start at the previous end. Otherwise a preceding line is
        /// stretched to end at the current start. If neither is a line or CurveLoop.Create throws,
        /// an unchanged copy of the loop is returned.
        /// </summary>
        private CurveLoop correctUnconnectedCurves(CurveLoop OriginalLoop)
        {
            try
            {
                List<Curve> ol = OriginalLoop.ToList<Curve>();
                IList<Curve> newLoop = new List<Curve>();
                newLoop.Add(ol[0]);
                for (int i = 1; i < ol.Count; i++)
                {
                    XYZ lPnt = ol[i].GetEndPoint(0);
                    XYZ pPnt = ol[i - 1].GetEndPoint(1);
                    if (!lPnt.IsAlmostEqualTo(pPnt))
                    {
                        Line nline = ol[i] as Line;
                        if (nline != null)
                        {
                            Line nl = Line.CreateBound(pPnt, nline.GetEndPoint(1));
                            newLoop.Add(nl);
                            continue;
                        }

                        Line pLine = ol[i - 1] as Line;
                        if (pLine != null)
                        {
                            // The stretched line keeps the start of the last curve already in
                            // newLoop, which may itself have been rebuilt in the previous step.
                            Line pl = Line.CreateBound(newLoop[newLoop.Count - 1].GetEndPoint(0), lPnt);
                            newLoop.RemoveAt(newLoop.Count - 1);
                            newLoop.Add(pl);
                            newLoop.Add(ol[i]);
                            continue;
                        }
                    }
                    newLoop.Add(ol[i]);
                }

                return CurveLoop.Create(newLoop);
            }
            catch
            {

            }
            return CurveLoop.CreateViaCopy(OriginalLoop);
        }

        /// <summary>
        /// Projects the path start onto the plane through the path end that has the given normal,
        /// and joins the two with a line. With normal Z, start (0,0,0) and end (5,3,10), the line
        /// runs from (0,0,0) to (0,0,10).
        /// </summary>
        private bool CreateStraightPath(XYZ planeNormal, IList<Curve> distribPath, ref IList<Curve> straightDistribPath, out string errMessage)
        {
            errMessage = "";
            try
            {
                Curve curve = null;
                Plane pl = Plane.CreateByNormalAndOrigin(planeNormal, distribPath[distribPath.Count - 1].GetEndPoint(1));
                UV uv;
                double dist;
                XYZ start = distribPath[0].GetEndPoint(0);
                pl.Project(start, out uv, out dist);
                // Rebuilds the projected point from the plane's origin and axes using the UV
                // result of Plane.Project.
                XYZ end = (pl.XVec * uv.U) + (pl.YVec * uv.V) + pl.Origin;

                if (!CheckPathLength(start.DistanceTo(end)))
                {
                    errMessage = Properties.Resources.string_bar_planes_too_close;
                    return false;
                }

                curve = Line.CreateBound(start, end);
                if (curve == null)
                {
                    return false;
                }
                straightDistribPath.Add(curve);
                return true;
            }
            catch { return false; }
        }

        private bool CheckPathLength(double length)
        {
            // The line must be at least forty times DoubleUtils' five-millimetre tolerance long.
            // Shorter lines are reported as bar planes too close.
            double tol = DoubleUtils.GetFiveMillimetersTolerance() * 40.0;
            if (length < tol)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A single loop is taken as it is. With several loops the one nearest the path point is
        /// taken, and if none qualifies this throws, which GenerateCurves turns into a false
        /// result.
        /// </summary>
        private void ComputeBarGeometry(ref BarData barData, List<List<IntersectionInfo>> barGeometries, IList<Curve> distribPath,
                                        IList<Curve> straightDistribPath, Plane cuttingPlane)
        {
            if (barGeometries.Count > 1)
            {
                XYZ ptOnPath = ComputePathPointForPlane(cuttingPlane, distribPath, straightDistribPath);

                int dummy;
                List<IntersectionInfo> closestIntersection = getIntersectionCloserToPath(barGeometries, ptOnPath, out dummy);
                if (closestIntersection == null)
                {
                    throw new InvalidOperationException("Unable to compute bar geometry");
                }
                barData.barSegments = closestIntersection;
            }
            else
            {
                barData.barSegments = barGeometries[0];
            }
        }

        /// <summary>
        /// Without a straight path the plane origin already lies on the distribution path and is
        /// returned. Otherwise the first curve giving a non-null intersection with the plane is
        /// used, and the crossing nearest to the plane origin is returned.
        /// </summary>
        private XYZ ComputePathPointForPlane(Plane cuttingPlane, IList<Curve> distribPath, IList<Curve> straightDistribPath)
        {
            if (straightDistribPath.Count == 0)
            {
                return cuttingPlane.Origin;
            }

            IList<XYZ> intersections = new List<XYZ>();
            foreach (Curve crv in distribPath)
            {
                intersections = DalbezaCurveUtils.IntersectWithCurve(cuttingPlane, crv, DoubleUtils.GetTolerance());
                if (intersections != null)
                {
                    break;
                }
            }

            XYZ ptOnPath = null;

            if (intersections == null)
            {
                ptOnPath = cuttingPlane.Origin;
            }
            else if (intersections.Count == 1)
            {
                ptOnPath = intersections[0];
            }
            else
            {
                double diff = double.MaxValue;
                foreach (XYZ pnt in intersections)
                {
                    if (DoubleUtils.IsLessThan(cuttingPlane.Origin.DistanceTo(pnt), diff))
                    {
                        diff = cuttingPlane.Origin.DistanceTo(pnt);
                        ptOnPath = pnt;
                    }
                }
            }
            return ptOnPath;
        }

        /// <summary>
        /// Returns false only when no loop can be picked, approximation fails or an exception
        /// occurs. In every other case some geometry is stored, stitched when possible and
        /// otherwise the approximated open loop.
        /// </summary>
        private bool StitchCurvesAsStirrup(RebarCurvesData data, ref BarData barData, List<List<IntersectionInfo>> barGeometries, IList<Curve> distribPath,
                                           IList<Curve> straightDistribPath, Plane cuttingPlane, List<Curve> untrimmedPath)
        {
            try
            {
                if (barGeometries.Count > 1)
                {
                    XYZ ptOnPath = ComputePathPointForPlane(cuttingPlane, distribPath, straightDistribPath);

                    int index;
                    List<IntersectionInfo> closestIntersection = getIntersectionCloserToPath(barGeometries, ptOnPath, out index);
                    if (closestIntersection == null)
                    {
                        return false;
                    }

                    // A nearest loop that is already closed only needs approximating.
                    if (BarGeomUtil.isClosedLoop(closestIntersection))
                    {
                        barData.barSegments = BarGeomUtil.GetAproximatedCurves(data, closestIntersection);
                        return true;
                    }

                    // search for and resolve intersections with path before main loop or after
                    List<int> loopsIntersectingPath;
                    int closestIntersectingIndex;
                    // Uses the untrimmed path, so loops crossing path parts trimmed away by start
                    // or end faces still count.
                    bool multiplePathIntersections = BarGeomUtil.MultiplePathIntersections(cuttingPlane, untrimmedPath, barGeometries, index,
                        out loopsIntersectingPath, out closestIntersectingIndex);

                    if (multiplePathIntersections)
                    {
                        List<List<IntersectionInfo>> nextLoops = new List<List<IntersectionInfo>>();
                        foreach (int i in loopsIntersectingPath)
                        {
                            nextLoops.Add(barGeometries[i]);
                        }
                        // Several crossing loops are stitched together starting from the crossing
                        // loop closest to the path.
                        if (nextLoops.Count > 1)
                        {
                            return BarGeomUtil.StitchMultipleLoops(data, ref barData, nextLoops, closestIntersectingIndex);
                        }
                    }

                    // Without extra crossings, all loops are stitched around the main loop when
                    // possible.
                    if (!multiplePathIntersections && BarGeomUtil.StitchMultipleLoops(data, ref barData, barGeometries, index))
                    {
                        return true;
                    }

                    List<IntersectionInfo> approximatedCurves = BarGeomUtil.GetAproximatedCurves(data, barGeometries[index]);
                    if (approximatedCurves == null)
                    {
                        return false;
                    }

                    // If stitching fails, the main loop is closed on its own, and as a last resort
                    // it is stored open.
                    if (BarGeomUtil.StitchSingleLoop(data, ref barData, approximatedCurves))
                    {
                        return true;
                    }

                    barData.barSegments = approximatedCurves;
                    return true;
                }
                else
                {
                    List<IntersectionInfo> approximatedCurves = BarGeomUtil.GetAproximatedCurves(data, barGeometries[0]);
                    if (approximatedCurves == null)
                    {
                        return false;
                    }

                    if (BarGeomUtil.StitchSingleLoop(data, ref barData, approximatedCurves))
                    {
                        return true;
                    }

                    barData.barSegments = approximatedCurves;
                    return true;
                }
            }

            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends each segment separately through the AddBarGeometry round trip, so one segment can
        /// come back as several curves. Each returned curve gets a copy of the segment's
        /// IntersectionInfo, keeping its face data. Throws when a segment is rejected.
        /// </summary>
        private void ApproximateSegments(RebarCurvesData data, ref IList<IntersectionInfo> orderedSegments)
        {
            IList<IntersectionInfo> iifiList = new List<IntersectionInfo>();
            IList<Curve> curves = new List<Curve>();

            foreach (IntersectionInfo ifi in orderedSegments)
            {
                curves.Add(ifi.CurveTrf);
                if (data.AddBarGeometry(curves) != RebarFreeFormValidationResult.Success)
                {
                    throw new InvalidOperationException("Unable to approximate the given curves");
                }
                curves = data.GetAddedBarGeometry(0);
                data.ClearAllAddedBarGeometry();

                foreach (Curve crv in curves)
                {
                    IntersectionInfo iifi = new IntersectionInfo(ifi);
                    iifi.CurveTrf = crv;
                    iifiList.Add(iifi);
                }
                curves.Clear();
            }

            // The list is refilled in place. It is the new list from GetOrderedSegments, so
            // barData.barSegments is not affected.
            orderedSegments.Clear();

            foreach (IntersectionInfo iifi in iifiList)
            {
                orderedSegments.Add(iifi);
            }
        }

        /// <summary>
        /// Adds each loop in list order, which makes list position the bar index for hook normals.
        /// Any rejected loop ends with false and no message, and loops added before it are not
        /// removed here.
        /// </summary>
        private bool ApplyBarGeometriesAndHookNormals(RebarCurvesData data, IList<BarData> allBarData)
        {
            for (int i = 0; i < allBarData.Count; i++)
            {
                RebarFreeFormValidationResult addResult = data.AddBarGeometry(allBarData[i].orderedLoop);
                if (addResult != RebarFreeFormValidationResult.Success)
                {
                    return postMessageAndReturnFalse(data, "");
                }
                data.GetRebarUpdateCurvesData().SetHookPlaneNormalForBarIdx(0, i, allBarData[i].hookNormal);
                data.GetRebarUpdateCurvesData().SetHookPlaneNormalForBarIdx(1, i, allBarData[i].hookNormal);
            }
            return true;
        }

        /// <summary>
        /// Rotates the segment list to start at the one nearest prevPnt, or the plane origin when
        /// it is null. With 4 segments and nearest index 2, the order becomes 2, 3, 0, 1.
        /// </summary>
        private void ArrangeSegmentsCloserToPoint(ref BarData bardata, XYZ prevPnt)
        {
            IList<IntersectionInfo> arrangedSegments = new List<IntersectionInfo>();
            int startIndex = GetClosestBarToPoint(bardata, prevPnt);
            for (int i = 0; i < bardata.barSegments.Count; i++)
            {
                int arrangedIndex = (startIndex + i) % bardata.barSegments.Count;
                arrangedSegments.Add(bardata.barSegments[arrangedIndex]);
            }

            bardata.barSegments.Clear();
            bardata.barSegments.AddRange(arrangedSegments);
        }

        /// <summary>
        /// Aligns each earlier bar to the stirrup. When AlignBars reports a change, the already
        /// offset loop is flipped and the hook normal negated so both match the new segment order.
        /// </summary>
        private void ReorderPreviousBars(ref IList<BarData> prevBars, BarData stirrup)
        {
            for (int i = 0; i < prevBars.Count; i++)
            {
                BarData barData = prevBars[i];
                if (BarGeomUtil.AlignBars(stirrup.barSegments, ref barData.barSegments))
                {
                    barData.orderedLoop.Flip();
                    barData.hookNormal *= -1;
                }
                // Writing the element back keeps the change whether BarData is a value type or a
                // reference type.
                prevBars[i] = barData;
            }
        }

    }
}
