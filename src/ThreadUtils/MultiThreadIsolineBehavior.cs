using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Threading.Tasks;

namespace RebarMorphedServer.ThreadUtils
{
    internal class MultiThreadIsolineBehavior : IsolineThreadedBehavior
    {
        public override void Execute(ref ThreadedComputationData tcData)
        {
            if (!(tcData is IsolineThreadedComputationData))
                return;
            IsolineThreadedComputationData itcData = tcData as IsolineThreadedComputationData;
            int isolineNB = DebugModes.GetIsolineNumber();
            Boolean isomorphing = false;

            // Starts with one slot; the equal-count branch resizes it to fit, the other branch
            // resizes it to the interior point count.
            Task<ComputeIsolineTaskResult>[] computeIsolinesTasks = new Task<ComputeIsolineTaskResult>[1];
            if (itcData.StartRebarCurves.Count == itcData.EndRebarCurves.Count)
            {
                isomorphing = true;
                Task<ComputeControlPointsTaskResult>[] computeControlPointsTasks = new Task<ComputeControlPointsTaskResult>[itcData.StartRebarCurves.Count];

                for (int i = 0; i < itcData.StartRebarCurves.Count; i++)
                {
                    computeControlPointsTasks[i] = Task<ComputeControlPointsTaskResult>.Factory.StartNew((object index) =>
                    {
                        return ComputeControlPoints((int)index, itcData, isolineNB);
                    }, i);
                }

                // All control point tasks must finish before their results size and fill the
                // isoline task array.
                Task.WaitAll(computeControlPointsTasks);

                CreateIsolineComputationTasks(ref computeIsolinesTasks, computeControlPointsTasks, itcData);
            }
            else
            {
                List<PointOnBar> startControlPoints;
                List<PointOnBar> endControlPoints;

                int maxIsolines = itcData.StartRebarCurves.Count > itcData.EndRebarCurves.Count ?
                    itcData.StartRebarCurves.Count : itcData.EndRebarCurves.Count;

                maxIsolines *= isolineNB; // NB isolines
                GenerateIsolineEnds(
                        itcData.UtilitiesInstance,
                        itcData.StartRebarCurves,
                        itcData.EndRebarCurves,
                        out startControlPoints,
                        out endControlPoints,
                        maxIsolines
                    );

                // Resize task array.
                Array.Resize<Task<ComputeIsolineTaskResult>>(ref computeIsolinesTasks, startControlPoints.Count - 2);

                for (int i = 1; i < startControlPoints.Count - 1; i++)
                {
                    // Task index idx maps to control point idx + 1 because the loop starts at the
                    // second point.
                    computeIsolinesTasks[i-1] = Task<ComputeIsolineTaskResult>.Factory.StartNew((object idx) =>
                    {
                        return ComputeIsolineForControlPointWhenDifferentNbOfStartEndCurves(
                            (int)idx,
                            startControlPoints[(int)idx + 1],
                            endControlPoints[(int)idx + 1],
                            itcData
                        );
                    }, i - 1);
                }
            }

            // Results are read only after every task has finished, so Result never blocks in the
            // processing step.
            Task.WaitAll(computeIsolinesTasks);
            ProcessTaskResults(computeIsolinesTasks, ref itcData, isomorphing);
        }

        /// <summary>
        /// For every iso_control point computed earlier, a task will be created
        /// for every iso_control point in the matching geometry.
        /// </summary>
        /// <param name="computeIsolinesTasks"> A list of tasks to create. </param>
        /// <param name="computeControlPointsTasks"> A list of task that has been computed and has results inside.</param>
        /// <param name="itcData"> Threaded computation data.</param>
        private void CreateIsolineComputationTasks(
            ref Task<ComputeIsolineTaskResult>[] computeIsolinesTasks,
            Task<ComputeControlPointsTaskResult>[] computeControlPointsTasks,
            IsolineThreadedComputationData itcData)
        {
            for (int i = 0; i < computeControlPointsTasks.Length; i++)
            {
                ComputeControlPointsTaskResult ccptr = computeControlPointsTasks[i].Result;
                int index = ccptr.index;

                // Grows the array so the slot block for this pair fits; assumes every pair yields
                // the same control point count, since slot position is index times this pair's
                // count.
                if ((index + 1) * ccptr.startControlPoints.Count > computeIsolinesTasks.Length)
                    Array.Resize<Task<ComputeIsolineTaskResult>>(
                            ref computeIsolinesTasks,
                            (index + 1) * ccptr.startControlPoints.Count
                        );

                for (int j = 0; j < ccptr.startControlPoints.Count; j++)
                {
                    // index of task in computeIsolinesTasks
                    // (j + index * ccptr.startControlPoints.Count)

                    ComputeIsolineTaskParameters ctp = new ComputeIsolineTaskParameters(ccptr);
                    // Each task gets its own parameters object so the lambda does not capture the
                    // loop variable j.
                    ctp.index = j;
                    // Slot j + index * count keeps isolines in pair order, e.g. pair 2 with 5
                    // points fills slots 10 to 14, so results stay ordered regardless of task
                    // completion.
                    computeIsolinesTasks[(j + index * ccptr.startControlPoints.Count)] =
                        Task<ComputeIsolineTaskResult>.Factory.StartNew(
                            (object param) =>
                            {
                                ComputeIsolineTaskParameters pr = (ComputeIsolineTaskParameters)param;

                                return ComputeIsolineForControlPointAt(
                                    pr.index,
                                    pr.param.originatingEdge,
                                    pr.param.startControlPoints,
                                    pr.param.endControlPoints,
                                    itcData.StartRebarCurves[pr.param.index].CurveTrf,
                                    pr.param.index,
                                    itcData
                                );
                            }, ctp
                        );
                }
            }
        }

