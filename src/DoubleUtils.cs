/*
 * Gathers the tolerances and tolerance-based comparisons that the geometry code shares; the
 * short-curve length is the only value that can change at run time, and its setter changes it for
 * every later caller.
 */
using System;

namespace RebarMorphedServer
{
    /// <summary>
    /// Tolerances, in feet and radians, and comparisons within a tolerance.
    /// </summary>
    internal static class DoubleUtils
    {
        /// <summary>
        /// Default eps of the comparisons, and also the value GetTolerance returns.
        /// </summary>
        private const double DefaultEps = 1e-6;

        private static double shortCurveLenghtTollerance = 0.00256;

        public static double ShortCurveLenghtTollerance
        {
            get { return shortCurveLenghtTollerance; }
        }

        /// <summary>
        /// Takes any value unchecked; zero lets every curve pass the Length &gt;= filters that use
        /// it.
        /// </summary>
        public static void SetShortCurveLenghtTollerance(double value)
        {
            shortCurveLenghtTollerance = value;
        }

        /// <summary>
        /// Inclusive: a difference of exactly eps still counts as equal.
        /// </summary>
        public static bool AreEqual(double a, double b, double eps = DefaultEps)
        {
            return Math.Abs(a - b) <= eps;
        }

        /// <summary>
        /// Strict by more than eps: IsLessThan(1.0, 1.0000005) is false, since 1.0 is not below
        /// 0.999999.
        /// </summary>
        public static bool IsLessThan(double a, double b, double eps = DefaultEps)
        {
            return a < b - eps;
        }

        public static bool IsLessOrAlmostEqual(double a, double b, double eps = DefaultEps)
        {
            return a <= b + eps;
        }

        public static double GetTolerance()
        {
            return DefaultEps;
        }

        public static double GetRevitAngleEps()
        {
            return 1e-3;
        }

        public static double GetFiveMillimetersTolerance()
        {
            // Five millimetres in feet, at 304.8 millimetres to the foot, about 0.0164.
            return 5.0 / 304.8;
        }

        public static double GetDistToFaceTolerance()
        {
            return 1e-4;
        }

        /// <summary>
        /// Computed on each call; about 0.766.
        /// </summary>
        public static double Cos40Degree()
        {
            return Math.Cos(40.0 * Math.PI / 180.0);
        }

        public static double GetExtendAngleLimit()
        {
            return Math.PI / 3.0;
        }

        public static double GetToleranceBetweenHookPlaneNormals()
        {
            return 0.1;
        }

        public static int GetNumberOfIsolines()
        {
            return 10;
        }

        public static double GetSameStartEndPointIsolineTolerance()
        {
            return 0.1;
        }

        public static double GetSamplePointsTolerance()
        {
            return 0.05;
        }

        public static double GetToleranceBetweenTangentFaces()
        {
            return 0.05;
        }
    }
}
