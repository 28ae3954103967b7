using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RebarMorphedServer
{
    /// <summary>
    /// Finds the faces a rebar's trim and extend work against.
    /// </summary>
    internal class RebarConstraintFinder
    {
        /// <summary>
        /// Host faces are the targets of the tag 0 constraint. The start-of-bar and end-of-bar face
        /// groups come from the constraints whose handle the host reports as the start or end
        /// handle, each group keeping the offset with the largest absolute value. A target without
        /// a face or offset, or one that is also a host face, cannot be trimmed to.
        /// </summary>
        public RebarConstraintFinder(RebarTrimExtendData data, RebarCurveContainer container, List<int> barIndexes, bool wasSet)
        {
            RebarUpdateCurvesData curvesData = data.GetRebarUpdateCurvesData();
            HostFaces = new List<DalbezaFace>();
            StartFaces = new ComposedFace();
            EndFaces = new ComposedFace();
            foreach (RebarConstraint constraint in curvesData.GetCustomConstraints())
            {
                if (constraint.GetCustomHandleTag() == 0)
                {
                    for (int i = 0; i < constraint.NumberOfTargets; i++)
                    {
                        DalbezaFace face = new DalbezaFace(constraint, i);
                        if (face.Face != null)
                        {
                            HostFaces.Add(face);
                        }
                    }
                }
                else if (constraint.HandleKind == RebarHandleKind.StartOfBar)
                {
                    AddTargets(curvesData, constraint, StartFaces);
                }
                else if (constraint.HandleKind == RebarHandleKind.EndOfBar)
                {
                    AddTargets(curvesData, constraint, EndFaces);
                }
            }
            if (StartFaces.Faces.Concat(EndFaces.Faces).Any(face => HostFaces.Any(host => host.Reference.EqualTo(face.Reference))))
            {
                throw new InvalidTrimExtendFaceException();
            }
        }

        public IList<DalbezaFace> HostFaces { get; }

        public ComposedFace StartFaces { get; }

        public ComposedFace EndFaces { get; }

        private static void AddTargets(RebarUpdateCurvesData data, RebarConstraint constraint, ComposedFace group)
        {
            for (int i = 0; i < constraint.NumberOfTargets; i++)
            {
                DalbezaFace face = new DalbezaFace(constraint, i);
                if (face.Face == null || !ConstraintsUtils.getOffsetFromConstraintAtTarget(data, constraint, i, out double offset))
                {
                    throw new InvalidTrimExtendFaceException();
                }
                group.Faces.Add(face);
                if (Math.Abs(offset) > Math.Abs(group.Offset))
                {
                    group.Offset = offset;
                }
            }
        }

        public static bool CurvesCanBeExtendedToACircle(IList<IList<Curve>> bars)
        {
            throw new NotImplementedException();
        }

        public static bool CurvesCanBeExtendedToACircle(RebarTrimExtendData data)
        {
            throw new NotImplementedException();
        }

        public static double CreateStartEndConstraintsForCircularStirrups(RebarTrimExtendData data, bool createConstraints)
        {
            throw new NotImplementedException();
        }

        public static void ExtendCurvesAlongCircle(RebarTrimExtendData data, double originalLength)
        {
            throw new NotImplementedException();
        }
    }
}