        /// <summary>
        /// This method computes the control points for an opposing pair of rebar curves.
        /// </summary>
        /// <param name="index"> The position of the rebar curve pair in the lists.</param>
        private ComputeControlPointsTaskResult ComputeControlPoints(int index, IsolineThreadedComputationData itcData, int isolineNB)
        {
            ComputeControlPointsTaskResult ret = new ComputeControlPointsTaskResult();

            ret.index = index;
            ret.startControlPoints = PointOnBar.TesselateIntersection(itcData.StartRebarCurves[index], isolineNB);
            ret.endControlPoints = PointOnBar.TesselateIntersection(itcData.EndRebarCurves[index], isolineNB);
            ret.originatingEdge = GetCorespondingEdgeForIntersectionCurve(
                itcData.UtilitiesInstance,
                itcData.StartRebarCurves[index].FirstFace,
                itcData.StartRebarCurves[index].OriginalIntersectionTrf
            );

            return ret;
        }

        /// <summary>
        /// Processes the tasks done in parallel to compute iso_curves and puts it
        /// in the container that holds the iso_lines for the current computation.
        /// </summary>
        /// <param name="computeIsolinesTasks"> The task containing the results of the Iso_lines</param>
        /// <param name="itcData"> The data that holds the data for the current computation.</param>
        /// <param name="removeOverlappingIsolines"> If this flag is true then when a overlapping iso_line
        /// is found, the longer iso_line is deleted. If the overlapping iso_lines differ too much, the method
        /// will return with an error.</param>
        private void ProcessTaskResults(Task<ComputeIsolineTaskResult>[] computeIsolinesTasks,
            ref IsolineThreadedComputationData itcData, Boolean removeOverlappingIsolines)
        {
            DalbezaCurve[] isolineArr = new DalbezaCurve[computeIsolinesTasks.Length];

            // Stops on the first task error or if fewer than two non-null isolines remain;
            // isolines are then left untouched.
            if (!FilterTaskResults(computeIsolinesTasks, itcData, ref isolineArr))
                return;

            // Delete same start point isolines
            if (removeOverlappingIsolines)
                if (!RemoveOverlappingIsolines(ref isolineArr))
                {
                    itcData.ErrorMessage = Properties.Resources.string_no_valid_direction_for_switch_face;
                    return;
                }
            // Null removal runs after overlap removal because overlap checks rely on the fixed
            // stride of nBIsolines per pair.
            RemoveNullIsolines(ref isolineArr);

            itcData.Isolines.AddRange(isolineArr);
        }

        /// <summary>
        /// Filters the task results for exceptions and replaces the null isolines with nulls in
        /// the isolineArr.
        /// </summary>
        /// <param name="computeIsolinesTasks"> The array of task counting the results.</param>
        /// <param name="itcData"> The computation data.</param>
        /// <param name="isolineArr"> The isoline array where each isolins is set to its place.</param>
        /// <returns> True if the filtere was a success. False if an exception was thrown or the filter ended with
        /// less than two iso_lines for the current computation.</returns>
        private bool FilterTaskResults(Task<ComputeIsolineTaskResult>[] computeIsolinesTasks,
            IsolineThreadedComputationData itcData, ref DalbezaCurve[] isolineArr)
        {
            int nb = 0;
            foreach (Task<ComputeIsolineTaskResult> resTask in computeIsolinesTasks)
            {
                ComputeIsolineTaskResult res = resTask.Result;
                if (res.throwedException)
                {
                    itcData.ErrorMessage = res.errorMessage;
                    return false;
                }
                else
                {
                    if (res.isoline == null)
                        nb++;

                    isolineArr[res.isolineIdx] = res.isoline;
                }
            }

            // At least two real isolines are needed to bound the interpolated bars.
            if (isolineArr.Length - nb < 2)
                return false;
            return true;
        }

