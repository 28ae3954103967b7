/*
 * Builds the isolines for one computation on the calling thread and appends them to the
 * computation data's Isolines. When the start and end rebar curve counts are equal, each pair is
 * tessellated into matching control points and one isoline is traced per point, with
 * near-duplicate isolines dropped where consecutive pairs meet. Otherwise GenerateIsolineEnds
 * supplies the point pairs. Failures are reported through ErrorMessage rather than thrown, and
 * results are kept only when at least two isolines survive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RebarMorphedServer.ThreadUtils
{
    internal class SingleThreadIsolineBehavior : IsolineThreadedBehavior
    {
        public override void Execute(ref ThreadedComputationData tcData)
        {
            if (!(tcData is IsolineThreadedComputationData))
                return;
            IsolineThreadedComputationData itcData = tcData as IsolineThreadedComputationData;
            List<DalbezaCurve> isolines = new List<DalbezaCurve>();
            // Passed to TesselateIntersection for every rebar curve, and used as a multiplier for
            // the isoline cap when the counts differ.
            int nBIsolines = DebugModes.GetIsolineNumber();

            // With equal counts, start curve j pairs with end curve j, and control point i on one
            // joins control point i on the other.
            if (itcData.StartRebarCurves.Count == itcData.EndRebarCurves.Count)
            {
                // True when the previous pair's last control point gave a kept isoline. It is read
                // only for pairs after the first.
                bool oddCurvesNumberOnPreviousIteration = true;
                for (int j = 0; j < itcData.StartRebarCurves.Count; j++)
                {
                    List<PointOnBar> startControlPoints = PointOnBar.TesselateIntersection(itcData.StartRebarCurves[j], nBIsolines);
                    List<PointOnBar> endControlPoints = PointOnBar.TesselateIntersection(itcData.EndRebarCurves[j], nBIsolines);
                    // Edge of the start curve's first face that matches its original intersection.
                    // GetDirectionTowardsTheFace uses it to choose each isoline's initial
                    // direction for this pair.
                    Curve originatingEdge = GetCorespondingEdgeForIntersectionCurve(
                        itcData.UtilitiesInstance,
                        itcData.StartRebarCurves[j].FirstFace,
                        itcData.StartRebarCurves[j].OriginalIntersectionTrf
                    );

                    for (int i = 0; i < startControlPoints.Count; i++)
                    {
                        DalbezaCurve isoline = null;
                        try
                        {
                            XYZ direction = GetDirectionTowardsTheFace(itcData.UtilitiesInstance, originatingEdge,
                                startControlPoints[i].XYZ, startControlPoints[i].DalbezaFace);

                            // Compute isoline between the two rebar curves
                            isoline = CreateIsoline(
                                itcData.UtilitiesInstance,
                                startControlPoints[i], endControlPoints[i],
                                itcData.ReinforcedFaces, itcData.Offset,
                                direction,
                                itcData.StartRebarCurves[j].CurveTrf
                            );
                        }
                        catch (DirectionExceptionForSwitchinFaces)
                        {
                            // A direction failure abandons the whole run. Returning here skips the
                            // final AddRange, so every isoline gathered so far is discarded.
                            itcData.ErrorMessage = Properties.Resources.string_no_valid_direction_for_switch_face;
                            return;
                        }
                        catch (DirectionExceptionForFirstStep)
                        {
                            itcData.ErrorMessage = Properties.Resources.string_no_valid_direction_for_isoline;
                            return;
                        }

                        // Unusable isolines are skipped. If this is the pair's last point, the
                        // flag is cleared so the next pair's first isoline is not compared with an
                        // older one.
                        if (isoline == null || isoline.ControlPoints.Count < 2)
                        {
                            if (i == startControlPoints.Count - 1)
                                oddCurvesNumberOnPreviousIteration = false;
                            continue;
                        }

                        if (i == startControlPoints.Count - 1)
                            oddCurvesNumberOnPreviousIteration = true;

                        // Delete same start point isoline
                        if (i == 0 && j > 0 && isolines.Count > 0)
                        {
                            // The first isoline of a later pair is checked against the last kept
                            // isoline. When the flag is set, that isoline came from the previous
                            // pair's last point, and near-equal lengths mark the two as
                            // overlapping.
                            DalbezaCurve lastAdded = isolines.ElementAt(isolines.Count - 1);

                            if (oddCurvesNumberOnPreviousIteration)
                            {
                                // Example: with a tolerance of 0.1 and lengths 10.5 and 10, the
                                // ratio 1.05 lies inside (0.9, 1.1), so the two overlap. A ratio
                                // of 1.5 falls outside and ends the run with an error.
                                double differenceAt0 = isoline.ApproximateLength / lastAdded.ApproximateLength;
                                double same_start_point_tolerance = DebugModes.GetSameStartEndPointIsolineTolerance();
                                if (DoubleUtils.IsLessThan(1.0 - same_start_point_tolerance, differenceAt0, 1e-09) &&
                                    DoubleUtils.IsLessThan(differenceAt0, 1.0 + same_start_point_tolerance, 1e-09))
                                {
                                    // The shorter isoline is kept. If the earlier one is shorter,
                                    // the new one is dropped. Otherwise the earlier one is removed
                                    // and the new one is added below.
                                    if (DoubleUtils.IsLessThan(lastAdded.ApproximateLength, isoline.ApproximateLength, 1e-09))
                                        continue;
                                    else
                                        // it means that previous isoline should not been added -> delete it
                                        isolines.RemoveAt(isolines.Count - 1);
                                }
                                else
                                {
                                    // Overlapping isolines whose lengths differ beyond the
                                    // tolerance abort the run and discard all isolines.
                                    itcData.ErrorMessage = Properties.Resources.string_no_valid_direction_for_switch_face;
                                    return;
                                }
                            }
                        }

                        isolines.Add(isoline);
                    }
                }
            }
            else
            {
                List<PointOnBar> startControlPoints;
                List<PointOnBar> endControlPoints;

                int maxIsolines = itcData.StartRebarCurves.Count > itcData.EndRebarCurves.Count ?
                    itcData.StartRebarCurves.Count : itcData.EndRebarCurves.Count;

                // Caps the isolines at the larger curve count times nBIsolines. For example, 3
                // start and 2 end curves with 4 per curve give 12.
                maxIsolines *= nBIsolines; // NB isolines
                GenerateIsolineEnds(
                        itcData.UtilitiesInstance,
                        itcData.StartRebarCurves,
                        itcData.EndRebarCurves,
                        out startControlPoints,
                        out endControlPoints,
                        maxIsolines
                    );

                // The first and last point pairs are skipped, so only interior pairs yield
                // isolines. No direction or rebar curve transform is passed.
                for (int i = 1; i < startControlPoints.Count - 1; i++)
                {
                    try
                    {
                        // Compute isoline between the two rebar curves
                        DalbezaCurve isoline = CreateIsoline(
                                itcData.UtilitiesInstance,
                                startControlPoints[i], endControlPoints[i],
                                itcData.ReinforcedFaces, itcData.Offset, null, null
                            );

                        if (isoline == null || isoline.ControlPoints.Count < 2)
                            continue;
                        isolines.Add(isoline);
                    }
                    catch (DirectionExceptionForSwitchinFaces)
                    {
                        // Unlike the equal-count branch, a failure here skips only this pair. The
                        // message stays set, but later isolines are still traced and may be added.
                        itcData.ErrorMessage = Properties.Resources.string_no_valid_direction_for_switch_face;
                        continue;
                    }
                    catch (DirectionExceptionForFirstStep)
                    {
                        itcData.ErrorMessage = Properties.Resources.string_no_valid_direction_for_isoline;
                        continue;
                    }
                }
            }

            // With fewer than two isolines, Isolines is left unchanged, so a single isoline is
            // never returned.
            if (isolines != null && isolines.Count >= 2)
                itcData.Isolines.AddRange(isolines);
        }
    }
}
