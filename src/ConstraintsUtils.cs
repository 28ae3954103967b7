using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Structure;

namespace RebarMorphedServer
{
    internal static class ConstraintsUtils
    {
        /// <summary>
        /// True when the host reports that only the workshop instructions of the rebar changed.
        /// </summary>
        public static bool areOnlyWorkshopInstructionsChanged(RebarUpdateCurvesData data)
        {
            return data.OnlyWorkshopInstructionsChanged;
        }

        /// <summary>
        /// The signed distance from the target face to the bar, along the face's outward normal:
        /// negative is inside the host. False when it cannot be read.
        /// </summary>
        public static bool getOffsetFromConstraintAtTarget(RebarUpdateCurvesData data, RebarConstraint constraint, int targetIndex, out double offset)
        {
            offset = 0.0;
            try
            {
                offset = constraint.GetDistanceToTargetHostFace(targetIndex);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static List<IntersectionInfo> GetOffsettedIntersectionBetweenFaces(RebarCurvesData data, ComposedFace first, ComposedFace second)
        {
            throw new NotImplementedException();
        }
    }
}
