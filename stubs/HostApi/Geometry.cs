// Stand-in for the host program's API: points, vectors, transforms and planes, computed for real.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public const double Tolerance = 1e-6;

        public XYZ()
        {
        }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ left, XYZ right) => new XYZ(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        public static XYZ operator -(XYZ left, XYZ right) => new XYZ(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        public static XYZ operator -(XYZ source) => new XYZ(-source.X, -source.Y, -source.Z);
        public static XYZ operator *(XYZ left, double value) => new XYZ(left.X * value, left.Y * value, left.Z * value);
        public static XYZ operator *(double value, XYZ right) => right * value;
        public static XYZ operator /(XYZ left, double value) => new XYZ(left.X / value, left.Y / value, left.Z / value);

        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;

        public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);

        public double GetLength() => Math.Sqrt(DotProduct(this));

        public XYZ Normalize()
        {
            double length = GetLength();
            return length < 1e-300 ? new XYZ(0, 0, 0) : this / length;
        }

        public XYZ Negate() => -this;

        public double DistanceTo(XYZ source) => (this - source).GetLength();

        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, Tolerance);

        /// <summary>
        /// In this stub a null source gives false, while Revit's XYZ.IsAlmostEqualTo throws
        /// ArgumentNullException for a null argument.
        /// </summary>
        public bool IsAlmostEqualTo(XYZ source, double tolerance) => source != null && DistanceTo(source) <= tolerance;

        public bool IsZeroLength() => GetLength() < 1e-9;

        public bool IsUnitLength() => Math.Abs(GetLength() - 1.0) < 1e-9;

        public double AngleTo(XYZ source)
        {
            double cos = DotProduct(source) / (GetLength() * source.GetLength());
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        /// <summary>
        /// Angle from this vector to the other, both projected on the plane of the normal,
        /// counterclockwise about the normal, in [0, 2π).
        /// </summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            XYZ n = normal.Normalize();
            XYZ a = (this - n * DotProduct(n)).Normalize();
            XYZ b = (right - n * right.DotProduct(n)).Normalize();
            double angle = Math.Atan2(a.CrossProduct(b).DotProduct(n), a.DotProduct(b));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.0000}, {1:0.0000}, {2:0.0000})", Fix(X), Fix(Y), Fix(Z));
        }

        private static double Fix(double value) => Math.Abs(value) < 5e-5 ? 0.0 : value;
    }

    public class UV
    {
        public UV()
        {
        }

        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }
    }

    /// <summary>
    /// This stub has an implicit public parameterless constructor that yields an identity
    /// transform, while Revit's Transform offers only a copy constructor and static factories such
    /// as Identity, CreateTranslation and CreateRotation.
    /// </summary>
    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;

        /// <summary>
        /// A new identity transform on every call, so a caller may change it.
        /// </summary>
        public static Transform Identity => new Transform();

        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };

        /// <summary>
        /// Rotation by the angle (radians, right hand) about an axis through the origin.
        /// </summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            XYZ k = axis.Normalize();
            return new Transform
            {
                BasisX = Rotate(XYZ.BasisX, k, angle),
                BasisY = Rotate(XYZ.BasisY, k, angle),
                BasisZ = Rotate(XYZ.BasisZ, k, angle)
            };
        }

        private static XYZ Rotate(XYZ v, XYZ k, double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return v * c + k.CrossProduct(v) * s + k * (k.DotProduct(v) * (1 - c));
        }

        public XYZ OfVector(XYZ vec) => BasisX * vec.X + BasisY * vec.Y + BasisZ * vec.Z;

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public Transform Inverse
        {
            get
            {
                // Rows of the inverse of the 3x3 basis matrix, from the cofactors.
                XYZ r0 = BasisY.CrossProduct(BasisZ);
                XYZ r1 = BasisZ.CrossProduct(BasisX);
                XYZ r2 = BasisX.CrossProduct(BasisY);
                double det = BasisX.DotProduct(r0);
                r0 = r0 / det;
                r1 = r1 / det;
                r2 = r2 / det;
                var inverse = new Transform
                {
                    BasisX = new XYZ(r0.X, r1.X, r2.X),
                    BasisY = new XYZ(r0.Y, r1.Y, r2.Y),
                    BasisZ = new XYZ(r0.Z, r1.Z, r2.Z)
                };
                inverse.Origin = -inverse.OfVector(Origin);
                return inverse;
            }
        }
    }

    public class Plane
    {
        private Plane(XYZ normal, XYZ origin, XYZ xVec)
        {
            Normal = normal.Normalize();
            Origin = origin;
            XVec = (xVec - Normal * xVec.DotProduct(Normal)).Normalize();
            YVec = Normal.CrossProduct(XVec);
        }

        public XYZ Normal { get; }
        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            XYZ n = normal.Normalize();
            if (n.IsZeroLength())
            {
                throw new ArgumentException("The normal is a zero vector.");
            }
            XYZ helper = Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
            return new Plane(n, origin, helper.CrossProduct(n));
        }

        /// <summary>
        /// This stub accepts any pair of non-parallel basis vectors, taking their cross product as
        /// the normal and keeping only the part of basisX at right angles to it, while Revit
        /// requires basisX and basisY to be of unit length and orthogonal and throws otherwise.
        /// </summary>
        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
        {
            return new Plane(basisX.CrossProduct(basisY), origin, basisX);
        }

        public static Plane CreateByThreePoints(XYZ point1, XYZ point2, XYZ point3)
        {
            XYZ normal = (point2 - point1).CrossProduct(point3 - point1);
            if (normal.GetLength() < 1e-12)
            {
                throw new ArgumentException("The points are collinear.");
            }
            return new Plane(normal, point1, point2 - point1);
        }

        public double SignedDistanceTo(XYZ point) => Normal.DotProduct(point - Origin);

        public void Project(XYZ point, out UV uv, out double distance)
        {
            XYZ d = point - Origin;
            uv = new UV(d.DotProduct(XVec), d.DotProduct(YVec));
            distance = Math.Abs(d.DotProduct(Normal));
        }
    }
}