        /// <summary>
        /// Deletes the null isolines replacing them in the array.
        /// </summary>
        /// <param name="isolineArr"> The array of iso_curves.</param>
        private void RemoveNullIsolines(ref DalbezaCurve[] isolineArr)
        {
            int nb = 0;
            // Walking backward means a shift never moves an unchecked null into an already checked
            // slot.
            for (int i = isolineArr.Length - 1; i >= 0; i--)
                if (isolineArr[i] == null)
                {
                    nb++;
                    for (int j = i; j < isolineArr.Length - 1; j++)
                        isolineArr[j] = isolineArr[j + 1];
                }
            Array.Resize<DalbezaCurve>(ref isolineArr, isolineArr.Length - nb);
        }

        /// <summary>
        /// Removes the overlapping isolines - having the same start point -
        /// from the list of iso_lines.
        /// Prior to this step, the start control point of the two rebar curve have been genereted
        /// using an iso_line with m = 2 - this means only the end points of the rebar_curves
        /// are used to create the start control points;
        /// because the end points need to be on the same parabola we know that the distance between the rebar curves
        /// is almost the same throughout the curves - not absolutely the same because of the different curvature and shape.
        ///
        /// Because of this, same start iso_lines should have the same start control points. The tolerance is determined
        /// by the TOLERANCE_SAME_START_POINT_ISOLINES.
        ///
        /// It is important that this tolerance is greater than 1. A bigger number will delete more iso_lines.
        ///
        /// When tow iso_lines with same start point are found, if realiable, the longer iso_line is deleted.
        /// If the length difference between the two is huge, the method returns false, meaning that
        /// there is no valid direction for the iso_line or no valid direction for the switch face in the current face.
        /// </summary>
        /// <param name="isolines">The iso_curves list.</param>
        /// <returns> True if everything went well and false if two overlapping iso_lines differ too much.</returns>
        private Boolean RemoveOverlappingIsolines(ref DalbezaCurve[] isolines)
        {
            int nBIsolines = DebugModes.GetIsolineNumber();
            double same_start_point_tolerance = DebugModes.GetSameStartEndPointIsolineTolerance();


            int nbOfHoles = 0;
            // Compares the first isoline of each pair block with the last of the previous one,
            // e.g. with 4 per pair, indices 4 and 3, 8 and 7.
            for (int i = nBIsolines; i < isolines.Length - nbOfHoles; i += nBIsolines)
            {
                DalbezaCurve isolineCurr = isolines[i];
                DalbezaCurve isolinePrec = isolines[i - 1];

                if (isolineCurr != null && isolinePrec != null
                    && isolineCurr.ControlPoints.Count >= 2 && isolinePrec.ControlPoints.Count >= 2)
                {
                    // A ratio near one means both start at the shared point; e.g. tolerance 0.1
                    // accepts ratios strictly between 0.9 and 1.1.
                    double differenceAt0 = isolineCurr.ApproximateLength / isolinePrec.ApproximateLength;

                    // A ratio outside the tolerance means the two lines diverge too much, and the
                    // whole computation fails.
                    if (DoubleUtils.IsLessThan(1.0 - same_start_point_tolerance, differenceAt0, 1e-09) &&
                        DoubleUtils.IsLessThan(differenceAt0, 1.0 + same_start_point_tolerance, 1e-09))
                    {
                        // Deletes the longer one
                        int idxToDel = i;
                        if (!DoubleUtils.IsLessThan(isolinePrec.ApproximateLength, isolineCurr.ApproximateLength, 1e-09))
                            idxToDel -= 1;

                        for (int j = idxToDel; j < isolines.Length - 1; j++)
                        {
                            isolines[j] = isolines[j + 1];
                        }
                        nbOfHoles++;
                        // After a shift the block boundary moves back by one, so i is decremented
                        // to keep the stride aligned with the shortened array.
                        i--;
                    }
                    else
                        return false;
                }
            }
            Array.Resize<DalbezaCurve>(ref isolines, isolines.Length - nbOfHoles);
            return true;
        }

