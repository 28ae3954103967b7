using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RebarMorphedServer
{
    /// <summary>
    /// One constrained face target: the host face with its reference and the transform from the
    /// face's coordinates to the model's. Every point and curve passed in or out is in model
    /// coordinates.
    /// </summary>
    public class DalbezaFace
    {
        /// <summary>
        /// Resolves target targetIndex of the constraint. An unusable target leaves Face and
        /// Reference null instead of throwing.
        /// </summary>
        public DalbezaFace(RebarConstraint constraint, int targetIndex)
        {
            Transform = Transform.Identity;
            try
            {
                Reference reference = constraint.GetTargetHostFaceReference(targetIndex);
                Element element = constraint.GetTargetElement(targetIndex);
                Face face = (element == null) ? null : element.GetGeometryObjectFromReference(reference);
                if (face != null)
                {
                    Face = face;
                    Reference = reference;
                    CoverDistance = System.Math.Abs(constraint.GetDistanceToTargetHostFace(targetIndex));
                }
            }
            catch
            {
                Face = null;
                Reference = null;
            }
        }

        internal DalbezaFace(Face face)
        {
            Face = face;
            Transform = Transform.Identity;
        }

        public Reference Reference { get; }

        public Face Face { get; }

        public Transform Transform { get; }

        public double Offset { get; set; }

        /// <summary>
        /// The distance of this target from the bar, used as the tolerance of the hook search.
        /// </summary>
        public double CoverDistance { get; }

        public bool isPlanarFace()
        {
            return Face is PlanarFace;
        }

        public XYZ getPlanarFaceNormal()
        {
            return Transform.OfVector(((PlanarFace)Face).FaceNormal).Normalize();
        }

        public Mesh Triangulate()
        {
            return (Face == null) ? null : Face.Triangulate();
        }

        /// <summary>
        /// Projects onto the bounded face. Returns null, with a null result, when the foot falls
        /// outside the face. A transform given replaces the face's own.
        /// </summary>
        public XYZ ProjectPointOnFace(XYZ point, out IntersectionResult result, Transform transform = null)
        {
            Transform trf = transform ?? Transform;
            result = Face.Project(trf.Inverse.OfPoint(point));
            return (result == null) ? null : trf.OfPoint(result.XYZPoint);
        }

        public XYZ ComputeNormal(UV uv, Transform transform = null)
        {
            return (transform ?? Transform).OfVector(Face.ComputeNormal(uv)).Normalize();
        }

        /// <summary>
        /// Projects onto the face's unbounded surface; the normal is null when that fails.
        /// </summary>
        public XYZ ProjectPointOnSurface(XYZ point, out XYZ normal)
        {
            normal = null;
            IntersectionResult result = Face.ProjectOnSurface(Transform.Inverse.OfPoint(point));
            if (result == null)
            {
                return null;
            }
            normal = ComputeNormal(result.UVPoint);
            return Transform.OfPoint(result.XYZPoint);
        }

        /// <summary>
        /// True when the curve lies on this face.
        /// </summary>
        public bool ContainsCurve(Curve curve)
        {
            foreach (double parameter in new[] { 0.0, 0.5, 1.0 })
            {
                IntersectionResult result;
                if (ProjectPointOnFace(curve.Evaluate(parameter, true), out result) == null || result.Distance > DoubleUtils.GetTolerance())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A planar face in the plane, large enough to cut this whole face, or null when the whole
        /// face lies on one side of the plane.
        /// </summary>
        public DalbezaFace getCuttingFace(Plane plane)
        {
            List<XYZ> points = Triangulate().get_Transformed(Transform).Vertices.ToList();
            List<double> sides = points.Select(p => plane.Normal.DotProduct(p - plane.Origin)).ToList();
            double tolerance = DoubleUtils.GetTolerance();
            if (sides.All(side => side > tolerance) || sides.All(side => side < -tolerance))
            {
                return null;
            }
            List<double> us = points.Select(p => (p - plane.Origin).DotProduct(plane.XVec)).ToList();
            List<double> vs = points.Select(p => (p - plane.Origin).DotProduct(plane.YVec)).ToList();
            double u0 = us.Min() - 1.0, u1 = us.Max() + 1.0, v0 = vs.Min() - 1.0, v1 = vs.Max() + 1.0;
            List<XYZ> corners = new List<XYZ>
            {
                plane.Origin + plane.XVec * u0 + plane.YVec * v0,
                plane.Origin + plane.XVec * u1 + plane.YVec * v0,
                plane.Origin + plane.XVec * u1 + plane.YVec * v1,
                plane.Origin + plane.XVec * u0 + plane.YVec * v1
            };
            return new DalbezaFace(PlanarFace.CreatePolygon(corners));
        }

        /// <summary>
        /// This face cut by a face made by getCuttingFace, or null when they do not meet.
        /// </summary>
        public List<IntersectionInfo> IntersectRevitFaceWithCreatedFace(Document doc, DalbezaFace createdFace, XYZ point)
        {
            // The created face covers this whole face, so cutting by its plane gives the same
            // curves, without the points where an edge only touches it.
            List<IntersectionInfo> result = Face.Intersect(((PlanarFace)createdFace.Face).GetPlane())
                .Where(curve => curve.Length >= DoubleUtils.ShortCurveLenghtTollerance)
                .Select(curve => new IntersectionInfo(this, createdFace, curve))
                .ToList();
            return (result.Count == 0) ? null : result;
        }

        /// <summary>
        /// Where this face meets another face: through their triangulations when the Triangulation
        /// setting is on, exactly otherwise.
        /// </summary>
        public List<IntersectionInfo> IntersectWith(DalbezaFace other, Document doc)
        {
            List<Curve> curves = DebugModes.isTriangulationEnabled()
                ? MeshIntersection.CalculateIntersection(new IntersectionInfo(this, other, null))
                : SolidIntersections.GetIntersection(this, other);
            if (curves == null)
            {
                return null;
            }
            return curves.Where(curve => curve.Length >= DoubleUtils.ShortCurveLenghtTollerance)
                .Select(curve => new IntersectionInfo(this, other, curve)).ToList();
        }
    }
}
