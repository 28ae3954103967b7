/*
 * Implements the rebar update server for free-form longitudinal bars: the host calls it to
 * generate bar curves, to name and place handles, and to trim or extend bars. GenerateCurves
 * gathers the custom constraints into host, start and end composed faces. From these it builds
 * either one bar from the host–start intersection or, for a set, start and end bars that
 * RebarSetsUtils aligns and interpolates. TrimExtendCurves trims the first bar against its
 * constraints and computes hook normals before and after trimming. OldBar is shared across calls:
 * curve generation passes it to BarGeomUtil, and trimming reads its first bar for the mirror flip.
 * Threading strategies are chosen once, when the server is constructed.
 */
namespace RebarMorphedServer
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExternalService;
    using Autodesk.Revit.DB.Structure;
    using RebarMorphedServer.Properties;
    using RebarMorphedServer.ThreadUtils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    internal class LongitudinalReinfServer : IRebarUpdateServer, IExternalServer
    {
        private System.Guid ServerGUID2018 = new System.Guid("26046CB6-7954-47A3-AB4F-EE3A7E35A2EC");
        private System.Guid ServerGUID2019 = new System.Guid("88E37C6B-3AD6-4DE3-A610-FCADCBB3021C");
        /// <summary>
        /// Bar curves kept between calls through BarGeomUtil.KeepDirectionForFirstBar;
        /// TrimExtendCurves reads only its first entry.
        /// </summary>
        private IList<IList<Curve>> OldBar;
        private ThreadedBehavior isolineThreadedBehavior;
        private ThreadedBehavior morphedBarsComputationBehavior;

        public LongitudinalReinfServer()
        {
            // The debug file is consulted only here, so later edits to this switch do not affect
            // an existing server.
            if (DebugModes.MultithreadedMorphedServer())
            {
                this.isolineThreadedBehavior = new MultiThreadIsolineBehavior();
                this.morphedBarsComputationBehavior = new MultiThreadedMorphedBarsComputationBehavior();
            }
            else
            {
                this.isolineThreadedBehavior = new SingleThreadIsolineBehavior();
                this.morphedBarsComputationBehavior = new SingleThreadedMorphedBarsComputationBehavior();
            }
        }

        public bool GenerateCurves(RebarCurvesData data)
        {
            try
            {
                // A change limited to workshop instructions leaves the geometry as it is and
                // reports success.
                if (ConstraintsUtils.areOnlyWorkshopInstructionsChanged(data.GetRebarUpdateCurvesData()))
                {
                    return true;
                }
                DoubleUtils.SetShortCurveLenghtTollerance(data.GetRebarUpdateCurvesData().GetDocument().Application.ShortCurveTolerance);
                // The intersection cache is reset on every regeneration, before the constraints
                // are turned into faces and intersected.
                SolidIntersections.InitSolidIntersectionCache();
                ComposedFace HostFace = null;
                ComposedFace StartFace = null;
                ComposedFace EndFace = null;
                if (!this.PreprocessConstraints(data, out HostFace, out StartFace, out EndFace))
                {
                    return false;
                }
                // Single uses only host and start faces; the four set rules also need end faces.
                // Any other layout rule falls through and returns false, and so does any
                // exception.
                switch (data.GetRebarUpdateCurvesData().GetLayoutRule())
                {
                    case RebarLayoutRule.Single:
                        return this.ProcessSingleRebar(data, HostFace, StartFace);

                    case RebarLayoutRule.FixedNumber:
                    case RebarLayoutRule.MaximumSpacing:
                    case RebarLayoutRule.NumberWithSpacing:
                    case RebarLayoutRule.MinimumClearSpacing:
                        return this.ProcessFixedNumberRebars(data, HostFace, StartFace, EndFace, data.GetRebarUpdateCurvesData().GetLayoutRule());
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public bool GetCustomHandleName(RebarHandleNameData handleNameData)
        {
            // Only the three custom handles get names; any other tag returns false.
            switch (handleNameData.GetCustomHandleTag())
            {
                case (int)BarHandle.ReinforcedHandle:
                    handleNameData.SetCustomHandleName(Resources.string_host_surface);
                    break;

                case (int)BarHandle.AlignedHandleStart:
                    handleNameData.SetCustomHandleName(Resources.string_start_surface);
                    break;

                case (int)BarHandle.AlignedHandleEnd:
                    handleNameData.SetCustomHandleName(Resources.string_end_surface);
                    break;

                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Registers the three custom handles plus the start and end handles. The numeric tags are
        /// the BarHandle values, so tag 0 is the host surface.
        /// </summary>
        public bool GetCustomHandles(RebarHandlesData data)
        {
            data.AddCustomHandle((int)BarHandle.ReinforcedHandle);
            data.AddCustomHandle((int)BarHandle.AlignedHandleStart);
            data.AddCustomHandle((int)BarHandle.AlignedHandleEnd);
            // The positions of the start and end handles are set in GetHandlesPosition along with
            // the three custom handles.
            data.SetStartHandle((int)BarHandle.StartHandle);
            data.SetEndHandle((int)BarHandle.EndHandle);
            return true;
        }

        public string GetDescription()
        {
            return Resources.string_external_server_description;
        }

        /// <summary>
        /// Each bar's geometry is given to the positioner before any position is read from it; any
        /// exception makes the call fail.
        /// </summary>
        public bool GetHandlesPosition(RebarHandlePositionData data)
        {
            try
            {
                int numberOfBars = data.GetNumberOfBars();
                RebarHandlePositioner positioner = new RebarHandlePositioner();
                for (int i = 0; i < numberOfBars; i++)
                {
                    positioner.AddRebar(data.GetBarGeometry(i));
                }
                data.SetPosition((int)BarHandle.ReinforcedHandle, positioner.ReinforcedHandle);
                data.SetPosition((int)BarHandle.AlignedHandleStart, positioner.AlignedHandleStart);
                data.SetPosition((int)BarHandle.AlignedHandleEnd, positioner.AlignedHandleEnd);
                data.SetPosition((int)BarHandle.StartHandle, positioner.StartHandle);
                data.SetPosition((int)BarHandle.EndHandle, positioner.EndHandle);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public string GetName()
        {
            return Resources.string_external_server_name;
        }

        public System.Guid GetServerId()
        {
            return this.ServerGUID2019;
        }

        public ExternalServiceId GetServiceId()
        {
            return ExternalServices.BuiltInExternalServices.RebarUpdateService;
        }

        public string GetVendorId()
        {
            return "ADSK";
        }

        /// <summary>
        /// The out faces are created before any check, so callers get non-null objects even on
        /// failure. Each target of each constraint becomes a DalbezaFace in the composed face for
        /// its handle tag, which keeps the signed offset of largest magnitude, e.g. -5 over 3. Tags
        /// other than the three custom handles are ignored. It fails if any target's offset cannot
        /// be read, if host or start faces are not valid, or if host faces come from more than one
        /// element; the last three set an error message.
        /// </summary>
        private bool PreprocessConstraints(RebarCurvesData data, out ComposedFace HostFace, out ComposedFace StartFace, out ComposedFace EndFace)
        {
            HostFace = new ComposedFace();
            StartFace = new ComposedFace();
            EndFace = new ComposedFace();
            if (data == null)
            {
                return false;
            }
            RebarUpdateCurvesData rebarUpdateCurvesData = data.GetRebarUpdateCurvesData();
            IList<RebarConstraint> customConstraints = rebarUpdateCurvesData.GetCustomConstraints();
            if (customConstraints == null)
            {
                return false;
            }
            foreach (RebarConstraint constraint in customConstraints)
            {
                int numberOfTargets = constraint.NumberOfTargets;
                BarHandle customHandleTag = (BarHandle) constraint.GetCustomHandleTag();
                for (int i = 0; i < numberOfTargets; i++)
                {
                    DalbezaFace face = new DalbezaFace(constraint, i);
                    double offset;
                    if (!ConstraintsUtils.getOffsetFromConstraintAtTarget(rebarUpdateCurvesData, constraint, i, out offset))
                    {
                        return false;
                    }
                    if (customHandleTag == BarHandle.ReinforcedHandle)
                    {
                        if (Math.Abs(offset) > Math.Abs(HostFace.Offset))
                        {
                            HostFace.Offset = offset;
                        }
                        HostFace.Faces.Add(face);
                    }
                    else if (customHandleTag == BarHandle.AlignedHandleStart)
                    {
                        if (Math.Abs(offset) > Math.Abs(StartFace.Offset))
                        {
                            StartFace.Offset = offset;
                        }
                        StartFace.Faces.Add(face);
                    }
                    else if (customHandleTag == BarHandle.AlignedHandleEnd)
                    {
                        if (Math.Abs(offset) > Math.Abs(EndFace.Offset))
                        {
                            EndFace.Offset = offset;
                        }
                        EndFace.Faces.Add(face);
                    }
                }
            }
            if (!HostFace.ContainsValidFaces())
            {
                data.GetRebarUpdateCurvesData().ErrorMessage = Resources.string_no_host_faces_selected;
                return false;
            }
            if (!StartFace.ContainsValidFaces())
            {
                data.GetRebarUpdateCurvesData().ErrorMessage = Resources.string_no_start_faces_selected;
                return false;
            }
            if ((from x in HostFace.Faces select x.Reference.ElementId).Distinct<ElementId>().Count<ElementId>() > 1)
            {
                data.GetRebarUpdateCurvesData().ErrorMessage = Resources.string_host_faces_from_diff_elems;
                return false;
            }
            return true;
        }

        private bool ProcessFixedNumberRebars(RebarCurvesData data, ComposedFace HostFace, ComposedFace StartFace, ComposedFace EndFace, RebarLayoutRule layoutRule)
        {
            // End faces are checked here rather than in PreprocessConstraints, because the single
            // layout does not use them.
            if (!EndFace.ContainsValidFaces())
            {
                data.GetRebarUpdateCurvesData().ErrorMessage = Resources.string_no_end_faces_selected;
                return false;
            }
            int barsNumber = data.GetRebarUpdateCurvesData().GetBarsNumber();
            // A fixed number of one is built like a single bar, from the host and start faces.
            if ((layoutRule == RebarLayoutRule.FixedNumber) && (barsNumber == 1))
            {
                return this.ProcessSingleRebar(data, HostFace, StartFace);
            }
            List<IntersectionInfo> startCurves = ConstraintsUtils.GetOffsettedIntersectionBetweenFaces(data, HostFace, StartFace);
            if ((startCurves == null) || (startCurves.Count == 0))
            {
                return false;
            }
            // Runs after the start curves are computed and before the end curves, updating OldBar
            // by reference.
            BarGeomUtil.KeepDirectionForFirstBar(data, ref this.OldBar);
            List<IntersectionInfo> endCurves = ConstraintsUtils.GetOffsettedIntersectionBetweenFaces(data, HostFace, EndFace);
            if ((endCurves == null) || (endCurves.Count == 0))
            {
                return false;
            }
            RebarSetsUtils utils = new RebarSetsUtils(barsNumber, data, startCurves, endCurves, layoutRule, HostFace.Faces, HostFace.Offset);
            utils.AllignStartEndRebars();
            // With exactly two bars in a fixed number, the aligned start and end bars make up the
            // whole set. Otherwise interpolating lines are generated first and the bar set is
            // built from them, each step using the threading strategy chosen at construction.
            if ((layoutRule == RebarLayoutRule.FixedNumber) && (barsNumber == 2))
            {
                if (data.AddBarGeometry(utils.StartRebarCurves.GetCurves()) != RebarFreeFormValidationResult.Success)
                {
                    return false;
                }
                if (data.AddBarGeometry(utils.EndRebarCurves.GetCurves()) != RebarFreeFormValidationResult.Success)
                {
                    return false;
                }
            }
            else
            {
                if (!utils.GenerateInterpolatingLines(this.isolineThreadedBehavior))
                {
                    return false;
                }
                if (!utils.CreateBarGeometrySet(this.morphedBarsComputationBehavior))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one bar from the offset intersection of the two composed faces; an empty
        /// intersection or rejected geometry returns false.
        /// </summary>
        private bool ProcessSingleRebar(RebarCurvesData data, ComposedFace FirstFace, ComposedFace SecondFace)
        {
            List<IntersectionInfo> interList = ConstraintsUtils.GetOffsettedIntersectionBetweenFaces(data, FirstFace, SecondFace);
            if ((interList == null) || (interList.Count == 0))
            {
                return false;
            }
            BarGeomUtil.KeepDirectionForFirstBar(data, ref this.OldBar);
            if (data.AddBarGeometry(interList.GetCurves()) != RebarFreeFormValidationResult.Success)
            {
                return false;
            }
            return true;
        }

        public bool TrimExtendCurves(RebarTrimExtendData Data)
        {
            try
            {
                // With trimming switched off, the bar is left unchanged and success is reported.
                if (!DebugModes.isTrimExtendEnabled())
                {
                    return true;
                }
                if (ConstraintsUtils.areOnlyWorkshopInstructionsChanged(Data.GetRebarUpdateCurvesData()))
                {
                    return true;
                }
                DoubleUtils.SetShortCurveLenghtTollerance(Data.GetRebarUpdateCurvesData().GetDocument().Application.ShortCurveTolerance);
                // Only bar 0 is trimmed and extended.
                List<int> barIndexes = new List<int> { 0 };
                RebarCurveContainer barGeom = new RebarCurveContainer(Data);
                RebarConstraintFinder finder = new RebarConstraintFinder(Data, barGeom, barIndexes, false);
                IList<Curve> oldBars = (this.OldBar == null) ? null : this.OldBar[0];
                barGeom.FlipCurveDirectionForMirror(finder, oldBars);
                // The generator is created before trimming so it captures hook normals from the
                // untrimmed curves. After a successful trim the normals are recomputed, and the
                // hooks are written to the data in either case.
                LongitudinalHookGenerator generator = new LongitudinalHookGenerator(barGeom, finder.HostFaces);
                if (TrimExtendUtils.ExecuteTrimExtend(barGeom, finder))
                {
                    generator.ComputeFinalHookNormals(barGeom, finder.HostFaces);
                }
                barGeom.SetBarHooks(Data.GetRebarUpdateCurvesData());
                return true;
            }
            catch (InvalidTrimExtendFaceException)
            {
                // Invalid trim faces are reported through the error message; any other exception
                // makes the call fail with no message.
                Data.GetRebarUpdateCurvesData().ErrorMessage = Resources.string_trim_extend_invalid_faces;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The values serve as integer handle tags, so their order is fixed: ReinforcedHandle is 0,
        /// the tag LongitudinalHookGenerator searches for.
        /// </summary>
        public enum BarHandle
        {
            ReinforcedHandle,
            AlignedHandleStart,
            AlignedHandleEnd,
            StartHandle,
            EndHandle
        }
    }
}
