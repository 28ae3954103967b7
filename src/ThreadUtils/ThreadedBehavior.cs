namespace RebarMorphedServer.ThreadUtils
{
    /// <summary>
    /// Interface that helps behave differently if threaded or not.
    /// </summary>
    public interface ThreadedBehavior
    {
        /// <summary>
        /// Data is passed by ref, though implementations shown only mutate its contents.
        /// </summary>
        void Execute(ref ThreadedComputationData data);
    }
}
