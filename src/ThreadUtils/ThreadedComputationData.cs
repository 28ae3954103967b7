namespace RebarMorphedServer.ThreadUtils
{
    /// <summary>
    /// Base of the data handed to a ThreadedBehavior.
    /// </summary>
    public abstract class ThreadedComputationData
    {
    }
}
