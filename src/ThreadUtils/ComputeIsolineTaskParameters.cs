namespace RebarMorphedServer.ThreadUtils
{
    /// <summary>
    /// Class containing all the data needed for computing the iso_line when executed
    /// in a task.
    /// </summary>
    public class ComputeIsolineTaskParameters
    {
        /// <summary>
        /// Task result that was computed after the computation of the
        /// start and end points of the iso_lines.
        /// </summary>
        public ComputeControlPointsTaskResult param;

        /// <summary>
        /// The index of the of the control point that we have to
        /// compute the isolines for.
        /// </summary>
        public int index;

        /// <summary>
        ///  Constructor.
        /// </summary>
        /// <param name="ccptr"> Compute control points task result.</param>
        public ComputeIsolineTaskParameters(ComputeControlPointsTaskResult ccptr)
        {
            // The index field is not set here; the caller assigns it after construction, so it
            // stays zero until then.
            param = ccptr;
        }
    }
}
