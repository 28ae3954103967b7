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

        /// <summary>
        /// True when the first bar is made only of arcs of one circle.
        /// </summary>
        public static bool CurvesCanBeExtendedToACircle(IList<IList<Curve>> bars)
        {
            if (bars == null || bars.Count == 0 || bars[0] == null || bars[0].Count == 0)
            {
                return false;
            }
            Arc first = bars[0][0] as Arc;
            return bars[0].All(curve => curve is Arc arc && first != null
                && arc.Center.IsAlmostEqualTo(first.Center)
                && DoubleUtils.AreEqual(arc.Radius, first.Radius)
                && BarGeomUtil.vecsAreParallel(arc.Normal, first.Normal) != 0);
        }

        public static bool CurvesCanBeExtendedToACircle(RebarTrimExtendData data)
        {
            return data.GetNumberOfBars() > 0 && CurvesCanBeExtendedToACircle(new List<IList<Curve>> { data.GetCurvesForBar(0) });
        }

        /// <summary>
        /// The length of the first bar without any lap: its arcs, at most one turn of their circle,
        /// so a stirrup extended before counts as its turn only. The stirrup's ends are placed anew
        /// by ExtendCurvesAlongCircle on every call, because the host takes no constraints from a
        /// server, so there is nothing kept to create.
        /// </summary>
        public static double CreateStartEndConstraintsForCircularStirrups(RebarTrimExtendData data, bool createConstraints)
        {
            IList<Curve> bar = data.GetCurvesForBar(0);
            return Math.Min(bar.Sum(curve => curve.Length), 2.0 * Math.PI * ((Arc)bar[0]).Radius);
        }

        /// <summary>
        /// Rewrites every bar that is made of arcs of one circle as that circle from the bar's
        /// start, in its direction: at least one full turn, or the original length when longer, and
        /// on by one bar diameter so that the ends lap. Half turns at most a piece, since one arc
        /// cannot close.
        /// </summary>
        public static void ExtendCurvesAlongCircle(RebarTrimExtendData data, double originalLength)
        {
            double lap = data.GetRebarUpdateCurvesData().BarDiameter;
            for (int i = 0; i < data.GetNumberOfBars(); i++)
            {
                IList<Curve> bar = data.GetCurvesForBar(i);
                if (!CurvesCanBeExtendedToACircle(new List<IList<Curve>> { bar }))
                {
                    continue;
                }
                Arc arc = (Arc)bar[0];
                XYZ start = arc.GetEndPoint(0);
                XYZ x = (start - arc.Center).Normalize();
                XYZ y = arc.ComputeDerivatives(0.0, true).BasisX.Normalize();
                double sweep = (Math.Max(originalLength, 2.0 * Math.PI * arc.Radius) + lap) / arc.Radius;
                int pieces = (int)Math.Ceiling(sweep / Math.PI - 1e-9);
                List<Curve> circle = new List<Curve>();
                for (int k = 0; k < pieces; k++)
                {
                    circle.Add(Arc.Create(arc.Center, arc.Radius, sweep * k / pieces, sweep * (k + 1) / pieces, x, y));
                }
                data.SetCurvesForBar(i, circle);
            }
        }
    }
}
