namespace RebarMorphedServer
{
    public enum DalbezaFaceProjectionStatus
    {
        /// <summary>
        /// Where the projected point landed relative to the face.
        /// </summary>
        OnFace,
        OnSurface,
        OnEdgeExtent,

        /// <summary>
        /// Could not calculate nearest point on face
        /// If this occurs, something may be wrong :)
        /// </summary>
        Failed
    }
}