        /// <summary>
        /// This method will computes the iso_lines, given
        /// the controlPointIndex, the start and end point of the it and the additional data need
        /// to compute this bewteen the two referenced faces.
        /// </summary>
        /// <param name="controlPointIndex">The index of the control point whose iso_lines we compute.</param>
        /// <param name="originatingEdge">The edge we use to determine the direction.</param>
        /// <param name="startControlPoints">A list of start control points for the iso_line.</param>
        /// <param name="endControlPoints">A list of end control points for the iso_line.</param>
        /// <param name="startRebarCurve">The associated transformation of the rebar.</param>
        /// <param name="controlPointsTaskIndex"> The index of the task when the control points were generated.</param>
        /// <param name="itcData"> The threaded computation data.</param>
        /// <returns> The computation result wrapped around a task result.</returns>
        private ComputeIsolineTaskResult ComputeIsolineForControlPointAt(int controlPointIndex, Curve originatingEdge,
            List<PointOnBar> startControlPoints, List<PointOnBar> endControlPoints, Autodesk.Revit.DB.Curve startRebarCurve,
            int controlPointsTaskIndex, IsolineThreadedComputationData itcData)
        {
            ComputeIsolineTaskResult ret = new ComputeIsolineTaskResult();

            // Same slot formula as the task array, so FilterTaskResults puts each isoline back in
            // its slot.
            ret.isolineIdx = controlPointIndex + controlPointsTaskIndex * startControlPoints.Count;
            DalbezaCurve isoline = null;
            try
            {
                XYZ direction = GetDirectionTowardsTheFace(
                    itcData.UtilitiesInstance,
                    originatingEdge, startControlPoints[controlPointIndex].XYZ, startControlPoints[controlPointIndex].DalbezaFace
                );

                // Compute isoline between the two rebar curves
                isoline = CreateIsoline(
                    itcData.UtilitiesInstance,
                    startControlPoints[controlPointIndex], endControlPoints[controlPointIndex],
                    itcData.ReinforcedFaces, itcData.Offset,
                    direction,
                    startRebarCurve
                );
            }
            catch (DirectionExceptionForSwitchinFaces)
            {
                ret.errorMessage = Properties.Resources.string_no_valid_direction_for_switch_face;
                ret.throwedException = true;

                return ret;
            }
            catch (DirectionExceptionForFirstStep)
            {
                ret.errorMessage = Properties.Resources.string_no_valid_direction_for_isoline;
                ret.throwedException = true;

                return ret;
            }
            ret.isoline = isoline;

            return ret;
        }

        /// <summary>
        /// This method will computes the iso_lines, given
        /// the controlPointIndex, the start and end point of the it and the additional data need
        /// to compute this bewteen the two referenced faces.
        ///
        /// This method it meant to be called and compute isolines between
        /// two rebar curves that have a different number of curves.
        /// </summary>
        /// <param name="controlPointIndex">The index of the control point whose iso_lines we compute.</param>
        /// <param name="startControlPoints">A list of start control points for the iso_line.</param>
        /// <param name="endControlPoints">A list of end control points for the iso_line.</param>
        /// <param name="itcData"> The threaded computation data.</param>
        /// <returns> The computation result wrapped around a task result.</returns>
        private ComputeIsolineTaskResult ComputeIsolineForControlPointWhenDifferentNbOfStartEndCurves(int controlPointIndex,
            PointOnBar startControlPoints, PointOnBar endControlPoints, IsolineThreadedComputationData itcData)
        {
            ComputeIsolineTaskResult ret = new ComputeIsolineTaskResult();
            ret.isolineIdx = controlPointIndex;

            try
            {
                // Compute isoline between the two rebar curves
                DalbezaCurve isoline = CreateIsoline(
                        itcData.UtilitiesInstance,
                        startControlPoints, endControlPoints,
                        itcData.ReinforcedFaces, itcData.Offset, null, null
                    );

                // Degenerate isolines return with a null isoline and no error; they count as holes
                // later.
                if (isoline == null || isoline.ControlPoints.Count < 2)
                    return ret;

                ret.isoline = isoline;
            }
            catch (DirectionExceptionForSwitchinFaces)
            {
                ret.throwedException = true;
                ret.errorMessage = Properties.Resources.string_no_valid_direction_for_switch_face;
                return ret;
            }
            catch (DirectionExceptionForFirstStep)
            {
                ret.throwedException = true;
                ret.errorMessage = Properties.Resources.string_no_valid_direction_for_isoline;
                return ret;
            }
            return ret;
        }
    }
}
