using Autodesk.Revit.DB;

namespace RebarMorphedServer
{
    /// <summary>
    /// One oriented curve piece, in model coordinates, and the faces it came from: FirstFace is the
    /// face it lies on (the host face), SecondFace the face that cut it.
    /// </summary>
    public class IntersectionInfo
    {
        public IntersectionInfo(DalbezaFace firstFace, DalbezaFace secondFace, Curve curveTrf)
        {
            FirstFace = firstFace;
            SecondFace = secondFace;
            CurveTrf = curveTrf;
            OriginalIntersectionTrf = curveTrf;
        }

        /// <summary>
        /// A shallow copy that keeps the same face instances.
        /// </summary>
        public IntersectionInfo(IntersectionInfo other)
        {
            FirstFace = other.FirstFace;
            SecondFace = other.SecondFace;
            AlternateFace = other.AlternateFace;
            CurveTrf = other.CurveTrf;
            OriginalIntersectionTrf = other.OriginalIntersectionTrf;
        }

        /// <summary>
        /// The usable curve, offset if an offset was applied.
        /// </summary>
        public Curve CurveTrf { get; set; }

        /// <summary>
        /// The raw intersection, before any offset.
        /// </summary>
        public Curve OriginalIntersectionTrf { get; set; }

        public DalbezaFace FirstFace { get; }

        public DalbezaFace SecondFace { get; }

        /// <summary>
        /// Another host face the piece also lies on, or null.
        /// </summary>
        public DalbezaFace AlternateFace { get; set; }
    }
}
